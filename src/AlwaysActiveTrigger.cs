/*
 * Quest trigger whose condition holds on every check.
 */
using System;using UnityEngine;
public class AlwaysActiveTrigger:QuestTrigger{public override bool GetCompleted(IQuestDataSource dataSource,IConstUserQuest questData){return true;}}
