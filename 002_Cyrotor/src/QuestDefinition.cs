using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;

/// <summary>
/// A quest, read from the QuestDefinition database: its category (main quest, medal, wonder...),
/// its steps, its variables and the behaviour tree that runs it. A global quest is run by the
/// quest manager for every empire at once; its winner is the first empire to complete it, or
/// every participant.
/// </summary>
public class QuestDefinition : DatatableElement
{
	public static readonly StaticString CategoryMainQuest = new StaticString("MainQuest");

	public static readonly StaticString CategoryMedal = new StaticString("Medal");

	public static readonly StaticString CategoryWonder = new StaticString("Wonder");

	/// <summary>
	/// A quest whose notices and journal entries are hidden from the player.
	/// </summary>
	public static readonly StaticString TagHidden = new StaticString("Hidden");

	/// <summary>
	/// Carried by the chapter that ends the main quest.
	/// </summary>
	public static readonly StaticString TagMainQuestLastChapter = new StaticString("MainQuestLastChapter");

	public QuestDefinition()
	{
		this.Category = StaticString.Empty;
		this.SubCategory = StaticString.Empty;
		this.Tags = new Tags();
		this.GlobalWinner = GlobalQuestWinner.Invalid;
	}

	[XmlIgnore]
	public StaticString Category { get; private set; }

	[XmlAttribute("GlobalWinner")]
	public GlobalQuestWinner GlobalWinner { get; set; }

	[XmlAttribute("IsGlobal")]
	public bool IsGlobal { get; set; }

	/// <summary>
	/// The behaviour tree that runs the quest, a controller as the data writes it (the nodes its
	/// children may be are given to the database that reads the quests); each quest in progress
	/// runs a copy of it.
	/// </summary>
	[XmlElement(Type = typeof(BehaviourTreeNode_Sequence), ElementName = "Controller_Sequence")]
	[XmlElement(Type = typeof(BehaviourTreeNode_Selector), ElementName = "Controller_Selector")]
	[XmlElement(Type = typeof(BehaviourTreeNode_Parallel), ElementName = "Controller_Parallel")]
	[XmlElement(Type = typeof(BehaviourTreeNode_Loop), ElementName = "Controller_Loop")]
	public BehaviourTreeNode Root { get; set; }

	/// <summary>
	/// Whether a quest target locked by another quest may still be used by this one.
	/// </summary>
	[XmlAttribute("SkipLockedQuestTarget")]
	public bool SkipLockedQuestTarget { get; set; }

	[XmlElement("Step", typeof(QuestStep))]
	public QuestStep[] Steps { get; set; }

	[XmlIgnore]
	public StaticString SubCategory { get; private set; }

	[XmlIgnore]
	public Tags Tags { get; private set; }

	[XmlElement("Var", typeof(QuestVariableDefinition))]
	public QuestVariableDefinition[] Variables { get; set; }

	/// <summary>
	/// The quest variable that holds the index of the empire that won a global quest (read when
	/// the quest has failed for the others).
	/// </summary>
	public static readonly StaticString WinnerVariableName = new StaticString("$WinnerEmpireIndex");

	[XmlAttribute("Category")]
	public string XmlSerializableCategory
	{
		get
		{
			return this.Category;
		}
		set
		{
			this.Category = value;
		}
	}

	[XmlAttribute("SubCategory")]
	public string XmlSerializableSubCategory
	{
		get
		{
			return this.SubCategory;
		}
		set
		{
			this.SubCategory = value;
		}
	}

	[XmlAttribute("Tags")]
	public string XmlSerializableTags
	{
		get
		{
			return this.Tags.ToString();
		}
		set
		{
			this.Tags = new Tags();
			if (!string.IsNullOrEmpty(value))
			{
				this.Tags.ParseTags(value);
			}
		}
	}

	public bool IsMainQuest()
	{
		return this.Category == QuestDefinition.CategoryMainQuest;
	}

	public bool IsMainQuestLastChapter()
	{
		return this.IsMainQuest() && this.Tags.Contains(QuestDefinition.TagMainQuestLastChapter);
	}
}
