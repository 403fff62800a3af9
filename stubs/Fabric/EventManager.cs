// Stand-in for the Fabric audio middleware: EventManager posts named audio events, recorded; no sound is played.
using UnityEngine;

namespace Fabric
{
    public enum EventAction
    {
        PlaySound
    }

    public sealed class EventManager : MonoBehaviour
    {
        // The manager in the scene, or null when there is none.
        public static EventManager Instance
        {
            get { return FindObjectOfType<EventManager>(); }
        }

        public void PostEvent(string eventName, EventAction eventAction)
        {
            Recorder.Add("EventManager.PostEvent", eventName, eventAction);
        }
    }
}
