// Stand-in for UnityEngine.Animation: the legacy animation player, which records what it is asked.
namespace UnityEngine
{
    public sealed class Animation : Behaviour
    {
        public void Play()
        {
            Recorder.Add("Animation.Play", this);
        }

        public void Stop()
        {
            Recorder.Add("Animation.Stop", this);
        }

        public void Rewind()
        {
            Recorder.Add("Animation.Rewind", this);
        }
    }
}
