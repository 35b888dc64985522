/*
 * Keeps quests sorted into Completed, Failed and InProgress lists and tracks one in-progress quest
 * as the active quest. Register files a started quest under its current state and may make it
 * active. Complete moves a finished quest into its final list and picks a new active quest when
 * needed. Change fires whenever a list gains a quest, and ActiveQuestChange fires whenever the
 * active quest is replaced. ReadXml and WriteXml save and restore the lists, and restore the
 * active quest by its GUID.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Quest;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class QuestJournal : IXmlSerializable
{
	#region Fields

    private Quest activeQuest;

	/// <summary>
	/// The constructor creates one list per state except Unstarted. Lookups for Unstarted therefore
	/// return null, and quests in that state are never stored.
	/// </summary>
	private Dictionary<QuestState, List<Quest>> quests;
    
	#endregion

	#region Events

	public event EventHandler<QuestJournalChangeEventArgs> ActiveQuestChange;

	public event EventHandler<QuestJournalChangeEventArgs> Change;

	#endregion

	#region Constructors

	public QuestJournal()
	{
		this.quests = new Dictionary<QuestState, List<Quest>>();
		this.quests.Add(QuestState.Completed, new List<Quest>());
		this.quests.Add(QuestState.Failed, new List<Quest>());
		this.quests.Add(QuestState.InProgress, new List<Quest>());
	}

	#endregion
    
	#region Properties

    public Quest ActiveQuest
    {
        get
        {
            return this.activeQuest;
        }
        // Assigning the current quest again does nothing. A non-null quest must be InProgress;
        // otherwise a warning is logged and the active quest is kept. Null clears the active
        // quest, and any accepted change raises ActiveQuestChange.
        set
        {
            if (this.activeQuest != value)
            {
                if (value != null)
                {
                    switch (value.QuestState)
                    {
                        case QuestState.Unstarted:
                            Diagnostics.LogWarning("Cannot set active quest (name: '{0}') because it is not yet in progress (state: '{1}')", new object[] { value.QuestDefinition.Name, value.QuestState });
                            return;

                        case QuestState.Completed:
                        case QuestState.Failed:
                            Diagnostics.LogWarning("Cannot set active quest (name: '{0}') because it is no longer in progress (state: '{1}')", new object[] { value.QuestDefinition.Name, value.QuestState });
                            return;

                        case QuestState.InProgress:
                            break;
                    }
                }

                this.activeQuest = value;
                this.OnActiveQuestChange(new QuestJournalChangeEventArgs(this.activeQuest));
            }
        }
    }

    /// <summary>
    /// Returns a read-only view of the list for the given state, or null for Unstarted. Read gives
    /// the same result.
    /// </summary>
    public ReadOnlyCollection<Quest> this[QuestState questState]
	{
		get
		{
			List<Quest> quests;
			if (this.quests.TryGetValue(questState, out quests))
			{
				return quests.AsReadOnly();
			}

			return null;
		}
	}

	#endregion

	#region Methods

	public ReadOnlyCollection<Quest> Read(QuestState questState)
    {
		List<Quest> quests;
		if (this.quests.TryGetValue(questState, out quests))
		{
			return quests.AsReadOnly();
        }

        return null;
    }

	/// <summary>
	/// Null throws ArgumentNullException, and an Unstarted quest logs an error and is ignored. A
	/// quest goes into the list for its current state, so a quest registered after it has finished
	/// is filed under Completed or Failed directly.
	/// </summary>
	public void Register(Quest quest)
	{
        if (quest == null)
        {
            throw new ArgumentNullException("quest");
        }

        switch (quest.QuestState)
        {
            case QuestState.InProgress:
            case QuestState.Completed:
            case QuestState.Failed:
				// Duplicates are found by GUID in every list, so a quest already filed under
				// another state is refused as well.
				foreach (KeyValuePair<QuestState, List<Quest>> iteratorQuestsKeyValuePair in this.quests)
				{
					if(iteratorQuestsKeyValuePair.Value.Exists((iterator) => iterator.GUID == quest.GUID))
					{
						Diagnostics.LogError("Quest (name: '{0}') has already been registered.", new object[] { quest.QuestDefinition.Name });
						return;
					}
				}

				List<Quest> registeredQuests = this.quests[quest.QuestState];

				if (!registeredQuests.Contains(quest))
				{
					registeredQuests.Add(quest);
					this.OnChange(new QuestJournalChangeEventArgs(quest));

					// The first non-hidden quest registered while nothing is active becomes
					// active. A quest tagged hidden is never made active here.
					if(this.ActiveQuest == null && !quest.QuestDefinition.Tags.Contains(QuestDefinition.TagHidden))
					{
						this.ActiveQuest = quest;
					}
				}
                break;

            case QuestState.Unstarted:
                Diagnostics.LogError("Quest (name: '{0}') has not started yet.", new object[] { quest.QuestDefinition.Name });
                break;
        }
    }

	/// <summary>
	/// Expects the quest's state to be Completed or Failed already; an Unstarted or InProgress
	/// quest logs an error and nothing moves. A quest never registered as in progress only draws a
	/// warning and is still added.
	/// </summary>
	public void Complete(Quest quest)
    {
        if (quest == null)
        {
            throw new ArgumentNullException("quest");
        }

        switch (quest.QuestState)
        {
            case QuestState.Completed:
            case QuestState.Failed:
                {
                    List<Quest> inProgressQuests = this.quests[QuestState.InProgress];
                    if (!inProgressQuests.Contains(quest))
                    {
                        Diagnostics.LogWarning("Quest (name: '{0}') has not been registered as being in progress.", new object[] { quest.QuestDefinition.Name });
                    }

					// Removes the quest from every list that holds its GUID, including its own
					// final list, so completing it twice still leaves one entry. If the quest is
					// found under the other final state, an error is logged but it is still moved.
					foreach (KeyValuePair<QuestState, List<Quest>> iteratorQuestsKeyValuePair in this.quests)
					{
						if (iteratorQuestsKeyValuePair.Value.Exists((iterator) => iterator.GUID == quest.GUID))
						{
							iteratorQuestsKeyValuePair.Value.Remove(quest);
							if (iteratorQuestsKeyValuePair.Key != QuestState.InProgress && quest.QuestState != iteratorQuestsKeyValuePair.Key)
							{
								Diagnostics.LogError("Quest (name: '{0}') was already registered as being in the different state '{1}'.", new object[] { quest.QuestDefinition.Name, iteratorQuestsKeyValuePair.Key.ToString() });
							}
						}
					}

                    List<Quest> completedQuests = this.quests[quest.QuestState];
                    completedQuests.Add(quest);

                    this.OnChange(new QuestJournalChangeEventArgs(quest));

                    // When the finished quest was active, the in-progress list is scanned from its
                    // end, so the most recently added non-hidden quest takes over. If every
                    // remaining quest is hidden, replacingQuest stays null and the active quest is
                    // cleared.
                    if (quest == this.ActiveQuest)
                    {
                        List<Quest> completeQuests = this.quests[QuestState.InProgress];
                        if (completeQuests.Count > 0)
                        {
                            Quest replacingQuest = null;
                            // try to get the next quest in progress
                            for (int i = completeQuests.Count - 1; i >= 0; i--)
                            {
                                if (completeQuests[i].QuestDefinition.Tags.Contains(QuestDefinition.TagHidden))
                                {
                                    continue;
                                }

                                replacingQuest = completeQuests[i];
                                break;
                            }
                            this.ActiveQuest = replacingQuest;
                        }
                        else
                        {
                            this.ActiveQuest = null;
                        }
                    }
                }
                break;

            case QuestState.Unstarted:
            case QuestState.InProgress:
                Diagnostics.LogError("Quest (name: '{0}') has not completed yet.", new object[] { quest.QuestDefinition.Name });
                break;
        }
	}

	#region Xml serialization

	public virtual void ReadXml(XmlReader reader)
	{
		// The active GUID is an attribute of the journal element itself, so it must be read before
		// ReadStartElement moves past that element.
		ulong activeQuestGUID = reader.GetAttribute<ulong>("ActiveQuestGUID");

        reader.ReadStartElement();

        // Clears all the quests information.
        foreach (KeyValuePair<QuestState, List<Quest>> iteratorQuestsKeyValuePair in this.quests)
        {
            List<Quest> quests = iteratorQuestsKeyValuePair.Value;
            quests.Clear();
        }

        // Each child element is named after a QuestState and carries its quest Count as an
        // attribute, read before its start tag is consumed. An unknown element name makes
        // Enum.Parse throw, and the exception is rethrown.
        while (reader.IsStartElement())
		{
			string elementName = reader.Reader.Name;
			int count = reader.GetAttribute<int>("Count");

			try
			{
                QuestState questState = (QuestState)Enum.Parse(typeof(QuestState), elementName);

				reader.ReadStartElement();
				for (int i = 0; i < count; i++)
				{
					Quest quest = reader.ReadElementSerializable<Quest>();

					// Entries that load as null or without a QuestDefinition are skipped rather
					// than stored.
					if (quest == null || quest.QuestDefinition == null)
					{
						continue;
					}

					List<Quest> quests;
					// Quests go into the list for their own deserialized state, not the element
					// they were read from, and an Unstarted quest is dropped. For example, a quest
					// under the Failed element whose state reads Completed lands in Completed and
					// logs the mismatch.
					if (this.quests.TryGetValue(quest.QuestState, out quests))
					{
						quests.Add(quest);
					}

					if (questState != quest.QuestState)
					{
						Diagnostics.LogError("Quest state mismatch.");
					}
				}

                reader.ReadEndElement(elementName);
			}
			catch
			{
				throw;
			}
		}

        this.activeQuest = null;

        // The active quest is looked up only among in-progress quests by GUID; zero means none,
        // and no match leaves it null. The field is set directly, so loading fires no
        // ActiveQuestChange and skips the setter's state checks.
        if (activeQuestGUID != 0u)
        {
            this.activeQuest = this.quests[QuestState.InProgress].FirstOrDefault<Quest>(delegate (Quest match)
            {
                return activeQuestGUID == (ulong)match.GUID;
            });
        }
	}

	public virtual void WriteXml(XmlWriter writer)
	{
        // Written before any child element because attributes must precede content. It is omitted
        // when nothing is active.
        if (this.ActiveQuest != null)
        {
            writer.WriteAttributeString<ulong>("ActiveQuestGUID", (ulong)this.ActiveQuest.GUID);
        }

        // Writes one element per state list, named by the state and carrying its Count, in the
        // layout ReadXml expects.
        foreach (KeyValuePair<QuestState, List<Quest>> iteratorQuestsKeyValuePair in this.quests)
        {
            writer.WriteStartElement(iteratorQuestsKeyValuePair.Key.ToString());

            List<Quest> quests = iteratorQuestsKeyValuePair.Value;
            writer.WriteAttributeString("Count", quests.Count);
            foreach (Quest iteratorQuest in quests)
            {
                IXmlSerializable serializable = iteratorQuest;
                writer.WriteElementSerializable(ref serializable);
            }

            writer.WriteEndElement();
        }
    }

	#endregion

	#region Events

	/// <summary>
	/// Both raisers check for subscribers first, because invoking an event delegate with no
	/// handlers attached would throw.
	/// </summary>
	private void OnActiveQuestChange(QuestJournalChangeEventArgs e)
	{
		if (this.ActiveQuestChange != null)
		{
			this.ActiveQuestChange(this, e);
		}
	}

	private void OnChange(QuestJournalChangeEventArgs e)
    {
        if (this.Change != null)
        {
            this.Change(this, e);
        }
    }

	#endregion
    #endregion
}
