using System;
using UnityEngine;

/// <summary>
/// General client data for quest updating, checking and logistics
/// </summary>
[Serializable]
public class QuestControlData : ScriptableObject
{
}
