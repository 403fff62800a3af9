/// <summary>
/// A condition on a quest which is backed by an implementation of a User Objective.
/// Called from the objective quest provider
/// </summary>
public abstract class ObjectiveCompletionRequirement : QuestCompletionRequirement
{
	/// <summary>
	/// Adds some hints to the description save which tell the format input what grammar to use.
	/// </summary>
	private const string c_singleParam = "_single";
    /// <summary>
    /// m_objectiveIndex equals the prefix length, so the insert in CheckedString lands right after
    /// the prefix.
    /// </summary>
    private const string c_objectivePrefix = "id_objective_";
    /// <summary>
    /// Example: "id_objective_kill" with quantity 1 becomes "id_objective_single_kill".
    /// </summary>
    private int m_objectiveIndex = c_objectivePrefix.Length;

    /// <summary>
    /// The level needed to complete this objective.
    /// </summary>
    [UnityEngine.SerializeField]
    protected int m_level1Requirement;

    /// <summary>
    /// A short string that will describe this objective to the player in the UI.
    /// </summary>
    [UnityEngine.SerializeField]
    protected string m_objectiveDescription;

    /// <summary>
    /// The difficulty this objective was instantiated at. Used to return the correct value for TotalRequired
    /// This is currently handled in a hacky manner, and the level requirement is actually altered on this instance alone.
    /// This does only affect non-revisioned objectives which are fetched from a cloud connection...
    /// </summary>
    [UnityEngine.HideInInspector]
    public int DifficultyLevel;

    /// <summary>
    /// Number of this objective which have already been completed.
    /// Updated from the objective tracker when the values are known.
    /// </summary>
    [UnityEngine.HideInInspector]
    public int CompletedObjectivesSets;

    [UnityEngine.SerializeField]
    protected bool m_shouldIncreaseWithDifficulty = true;

    /// <summary>
    /// A short string that will describe this objective to the player in the UI.
    /// </summary>
    public abstract string ObjectiveDescription 
    { 
        get; 
    }

    /// <summary>
    /// Total number of objectives required at this difficulty for the objective to be valid
    /// </summary>
    public abstract int TotalRequired 
    { 
        get; 
    }

    public virtual string XValue
    {
        get { return TotalRequired.ToString(); }
    }

    public virtual string YValue
    {
        get { return "0"; }
    }

    /// <summary>
    /// Produces a formattable string based on m_objectiveDescription
    /// </summary>
    /// <returns></returns>
    protected string CheckedString(int quantity)
    {
        // There are a few words problems to solve in this method because I have to make do with unity's simple localisation.
        // This is still easier than trying to use a full formatter in the right way that will not change in future updates.
        string descrip = m_objectiveDescription;

        // Any quantity other than exactly 1, zero included, keeps the plural key.
        if (quantity == 1)
        {
            // Insert throws if the description is shorter than the prefix; the result is a
            // localisation key, not display text.
            descrip = m_objectiveDescription.Insert(m_objectiveIndex, "single_");
        }

        return descrip;
    }

}
