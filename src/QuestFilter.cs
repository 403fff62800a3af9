using UnityEngine;

/// <summary>
/// Base class for filters used in quest completion requirements.
/// </summary>
[System.Serializable]
public abstract class QuestFilter : ScriptableObject
{
    /// <summary>
    /// Whether the given user quest may progress.
    /// </summary>
    public virtual bool CanProgress(UserQuest usrQuest)
    {
        // By default a filter never blocks progress.
        return true;
    }
}
