/*
 * A serializable record of one placement of an HSMState inside a parent. It holds the referenced
 * asset, the placement's exit links, static key/value data, update priority and its own GUID, and
 * it hit-tests its drawn bounds and link points. BindReferenceEntity rebinds the asset by matching
 * a stored GUID against a list of states. Debug break flags live in one bit field exposed as three
 * bool properties.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class HSMStateRef : Drawable, IHitTarget, ILinkPoints, System.ICloneable {
    [SerializeField]
    private HSMState m_referenceEntity;

    [SerializeField]
    private List<HSMLink> m_exitLinks = new List<HSMLink>();

    [SerializeField]
    private List<HSMDataPair> m_staticState = new List<HSMDataPair>();
    [SerializeField]
    private int m_updatePriority;

    public static System.Action<HSMStateRef> BreakOnState;

    [SerializeField]
    private HSMState m_parentState;

    /// <summary>
    /// Each new instance gets a fresh GUID. Clone copies it along with the list references, so
    /// RegenerateGUID is what gives a clone its own identity.
    /// </summary>
    [SerializeField]
    private string m_guidString = System.Guid.NewGuid().ToString();

    [SerializeField]
    private string m_referenceEntityGUID = string.Empty;

    private int m_breakFlags = 0;


    /// <summary>
    /// Entry points are tested before exit points, and both before the body bounds. The first hit
    /// wins, and null means nothing was hit.
    /// </summary>
    object IHitTarget.HitTest(Vector2 pos) {
        Drawable foundLinkPoint = null;
        if (EntryLinkPoints != null) {
            foundLinkPoint = EntryLinkPoints.Find(item => { return item.Bounds.Contains(pos); });
        }
        if (foundLinkPoint == null && ExitLinkPoints != null) {
            foundLinkPoint = ExitLinkPoints.Find(item => { return item.Bounds.Contains(pos); });
        }
        if (foundLinkPoint == null) {
            if (Bounds.Contains(pos)) {
                foundLinkPoint = this;
            }
        }

        return foundLinkPoint;
    }

    List<object> IHitTarget.FindOverlaps(Rect rect) {
        List<object> found = new List<object>();
        if (Bounds.Overlaps(rect)) {
            found.Add(this);
        }
        return found;
    }


    #region ICloneable
    public object Clone() {
        return base.MemberwiseClone();
    }
    #endregion

    #region Accessors
    public List<HSMLink> ExitLinks { get { return m_exitLinks; } }

    public string Name {
        get { return m_name; }
        set { m_name = value; }
    }

    public string GUIDString { get { return m_guidString; } }

    public HSMState ReferencedEntity {
        get { return m_referenceEntity; }
    }

    public List<HSMDataPair> StaticState {
        get { return m_staticState; }
    }

    public int UpdatePriority {
        get { return m_updatePriority; }
    }
    #endregion


    #region ILinkPoints
    public List<Drawable> EntryLinkPoints { get; set; }
    public List<Drawable> ExitLinkPoints { get; set; }
    #endregion

    public HSMState ParentState {
        get { return m_parentState; }
        set { m_parentState = value; }
    }

    //DEBUG
    public int BreakFlags {
        get { return m_breakFlags; }
    }
    public bool BreakOnEnter {
        get { return (m_breakFlags & 0x1) != 0; }
        // Bit 0x1 for enter, 0x2 for update, 0x4 for exit; each setter sets or clears only its own
        // bit.
        set { m_breakFlags = value ? (m_breakFlags | 0x1) : (m_breakFlags & ~0x1); }
    }
    public bool BreakOnUpdate {
        get { return (m_breakFlags & 0x2) != 0; }
        set { m_breakFlags = value ? (m_breakFlags | 0x2) : (m_breakFlags & ~0x2); }
    }
    public bool BreakOnExit {
        get { return (m_breakFlags & 0x4) != 0; }
        set { m_breakFlags = value ? (m_breakFlags | 0x4) : (m_breakFlags & ~0x4); }
    }

    /// <summary>
    /// A null list leaves the reference unchanged, but a list with no matching GUID sets it to
    /// null; null entries are skipped.
    /// </summary>
    public void BindReferenceEntity(List<HSMState> states) {
        if (states != null) {
            HSMState foundEntity = states.Find(s => { return s != null && s.GUIDString == m_referenceEntityGUID; });
            m_referenceEntity = foundEntity;
        }
    }

    #region Misc
    public void RegenerateGUID() {
        m_guidString = System.Guid.NewGuid().ToString();
    }
    #endregion
}
