/*
 * Tests for the nested prefab system, in which the Pools/Holder prefab's NestedPrefabController
 * builds two Pools/Part children and restores their saved overrides onto them. NestedPart is the
 * component on each part, and it logs the speed seen at each reset call so tests can tell when
 * overrides were applied. Each test builds a holder in one of three ways: by Instantiate, through
 * the EntityManager pool, or with the controller's static async mode. It then reads the children
 * through ChildInstances. Overrides are fed in through RestoreModification as PrefabModification
 * records whose value is text and whose objectReference points into the prefab asset.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The part that Pools/Holder nests twice; it records the resets the nested prefab asks for.
public class NestedPart : MonoBehaviour, IResettableController
{
    /// <summary>
    /// m_speed is the override the holder restores on both parts; its value is written into every
    /// Calls entry, so a 0 there means the override had not yet been applied.
    /// </summary>
    public float m_speed;
    public bool m_on;
    public int m_count;
    public string m_label;
    public LogType m_kind;
    /// <summary>
    /// The array is overridden through the "m_items.Array.size" and "m_items.Array.data[i]" paths,
    /// as exercised in OverridesCastTheirTextAndResizeArrays.
    /// </summary>
    public int[] m_items;
    public GameObject m_target;
    public NestedPart m_link;

    /// <summary>
    /// NonSerialized keeps Unity from copying the list when an instance is cloned, so every part
    /// starts with a fresh, empty log.
    /// </summary>
    [NonSerialized]
    public List<string> Calls = new List<string>();

    public void PreResetController()
    {
        Calls.Add("pre " + m_speed);
    }

    public void ResetController()
    {
        Calls.Add("reset " + m_speed);
    }
}

// Nested prefabs: Pools/Holder builds its two Pools/Part children and restores their overrides.
public class NestedPrefabTests : PlayerTest
{
    /// <summary>
    /// Returns the NestedPart of each child in ChildInstances order, so index 0 is the child named
    /// Left and index 1 is the one whose m_link points at it.
    /// </summary>
    private static NestedPart[] Parts(GameObject holder)
    {
        NestedPrefabChild[] children = holder.GetComponent<NestedPrefabController>().ChildInstances;
        return Array.ConvertAll(children, c => c.GetComponent<NestedPart>());
    }

    private static PrefabModification Mod(string path, string value, Object reference = null)
    {
        PrefabModification mod = new PrefabModification();
        mod.propertyPath = path;
        // The target is the component on the Part prefab asset, not on an instance;
        // RestoreModification applies the record to the child it is called on.
        mod.target = ((GameObject)Resources.Load("Pools/Part")).GetComponent<NestedPart>();
        mod.value = value;
        mod.objectReference = reference;
        return mod;
    }

    [Fact]
    public void HolderBuildsItsChildrenAndRestoresTheirOverrides()
    {
        GameObject holder = (GameObject)Object.Instantiate(Resources.Load("Pools/Holder"));
        NestedPart[] parts = Parts(holder);

        Assert.Equal("Left", parts[0].name);
        Assert.Same(holder.transform, parts[0].transform.parent);
        Assert.Equal(new Vector3(-1, 0, 0), parts[0].transform.localPosition);
        Assert.Equal(2.5f, parts[0].m_speed);
        Assert.Same(parts[0].transform.FindChild("Tip").gameObject, parts[0].m_target);
        Assert.Same(parts[0], parts[1].m_link);
        // PreResetController runs before the overrides are restored, while speed is still 0, and
        // ResetController runs after, once speed is 2.5.
        Assert.Equal(new[] { "pre 0", "reset 2.5" }, parts[0].Calls);

        // A copy of a built holder drops the copied children and builds its own.
        GameObject copy = (GameObject)Object.Instantiate(holder);
        Assert.Equal(2, copy.transform.childCount);
        // The link of the copy's second part resolves to a part parented under the copy, not under
        // the original holder.
        Assert.Same(copy.transform, Parts(copy)[1].m_link.transform.parent);
    }

    [Fact]
    public void OverridesCastTheirTextAndResizeArrays()
    {
        GameObject holder = (GameObject)Object.Instantiate(Resources.Load("Pools/Holder"));
        NestedPrefabChild child = holder.GetComponent<NestedPrefabController>().ChildInstances[1];
        NestedPart part = child.GetComponent<NestedPart>();

        // Stored values are invariant text whatever the machine's culture.
        CultureInfo culture = CultureInfo.CurrentCulture;
        // de-DE uses a comma as its decimal separator, so "0.75" would not read as 0.75 if the
        // current culture were used for parsing.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            // data[3] lies past the new size of 3 and is left out, so the array stays {0, 5, 0}.
            child.RestoreModification(new[] { Mod("m_on", "1"), Mod("m_count", "7"), Mod("m_label", "hi"), Mod("m_kind", "Warning"),
                Mod("m_items.Array.size", "3"), Mod("m_items.Array.data[1]", "5"), Mod("m_items.Array.data[3]", "9"), Mod("m_speed", "0.75") });
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
        Assert.Equal(0.75f, part.m_speed);
        Assert.True(part.m_on);
        Assert.Equal(7, part.m_count);
        Assert.Equal("hi", part.m_label);
        Assert.Equal(LogType.Warning, part.m_kind);
        Assert.Equal(new[] { 0, 5, 0 }, part.m_items);
        // Growing the array keeps the existing elements and pads the new slot with zero.
        child.RestoreModification(new[] { Mod("m_items.Array.size", "4") });
        Assert.Equal(new[] { 0, 5, 0, 0 }, part.m_items);

        // The text "true" leaves m_on false, unlike "1" above; shrinking the array to 1 keeps only
        // its first element.
        child.RestoreModification(new[] { Mod("m_on", "true"), Mod("m_items.Array.size", "1") });
        Assert.False(part.m_on);
        Assert.Equal(new[] { 0 }, part.m_items);
    }

    [Fact]
    public void ObjectOverridesResolveInTheInstanceOrInASiblingByPosition()
    {
        GameObject holder = (GameObject)Object.Instantiate(Resources.Load("Pools/Holder"));
        NestedPrefabChild child = holder.GetComponent<NestedPrefabController>().ChildInstances[1];
        NestedPart[] parts = Parts(holder);
        GameObject prefab = (GameObject)Resources.Load("Pools/Part");
        GameObject prefabTip = prefab.transform.FindChild("Tip").gameObject;

        // "-1" with the prefab's Tip resolves to the Tip under this instance, and "2" with the
        // prefab's NestedPart resolves to parts[1], the second child.
        child.RestoreModification(new[] { Mod("m_target", "-1", prefabTip), Mod("m_link", "2", prefab.GetComponent<NestedPart>()) });
        Assert.Same(parts[1].transform.FindChild("Tip").gameObject, parts[1].m_target);
        Assert.Same(parts[1], parts[1].m_link);

        // An empty value keeps the prefab asset object itself, and "3" resolves to null here,
        // where the holder has two children.
        child.RestoreModification(new[] { Mod("m_target", "", prefabTip), Mod("m_link", "3", prefab.GetComponent<NestedPart>()) });
        Assert.Same(prefabTip, parts[1].m_target);
        Assert.Null(parts[1].m_link);
    }

    [Fact]
    public void PooledHolderTakesItsChildrenFromTheEntityManagerAndGivesThemBack()
    {
        GameObject part = (GameObject)Resources.Load("Pools/Part");
        GameObject holderPrefab = (GameObject)Resources.Load("Pools/Holder");
        // Both prefabs are allocated in the pool before spawning, so Spawn and the holder's
        // children draw from it.
        EntityManager.Allocate(part, 2, 0);
        EntityManager.Allocate(holderPrefab, 1, 0);

        GameObject holder = EntityManager.Spawn(holderPrefab);
        // The children are taken from the pool one frame after the holder spawns.
        Frames(1);
        Assert.Equal(2, EntityManager.GetActiveCount(part));
        Assert.Equal(2.5f, Parts(holder)[0].m_speed);

        // Recycling the holder returns its children to the pool and detaches them from it.
        EntityManager.Recycle(holder);
        Assert.Equal(0, EntityManager.GetActiveCount(part));
        Assert.Equal(0, holder.transform.childCount);

        // The pool hands back the same holder object, which takes its children again and restores
        // the link between them.
        Assert.Same(holder, EntityManager.Spawn(holderPrefab));
        Assert.Equal(2, EntityManager.GetActiveCount(part));
        Assert.Same(Parts(holder)[0], Parts(holder)[1].m_link);
    }

    [Fact]
    public void AsyncModeQueuesChildrenAndRestoresOverridesOnceAllExist()
    {
        // m_asyncMode is static, so it is reset in the finally block to keep other tests building
        // synchronously.
        NestedPrefabController.m_asyncMode = true;
        try
        {
            GameObject holder = (GameObject)Object.Instantiate(Resources.Load("Pools/Holder"));
            // In async mode Instantiate returns before any child exists, with creation queued on
            // the serial instantiater.
            Assert.Equal(0, holder.transform.childCount);
            Assert.True(NestedPrefabSerialInstantiater.Instance.IsBusy);

            // One frame is enough to build both children and restore their overrides, after which
            // the instantiater is idle.
            Frames(1);
            NestedPart[] parts = Parts(holder);
            Assert.Equal(2.5f, parts[0].m_speed);
            Assert.Same(parts[0], parts[1].m_link);
            Assert.False(NestedPrefabSerialInstantiater.Instance.IsBusy);
        }
        finally
        {
            NestedPrefabController.m_asyncMode = false;
        }
    }
}
