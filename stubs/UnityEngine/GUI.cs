// Stand-in for UnityEngine.GUI: immediate-mode controls, recorded; no one types here, so text comes back unchanged.
namespace UnityEngine
{
    public static class GUI
    {
        public static string TextArea(Rect position, string text)
        {
            Recorder.Add("GUI.TextArea", position, text);
            return text;
        }
    }
}
