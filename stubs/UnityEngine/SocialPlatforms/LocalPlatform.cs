// Stand-in for the local social platform and its user: achievements kept in memory, authentication always succeeds.
using System;
using System.Collections.Generic;

namespace UnityEngine.SocialPlatforms
{
    public sealed class LocalPlatform
    {
        private readonly List<IAchievementDescription> m_descriptions = new List<IAchievementDescription>();
        private readonly Dictionary<string, IAchievement> m_achievements = new Dictionary<string, IAchievement>();

        // Host API: declares an achievement of the game, as a platform's back end would list it.
        public void AddAchievementDescription(string id)
        {
            m_descriptions.Add(new AchievementDescription(id));
        }

        public void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback)
        {
            callback(m_descriptions.ToArray());
        }

        public void LoadAchievements(Action<IAchievement[]> callback)
        {
            IAchievement[] achievements = new IAchievement[m_achievements.Count];
            m_achievements.Values.CopyTo(achievements, 0);
            callback(achievements);
        }

        // Host API: while set, the platform can't be reached and every report fails.
        public bool offline { get; set; }

        // Stores the progress for the id (completed at 100) and reports success; offline, it stores nothing and reports failure.
        public void ReportProgress(string id, double progress, Action<bool> callback)
        {
            if (offline)
            {
                callback(false);
                return;
            }
            m_achievements[id] = new Achievement(id, progress);
            callback(true);
        }
    }

    public sealed class LocalUser
    {
        public bool authenticated { get; private set; }

        public void Authenticate(Action<bool> callback)
        {
            authenticated = true;
            if (callback != null)
            {
                callback(true);
            }
        }
    }
}
