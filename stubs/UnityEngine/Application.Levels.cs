// Stand-in for Unity's streamed level loading: a level is an entry Name.prefab inside a loaded asset bundle.
namespace UnityEngine
{
    public static partial class Application
    {
        public static bool CanStreamedLevelBeLoaded(string levelName)
        {
            return (object)AssetBundle.FindLevel(levelName) != null;
        }

        // When the operation completes, on the next frame, the level is instantiated into the scene under its own name.
        public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
        {
            return new LevelLoad(levelName);
        }

        private sealed class LevelLoad : AsyncOperation
        {
            private readonly string m_levelName;

            internal LevelLoad(string levelName)
            {
                m_levelName = levelName;
            }

            internal override void Complete()
            {
                GameObject level = AssetBundle.FindLevel(m_levelName);
                if ((object)level == null)
                {
                    Debug.LogError(string.Format("Level '{0}' is not in any loaded asset bundle", m_levelName));
                    return;
                }
                Object.Instantiate(level).name = level.name;
            }
        }
    }
}
