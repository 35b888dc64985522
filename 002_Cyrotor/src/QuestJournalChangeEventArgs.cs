/*
 * Carries the quest that a QuestJournal Change or ActiveQuestChange event concerns; for a cleared
 * active quest, this is null.
 */
using System;


public class QuestJournalChangeEventArgs : EventArgs
{
	#region Constructors

	public QuestJournalChangeEventArgs(Quest quest)
	{
		this.Quest = quest;
	}

	#endregion

	#region Properties

	public Quest Quest
	{
		get;
		private set;
	}

	#endregion
}
