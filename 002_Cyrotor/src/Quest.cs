/*
 * Holds the runtime state of one quest built from a QuestDefinition: quest and per-step states,
 * turn stamps, rewards, register variables and localization variables. It also turns that state
 * into progress text for display. The constructors fetch the game's quest management and
 * repository services, so a Quest can only be built once a Game is running. ReadXml and WriteXml
 * round-trip the whole state as attributes followed by four child elements in a fixed order, with
 * reward droppables stored by assembly-qualified type name. The progression helpers find a step by
 * name in the definition, then read its value from QuestVariables or fall back to the step's
 * progression range.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;


/// <summary>
///     This class represents a runtime instance of a QuestDefinition.
/// </summary>
public class Quest : IXmlSerializable, IGameEntity, ICategoryProvider
{
    /// <summary>
    /// Appended to a step name to form the key of a personal progress variable;
    /// GetNonGlobalProgressionString uses it when asked for personal progress, so step "StepA" is
    /// read from "StepA_Personnal".
    /// </summary>
    public static readonly StaticString PersonnalProgressStepSuffix = "_Personnal";
    //Constructor(s)

    public Quest()
    {
        // Sets every field to its empty value: no definition, zero GUIDs, no rewards or step
        // states, empty dictionaries and turn stamps of -1. Both other constructors chain through
        // this one, and ReadXml overwrites these fields afterwards.
        this.EmpireBits = 0;
        this.GUID = GameEntityGUID.Zero;
        this.QuestDefinition = null;
        this.QuestGiverGUID = GameEntityGUID.Zero;
        this.QuestRewards = new QuestReward[0];
        this.QuestState = QuestState.Unstarted;
        this.QuestVariables = new Dictionary<StaticString, QuestRegisterVariable>();
        this.LocalizationVariables = new Dictionary<string, string>();
        this.StepStates = new QuestState[0];
        this.TurnWhenStarted = -1;
        this.TurnWhenCompleted = -1;

        // The game service must already hold a Game; both quest services are taken from that Game,
        // and the asserts flag any that is missing.
        this.gameService = Services.GetService<Cyrotor.Unity.Game.IGameService>();
        Diagnostics.Assert(this.gameService != null && this.gameService.Game != null && this.gameService.Game is Game);
        this.questManagementService = (this.gameService.Game as Game).GetService<IQuestManagementService>();
        Diagnostics.Assert(this.questManagementService != null);
        this.questRepositoryService = (this.gameService.Game as Game).GetService<IQuestRepositoryService>();
        Diagnostics.Assert(this.questRepositoryService != null);
    }

    /// <summary>
    /// Builds a quest for a definition with one Unstarted state per definition step, so
    /// StepStates[i] lines up with QuestDefinition.Steps[i]; a definition with null Steps gets an
    /// empty StepStates array.
    /// </summary>
    public Quest(GameEntityGUID questGUID, QuestDefinition questDefinition)
        : this()
    {
        Diagnostics.Assert(questGUID.IsValid);
        Diagnostics.Assert(questDefinition != null);

        this.EmpireBits = 0;
        this.GUID = questGUID;
        this.QuestDefinition = questDefinition;

        if (this.QuestDefinition.Steps != null)
        {
            this.StepStates = new QuestState[this.QuestDefinition.Steps.Length];
            for (int stepIndex = 0; stepIndex < this.QuestDefinition.Steps.Length; stepIndex++)
            {
                this.StepStates[stepIndex] = QuestState.Unstarted;
            }
        }
        else
        {
            this.StepStates = new QuestState[0];
        }
    }

    /// <summary>
    /// Adds the rewards and the giver entity on top of the two-argument constructor; the rewards
    /// array reference is stored as passed, not copied.
    /// </summary>
    public Quest(GameEntityGUID questGUID, QuestDefinition questDefinition, QuestReward[] questRewards,
                 GameEntityGUID questGiverGUI)
        : this(questGUID, questDefinition)
    {
        this.QuestRewards = questRewards;
        this.QuestGiverGUID = questGiverGUI;
    }

    //Public Methods
    public virtual void ReadXml(XmlReader reader)
    {
        // The quest's scalar values are attributes of the current element and must be read before
        // ReadStartElement moves into its children; the layout expected here is the one WriteXml
        // produces.
        this.GUID = (GameEntityGUID)reader.GetAttribute<ulong>("GUID");
        this.EmpireBits = reader.GetAttribute<int>("EmpireBits");
        this.QuestState = (QuestState)reader.GetAttribute<int>("QuestState");
        this.TurnWhenStarted = reader.GetAttribute<int>("TurnWhenStarted");
        this.TurnWhenCompleted = reader.GetAttribute<int>("TurnWhenCompleted");
        this.QuestGiverGUID = (GameEntityGUID)reader.GetAttribute<ulong>("QuestGiverGUID");

        string questDefintionName = reader.GetAttribute("QuestDefinitionName");

        // The definition is resolved by name from the QuestDefinition database. When there is no
        // database or the lookup yields null, an error is logged and the rest of the element is
        // still read. WriteXml writes the literal "null" as the name when there was no definition.
        var questDefinitionsDatabase = Databases.GetDatabase<QuestDefinition>(false);
        if (questDefinitionsDatabase != null)
        {
            this.QuestDefinition =
                questDefinitionsDatabase.GetValue(questDefintionName);
        }
        if (this.QuestDefinition == null)
        {
            Diagnostics.LogError("Unable to retrieve quest definition (name: '{0}').", questDefintionName);
        }

        // Moves past the quest start tag; the children must then appear in the order StepStates,
        // QuestVariables, QuestLocalizationVariables, QuestRewards.
        reader.ReadStartElement();

        #region StepStates

        // Each section's Count attribute is read while the reader still sits on that section's
        // start tag, then exactly that many child elements are read; a Count of 0 gives an empty
        // array.
        int stepStateCount = reader.GetAttribute<int>("Count");
        reader.ReadStartElement("StepStates");
            this.StepStates = new QuestState[stepStateCount];
            for (int i = 0; i < stepStateCount; i++)
            {
                // States are stored as integers and cast back to QuestState.
                this.StepStates[i] = (QuestState)reader.ReadElementString<int>("StepState");
            }

        reader.ReadEndElement("StepStates");

        #endregion

        #region Quest Variables

        int variableCount = reader.GetAttribute<int>("Count");
        reader.ReadStartElement("QuestVariables");
            // Clearing first lets ReadXml run on an already filled quest. WriteXml takes the names
            // from a dictionary, so they are unique, which Dictionary.Add requires.
            this.QuestVariables.Clear();
            for (int i = 0; i < variableCount; i++)
            {
                string variableName = reader.GetAttribute("Name");
                int variableValue = reader.ReadElementString<int>("QuestVariable");
                this.QuestVariables.Add(variableName, new QuestRegisterVariable(variableValue));
            }

        reader.ReadEndElement("QuestVariables");

        #endregion

        #region Quest Localization Variables

        int localizationCount = reader.GetAttribute<int>("Count");
        reader.ReadStartElement("QuestLocalizationVariables");
            this.LocalizationVariables.Clear();
            for (int i = 0; i < localizationCount; i++)
            {
                string variableName = reader.GetAttribute("Name");
                string variableValue = reader.ReadElementString("QuestLocalizationVariable");
                this.LocalizationVariables.Add(variableName, variableValue);
            }

        reader.ReadEndElement("QuestLocalizationVariables");

        #endregion

        #region QuestRewards

        // Each QuestReward element carries its settings as attributes and, when its Count is above
        // 0, that many Droppable child elements.
        int count = reader.GetAttribute<int>("Count");
        reader.ReadStartElement("QuestRewards");
        {
            this.QuestRewards = new QuestReward[count];
            for (int i = 0; i < count; i++)
            {
                QuestReward reward = null;

                // All six attributes are read before ReadStartElement moves past the QuestReward
                // start tag.
                int stepNumber = reader.GetAttribute<int>("StepNumber");
                int droppableCount = reader.GetAttribute<int>("Count");
                bool isHidden = reader.GetAttribute<bool>("Hidden");
                string locKey = reader.GetAttribute<string>("LocalizationKey");
                bool justForShow = reader.GetAttribute<bool>("JustForShow");
                int minRank = reader.GetAttribute<int>("MinimumRank");

                reader.ReadStartElement("QuestReward");
                {
                    reward = new QuestReward();
                    reward.LocalizationKey = locKey;
                    reward.StepNumber = stepNumber;
                    reward.Hidden = isHidden;
                    reward.JustForShow = justForShow;
                    reward.MinimumRank = minRank;

                    // With a Count of 0, Droppables stays as QuestReward's constructor leaves it.
                    if (droppableCount > 0)
                    {
                        reward.Droppables = new IDroppable[droppableCount];
                        for (int j = 0; j < droppableCount; j++)
                        {
                            // The element name is captured before anything is read, so the
                            // matching end tag or Skip can name it; WriteXml writes these elements
                            // as "Droppable".
                            string elementName = reader.Reader.Name;

                            System.Type type = null;
                            // Any failure while reading or resolving the type name is swallowed
                            // and leaves type null, which sends the element to the skip branch. A
                            // null droppable written with an empty type name also ends up there.
                            try
                            {
                                string typeName = reader.GetAttribute("AssemblyQualifiedName");
                                type = System.Type.GetType(typeName);
                            }
                            catch
                            {
                            }

                            // Only types that are both IDroppable and Cyrotor IXmlSerializable are
                            // instantiated; passing true to CreateInstance also accepts a
                            // non-public parameterless constructor. Skipped elements leave their
                            // slot in Droppables null, so the loaded array can contain nulls.
                            if (type != null &&
                                typeof(IDroppable).IsAssignableFrom(type) &&
                                typeof(IXmlSerializable).IsAssignableFrom(type))
                            {
                                var droppableSerializable = System.Activator.CreateInstance(type, true) as IXmlSerializable;
                                if (droppableSerializable != null)
                                {
                                    // The droppable reads its own attributes and content from the
                                    // current element, then the Droppable end tag is consumed
                                    // here.
                                    droppableSerializable.ReadXml(reader);
                                    reader.ReadEndElement(elementName);
                                }
                                else
                                {
                                    reader.Skip(elementName);
                                }

                                reward.Droppables[j] = droppableSerializable as IDroppable;
                            }
                            else
                            {
                                reader.Skip(elementName);
                            }
                        }
                    }

                    reader.ReadEndElement("QuestReward");

                    this.QuestRewards[i] = reward;
                }
            }

            reader.ReadEndElement("QuestRewards");
        }

        #endregion
    }

    /// <summary>
    /// All scalar values go out as attributes before any child element, since attributes must come
    /// first; the literal "null" stands in for a missing definition name.
    /// </summary>
    public virtual void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString<ulong>("GUID", this.GUID);
        writer.WriteAttributeString<int>("EmpireBits", this.EmpireBits);
        writer.WriteAttributeString("QuestDefinitionName",
                                    this.QuestDefinition != null
                                        ? this.QuestDefinition.Name.ToString()
                                        : "null");
        // QuestState and the step states are written as their integer values, which ReadXml casts
        // back.
        writer.WriteAttributeString<int>("QuestState", (int)this.QuestState);
        writer.WriteAttributeString<int>("TurnWhenStarted", this.TurnWhenStarted);
        writer.WriteAttributeString<int>("TurnWhenCompleted", this.TurnWhenCompleted);
        writer.WriteAttributeString<ulong>("QuestGiverGUID", this.QuestGiverGUID);

        #region StepStates

        writer.WriteStartElement("StepStates");
        {
            // A null collection is written as Count 0 with no children, so after ReadXml it comes
            // back as an empty collection rather than null; the same pattern is used for every
            // section below.
            if (this.StepStates != null)
            {
                writer.WriteAttributeString<int>("Count", this.StepStates.Length);
                for (int index = 0; index < this.StepStates.Length; index++)
                {
                    writer.WriteElementString<int>("StepState", (int)this.StepStates[index]);
                }
            }
            else
            {
                writer.WriteAttributeString<int>("Count", 0);
            }
        }
        writer.WriteEndElement();

        #endregion

        #region Quest Variables

        writer.WriteStartElement("QuestVariables");
        {
            if (this.QuestVariables != null)
            {
                writer.WriteAttributeString<int>("Count", this.QuestVariables.Count);
                foreach (var variable in this.QuestVariables)
                {
                    writer.WriteStartElement("QuestVariable");
                    writer.WriteAttributeString<StaticString>("Name", variable.Key);
                    // Only the register variable's integer Value is stored; ReadXml rebuilds each
                    // QuestRegisterVariable from that integer.
                    writer.WriteString(variable.Value.Value);
                    writer.WriteEndElement();
                }
            }
            else
            {
                writer.WriteAttributeString<int>("Count", 0);
            }
        }
        writer.WriteEndElement();

        #endregion

        #region Quest Localization Variables

        writer.WriteStartElement("QuestLocalizationVariables");
        {
            if (this.LocalizationVariables != null)
            {
                writer.WriteAttributeString<int>("Count", this.LocalizationVariables.Count);
                foreach (var variable in this.LocalizationVariables)
                {
                    writer.WriteStartElement("QuestLocalizationVariable");
                    writer.WriteAttributeString("Name", variable.Key);
                    writer.WriteString(variable.Value);
                    writer.WriteEndElement();
                }
            }
            else
            {
                writer.WriteAttributeString<int>("Count", 0);
            }
        }
        writer.WriteEndElement();

        #endregion

        writer.WriteStartElement("QuestRewards");
        {
            if (this.QuestRewards != null)
            {
                writer.WriteAttributeString<int>("Count", this.QuestRewards.Length);
                for (int i = 0; i < this.QuestRewards.Length; i++)
                {
                    var reward = this.QuestRewards[i];

                    // A reward without droppables gets its attributes only when it has a
                    // localization key; otherwise an empty QuestReward element is written.
                    if (reward.Droppables == null || reward.Droppables.Length == 0)
                    {
                        //Write without any Droppable
                        writer.WriteStartElement("QuestReward");

                        if (!string.IsNullOrEmpty(reward.LocalizationKey))
                        {
                            writer.WriteAttributeString("LocalizationKey", reward.LocalizationKey);
                            writer.WriteAttributeString<int>("StepNumber", reward.StepNumber);
                            writer.WriteAttributeString<bool>("Hidden", reward.Hidden);
                            writer.WriteAttributeString<int>("Count", 0);
                            writer.WriteAttributeString<bool>("JustForShow", reward.JustForShow);
                            writer.WriteAttributeString<int>("MinimumRank", reward.MinimumRank);
                        }

                        writer.WriteEndElement();
                    }
                    else
                    {
                        //Write with Droppables
                        writer.WriteStartElement("QuestReward");
                        writer.WriteAttributeString<int>("StepNumber", reward.StepNumber);
                        // Count is the number of Droppable children that follow, which ReadXml
                        // uses to size the Droppables array.
                        writer.WriteAttributeString<int>("Count", reward.Droppables.Length);
                        writer.WriteAttributeString<bool>("Hidden", reward.Hidden);
                        writer.WriteAttributeString("LocalizationKey", reward.LocalizationKey);
                        writer.WriteAttributeString<bool>("JustForShow", reward.JustForShow);
                        writer.WriteAttributeString<int>("MinimumRank", reward.MinimumRank);
                        // Each droppable becomes a Droppable element tagged with its
                        // assembly-qualified type name, which ReadXml uses to recreate the
                        // instance; the droppable writes its own content.
                        for (int j = 0; j < reward.Droppables.Length; j++)
                        {
                            writer.WriteStartElement("Droppable");
                            IDroppable droppable = reward.Droppables[j];
                            // A null entry still gets an element so the written Count stays
                            // correct, but with an empty type name, which ReadXml skips.
                            if (droppable == null)
                            {
                                Diagnostics.LogWarning("Attempting to serialize null droppable; skipping...");
                                writer.WriteAttributeString("AssemblyQualifiedName", string.Empty);
                            }
                            else
                            {
                                writer.WriteAttributeString("AssemblyQualifiedName", droppable.GetType().AssemblyQualifiedName);
                                var droppableSerializable = reward.Droppables[j] as IXmlSerializable;

                                droppableSerializable.WriteXml(writer);
                            }

                            writer.WriteEndElement();
                        }

                        writer.WriteEndElement();
                    }
                }
            }
            else
            {
                writer.WriteAttributeString<int>("Count", 0);
            }
        }
        writer.WriteEndElement();
    }


    //Properties

    public int EmpireBits { get; set; }

    /// <summary>
    /// Only the constructor and ReadXml assign it.
    /// </summary>
    public GameEntityGUID GUID { get; private set; }

    public QuestDefinition QuestDefinition { get; set; }

    public GameEntityGUID QuestGiverGUID { get; set; }

    public QuestReward[] QuestRewards { get; set; }

    public QuestState QuestState { get; set; }

    /// <summary>
    /// Parallel to QuestDefinition.Steps: StepStates[i] is the state of step i. GetCurrentStepIndex
    /// scans this array for the first InProgress entry.
    /// </summary>
    public QuestState[] StepStates { get; private set; }

    /// <summary>
    /// Initialised to -1, as is TurnWhenStarted; within this class only ReadXml assigns them.
    /// </summary>
    public int TurnWhenCompleted { get; set; }

    public int TurnWhenStarted { get; set; }

    /// <summary>
    /// Keyed by step name, or by step name plus PersonnalProgressStepSuffix. A stored value for a
    /// step takes precedence over the range start in GetStepProgressionValueByName.
    /// </summary>
    public Dictionary<StaticString, QuestRegisterVariable> QuestVariables { get; private set; }

    public Dictionary<string, string> LocalizationVariables { get; private set; }

    //IGameEntity implementation
    public StaticString Name
    {
        // Falls back to an empty name when no definition is loaded, for example after ReadXml
        // could not find it; Category and SubCategory do the same.
        get
        {
            if (this.QuestDefinition != null)
            {
                return this.QuestDefinition.Name;
            }

            return string.Empty;
        }
    }

    //ICategoryProvider implementation
    public StaticString Category
    {
        get
        {
            if (this.QuestDefinition != null)
            {
                return this.QuestDefinition.Category;
            }

            return string.Empty;
        }
    }

    public StaticString SubCategory
    {
        get
        {
            if (this.QuestDefinition != null)
            {
                return this.QuestDefinition.SubCategory;
            }

            return string.Empty;
        }
    }

    public bool IsMainQuest()
    {
        return this.QuestDefinition.IsMainQuest();
    }

    /// <summary>
    /// Returns a position only when the giver GUID resolves through the game's entity repository to
    /// a point of interest of type Village or Citadel. Every other case, including a zero giver
    /// GUID, gives WorldPosition.Invalid.
    /// </summary>
    public WorldPosition GetQuestGiverPosition()
    {
        if (QuestGiverGUID != GameEntityGUID.Zero)
        {
            IGameService gameService = Services.GetService<IGameService>();
            if (gameService != null && gameService.Game != null &&
                gameService.Game != null && gameService.Game.Services != null)
            {
                IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
                IGameEntity entity;
                if (gameEntityRepositoryService != null && gameEntityRepositoryService.TryGetValue(this.QuestGiverGUID, out entity))
                {
                    PointOfInterest poi = entity as PointOfInterest;
                    if (poi != null)
                    {
                        if (poi.Type == "Village" || poi.Type == "Citadel")
                        {
                            return poi.WorldPosition;
                        }
                    }
                }
            }
        }

        return WorldPosition.Invalid;
    }

    public StaticString GetProgressionString(StaticString questStepName)
    {
        StaticString progressionString = string.Empty;

        // Medal and Wonder quests that are Completed or Failed return only a localized text whose
        // key is "%GlobalQuestCompleted" or "%GlobalQuestFailed" followed by the category.
        if (this.QuestDefinition.Category == QuestDefinition.CategoryMedal ||
            this.QuestDefinition.Category == QuestDefinition.CategoryWonder)
        {
            switch (this.QuestState)
            {
                case QuestState.Completed:
                    return AgeLocalizer.Instance.LocalizeString("%GlobalQuestCompleted" + this.QuestDefinition.Category);
                case QuestState.Failed:
                    return AgeLocalizer.Instance.LocalizeString("%GlobalQuestFailed" + this.QuestDefinition.Category);
                default:
                    break;
            }
            int era;
            // The era comes from a SubCategory of the form "Era" plus a number: "Era3" gives 3. If
            // no empire's current technology era reaches it, a localized warning and two line
            // breaks go in front of the progress text. A SubCategory that does not parse skips
            // this check.
            if (int.TryParse(this.QuestDefinition.SubCategory.ToString().Replace("Era", string.Empty), out era))
            {
                Game game = this.gameService.Game as Game;
                bool eraEnough = false;
                for (int iEmpire = 0; iEmpire < game.Empires.Length; iEmpire++)
                {
                    if (game.Empires[iEmpire] != null)
                    {
                        DepartmentOfScience department = game.Empires[iEmpire].GetAgency<DepartmentOfScience>();
                        if (department != null)
                        {
                            if (department.CurrentTechnologyEraNumber >= era)
                            {
                                eraEnough = true;
                            }
                        }
                    }
                }
                if (!eraEnough)
                {
                    progressionString += AgeLocalizer.Instance.LocalizeString("%" + this.QuestDefinition.Category + "EraInsufficient")
                                       + System.Environment.NewLine + System.Environment.NewLine;
                }

            }
        }

        // Non-global quests build their text locally; global ones delegate to the quest management
        // service, passing this quest and the step name.
        if (!this.QuestDefinition.IsGlobal)
        {
            progressionString += this.GetNonGlobalProgressionString(questStepName);
        }
        else
        {
            progressionString += this.questManagementService.GetGlobalProgressionString(this, questStepName);
        }

        return progressionString;
    }

    public int GetCurrentProgression(bool personnal = false)
    {
        // The value is read by step name through GetStepProgressionValueByName, so it is the
        // stored variable, the range start, or -1. If no step is InProgress, the last step is
        // used.
        int stepIndex= GetCurrentStepIndex(); //take the step with the InProgress state. This start at 0, which is the first step
        return GetStepProgressionValueByName(this.QuestDefinition.Steps[stepIndex].Name);
    }

    public StaticString GetNonGlobalProgressionString(StaticString questStepName, bool personnal = false)
    {
        //Here we are computing the progression string for a step on which a quest is InProgress or already Completed, we're using real values
        StaticString progressionString = string.Empty;
        // With personnal set, the value comes from the suffixed variable, but the end value still
        // comes from the base step's range. Without such a variable, the lookup falls back to a
        // range under the suffixed name, which gives -1 when no step has that name.
        StaticString stepName = personnal ? new StaticString(questStepName + PersonnalProgressStepSuffix) : questStepName;
        // A missing value (-1) is clamped to 0 and a value above the end is capped. With an end of
        // 5, a stored 7 gives "5/5", and a missing value gives "0/5" or, for the base name, the
        // range start over 5. A step without a range yields an empty string.
        int currentProgression = Math.Max(0, this.GetStepProgressionValueByName(stepName));
    
        if (this.GetStepProgressionRangeByName(questStepName) != null)
        {
            int endProgression = this.GetStepProgressionRangeByName(questStepName).EndValue;
            int stepProgression = Mathf.Min(endProgression, currentProgression);
            progressionString = stepProgression.ToString() + "/" + endProgression.ToString();
        }

        return progressionString;
    }

    public StaticString GetStepTooltipText(QuestStep step)
    {
        // The tooltip key is "%" plus the step name plus "Tooltip"; global quests in progress also
        // get their progress text on a new line.
        StaticString stepTooltipText = AgeLocalizer.Instance.LocalizeString("%" + step.Name + "Tooltip");

        if (this.QuestDefinition.IsGlobal && this.QuestState == QuestState.InProgress)
        {
            stepTooltipText += Environment.NewLine + this.GetProgressionString(step.Name);
        }
        return stepTooltipText;
    }

    /// <summary>
    /// Linear search over the definition's step names; null, empty or unknown names give -1.
    /// </summary>
    public int GetStepIndexByName(StaticString stepName)
    {
        if (StaticString.IsNullOrEmpty(stepName))
        {
            return -1;
        }

        for (int i = 0; i < this.QuestDefinition.Steps.Length; i++)
        {
            if (stepName == this.QuestDefinition.Steps[i].Name)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Returns the first step whose state is InProgress, checking only up to the shorter of Steps
    /// and StepStates. When none is in progress, it returns the last step's index, which is -1 for
    /// a definition with no steps.
    /// </summary>
    public int GetCurrentStepIndex()
    {
        for (int i =0;i< this.QuestDefinition.Steps.Length && i < this.StepStates.Length;++i)
        {
            if (this.StepStates[i] == QuestState.InProgress)
            {
                return i;
            }
        }
        return this.QuestDefinition.Steps.Length - 1;
    }

    /// <summary>
    /// A stored variable wins, then the step's range start, else -1. For example, a step with range
    /// start 0 and no variable gives 0.
    /// </summary>
    public int GetStepProgressionValueByName(StaticString stepName)
    {
        QuestRegisterVariable questRegisterVariable;
        if (this.QuestVariables.TryGetValue(stepName, out questRegisterVariable))
        {
            return questRegisterVariable.Value;
        }

        var qspr = this.GetStepProgressionRangeByName(stepName);
        if (qspr != null)
        {
            return qspr.StartValue;
        }

        return -1;
    }

    /// <summary>
    /// Null when the name matches no step; a matched step's own ProgressionRange may also be null.
    /// </summary>
    public QuestStepProgressionRange GetStepProgressionRangeByName(StaticString stepName)
    {
        int stepIndex = this.GetStepIndexByName(stepName);
        if (stepIndex != -1)
        {
            return this.QuestDefinition.Steps[stepIndex].ProgressionRange;
        }
        else
        {
            return null;
        }
    }

    public void OnStepProgressionChange(QuestStep step, int progressionValue)
    {
        QuestStepProgressionRange progressionRange = this.GetStepProgressionRangeByName(step.Name);
        if (progressionRange != null )
        {
        }
    }

    /// <summary>
    /// Set once in the parameterless constructor, which every constructor runs.
    /// </summary>
    private IGameService gameService;
    private IQuestManagementService questManagementService;
    private IQuestRepositoryService questRepositoryService;
}
