using UnityEngine;

/// <summary>
/// Represents a quest completing game object
/// </summary>
public interface IQuestGameObject
{
	// Quest dirty event
	event System.Action<IQuestGameObject, bool> QuestCompleteChange;

	// How this GameObject is uniquely identified by the server
	QuestId QuestObjectUniqueID { get; }

	// Returns true if the main requirements for this quest are complete, but not all of the sub requirements
	bool IsRequirementCompleted();

	// Returns true if complete
	bool IsCompleted();

	// Gets the game object for this quest
	GameObject GetGameObject();

	// Registers the quest object under the defacto data source
	void RegisterInDataSource();

	// UnRegisters the quest object under the defacto data source
	void UnRegisterInDataSource();
}
