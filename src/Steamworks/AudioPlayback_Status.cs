/*
 * Audio playback states, backed by int with fixed values zero through three.
 */
namespace Steamworks
{
  public enum AudioPlayback_Status : int
  {
    AudioPlayback_Undefined = 0,
    AudioPlayback_Playing = 1,
    AudioPlayback_Paused = 2,
    AudioPlayback_Idle = 3,
  }
}
