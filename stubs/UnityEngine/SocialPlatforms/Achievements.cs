// Stand-in for UnityEngine.SocialPlatforms' achievements and achievement descriptions.
namespace UnityEngine.SocialPlatforms
{
    /// <summary>
    /// Unlike Unity's IAchievement, this interface has no hidden, lastReportedDate or
    /// ReportProgress members.
    /// </summary>
    public interface IAchievement
    {
        string id { get; }
        double percentCompleted { get; }
        bool completed { get; }
    }

    public interface IAchievementDescription
    {
        string id { get; }
    }

    internal sealed class Achievement : IAchievement
    {
        public Achievement(string id, double percentCompleted)
        {
            this.id = id;
            this.percentCompleted = percentCompleted;
        }

        public string id { get; }

        public double percentCompleted { get; }

        public bool completed
        {
            get { return percentCompleted >= 100.0; }
        }
    }

    internal sealed class AchievementDescription : IAchievementDescription
    {
        public AchievementDescription(string id)
        {
            this.id = id;
        }

        public string id { get; }
    }
}
