// Stand-in for UnityEngine.AudioClip: a sound asset; nothing plays here, so a clip holds no samples.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
    }
}
