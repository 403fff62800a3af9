/// <summary>
/// Objects the quest system drives; SetQuestState pushes a state and its control data onto them.
/// </summary>
public interface IQuestControllableGameObject
{
    // How this GameObject is uniquely identified by the server
    QuestId QuestObjectUniqueID { get; }

    // Set state
    void SetQuestState(Quest.QuestGameObjectState state, QuestControlData data);

    // Register and unregister in data source (Quest data source creates the quest based on
    // existance of objects in scene, this is required when quest data source is torn down
    // and restarted)
    void RegisterInDataSource();
	void UnRegisterInDataSource();
}
