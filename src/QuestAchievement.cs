using UnityEngine;

/// <summary>
/// An Achievement is a very restrictive subclass of a Quest which has no limitations on activation, completion or progression requirements
/// It removes the ability to add these, but otherwise allows cooperation, reward triggers and other customisations
/// </summary>
public class QuestAchievement : Quest
{
    /// <summary>
    /// A string reference to a third party API achievement object (ie Steamworks, Game Center, etc)
    /// </summary>
    [SerializeField]
    private string m_achievementID;

    /// <summary>
    /// Returns the Identifier used by Social API for achievement unlocking
    /// </summary>
    public override string SocialIdentifier
    {
        get
        {
            // Empty when no achievement id is set in the asset.
            return m_achievementID;
        }
    }
}
