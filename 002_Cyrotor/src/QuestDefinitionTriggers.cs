/*
 * Declares the XML-serialized trigger groups for a quest definition. There is one group for
 * completion and one for failure, and each holds a Tags value.
 */
using System;
using System.Xml.Serialization;


using Cyrotor;


public class QuestDefinitionTriggers
{
	#region Serializable fields

	[XmlElement]
	public QuestDefinitionTriggers.Collection OnQuestCompleted
	{
		get;
		set;
	}

	[XmlElement]
	public QuestDefinitionTriggers.Collection OnQuestFailed
	{
		get;
		set;
	}

	#endregion

	#region Nested types

	public class Collection
	{
		public Tags Tags
		{
			get;
			set;
		}
	}

	#endregion
}
