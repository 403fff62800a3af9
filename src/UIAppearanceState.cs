using UnityEngine;

[AddComponentMenu("NGUI/UI/Appearance State")]
public class UIAppearanceState : MonoBehaviour
{
	[SerializeField]	string m_stateName;
	[SerializeField]	UIAppearanceState m_parentState;
	[SerializeField]	bool m_applyOnEnable = false;
	[SerializeField]	bool m_resetAnimation = false;
	[SerializeField]	Object[] m_activeStateNodes;
	[SerializeField]	Object[] m_disabledStateNodes;
	[SerializeField]	UIAppearanceState[] m_resetStatesOnActivate;

	public string StateName { get{ return m_stateName; } }

    void OnEnable()
    {
		if (m_applyOnEnable)
		{
			RefreshInternal(true);
		}
    }

    /// <summary>
    /// Components added in the editor start disabled and named "NewAppearance".
    /// </summary>
    void Reset()
    {
        m_stateName = "NewAppearance";
        enabled = false;
    }

    public void Apply()
	{
		RefreshInternal(true);
	}

	public void Clear()
	{
		RefreshInternal(false);
	}

	/// <summary>
	/// Order matters: mutually-exclusive states are cleared and the parent is applied first, then
	/// this state's own nodes are set, so they win over anything the parent changed.
	/// </summary>
	void RefreshInternal(bool activeState)
	{
		if(activeState)
		{
			// Clear each reset state (ie, anything we're mutually-exclusive with) but keep this same state (ie, don't do a full reset)
			foreach(UIAppearanceState resetState in m_resetStatesOnActivate)
			{
				resetState.Clear();
			}

			// If we have a parent state, just call apply on it.  Applying parent state will clear our current state
			// and instead apply all parent states in order until we reach ourselves
			if(m_parentState != null)
			{
				m_parentState.Apply();
			}
		}

		// Active nodes take the requested state and disabled nodes take the opposite, so Clear
		// swaps both lists.
		ApplyChanges(m_activeStateNodes, activeState);
		ApplyChanges(m_disabledStateNodes, !activeState);
    }

    void ApplyChanges(Object[] target, bool desiredState)
    {
        foreach (Object obj in target)
        {
            if (obj == null)
                continue;

			// Objects that are neither a GameObject nor a MonoBehaviour are ignored.
			if (obj is GameObject)
            {
               GameObject go = obj as GameObject;
               go.SetActive(desiredState);
					
				// If we're activating a go and wish to reset the animation, reset and play it
				if(m_resetAnimation && desiredState)
				{
					UnityEngine.Animation anim = go.GetComponent<UnityEngine.Animation>();
					if(anim != null)
					{
						// Rewind first so the animation restarts from the beginning on every
						// activation.
						anim.Rewind();
						anim.Play();
					}
				}
            }
            else if (obj is MonoBehaviour)
            {
                MonoBehaviour mb = obj as MonoBehaviour;
                mb.enabled = desiredState;

				// If we're a localised object, refresh our text after changing
                if (mb.enabled && mb is UILabelLocalised)
				{
                    (mb as UILabelLocalised).RefreshText();
				}
            }
        }
    }
}
