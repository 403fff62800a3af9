using UnityEngine;

/// <summary>
/// MonoBehaviour interface for injecting the ObjectivesDatabase into a level 
/// </summary>
[RequireComponent(typeof(QuestManager))]
public class ObjectivesProvider : MonoBehaviour
{

}
