/*
 * Posts a sound event to the Fabric event manager when NGUI sends the hover, press or click
 * message that matches m_trigger. Each handler returns early while the component is disabled.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Interaction/Button Sound (Trigger)")]
public class AudioNGUITrigger : MonoBehaviour
{
    /// <summary>
    /// Event Binding to trigger.
    /// </summary>

    public string m_eventName;
    /// <summary>
    /// Event Trigger mode.
    /// </summary>
    public enum Trigger
    {
        OnClick,
        OnMouseOver,
        OnMouseOut,
        OnPress,
        OnRelease
    }

    /// <summary>
    /// Event Trigger mode.
    /// </summary>
    public Trigger m_trigger;


    void OnHover(bool isOver)
    {
        if (!enabled)
            return;

        // Entering the hover matches OnMouseOver and leaving it matches OnMouseOut, so only one of
        // the two plays for a given mode.
        if ((isOver && m_trigger == Trigger.OnMouseOver)
            || (!isOver && m_trigger == Trigger.OnMouseOut))
        {
            PlaySound();
        }
    }

    void OnPress(bool isPressed)
    {
        if (!enabled)
            return;

        if ((isPressed && m_trigger == Trigger.OnPress)
            || (!isPressed && m_trigger == Trigger.OnRelease))
        {
            PlaySound();
        }
    }

    void OnClick()
    {
        if (!enabled)
            return;

        if (m_trigger == Trigger.OnClick)
        {
            PlaySound();
        }
    }

    void PlaySound()
    {
        // Nothing plays while the event manager has no instance.
        if (Fabric.EventManager.Instance != null)
        {
            Fabric.EventManager.Instance.PostEvent(m_eventName, Fabric.EventAction.PlaySound);
        }
    }
}
