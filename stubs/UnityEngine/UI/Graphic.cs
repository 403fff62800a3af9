// Stand-in for UnityEngine.UI.Graphic: the base of UI components that draw; nothing is drawn here.
namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public void SetVerticesDirty()
        {
            Recorder.Add("Graphic.SetVerticesDirty", this);
        }
    }
}
