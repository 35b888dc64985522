/*
 * Builds and refreshes one era's disk in a research screen. SetupEra collects the era's visible,
 * eligible technologies, places one TechnologyFrame per technology around the disk center and,
 * when a shared downloadable content is present, fetches the quest services. RefreshEra relies on
 * Era, Empire, Technologies and the refresh delegate set by SetupEra, so it must run after it.
 * Each RefreshEra recolors the disk and rebuilds its tooltip, draws unlock-progress sectors for a
 * locked era, gathers this era's medal and wonder quests the first time they are found, and
 * refreshes every technology frame from the empire's current research state. Medal and wonder
 * items are placed along an arc by an angle field that grows as each medal is bound.
 */
using System;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Gui;
using System.Collections.Generic;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Localization;
using System.Linq;

public class ResearchEraFrame : MonoBehaviour
{
    /// <summary>
    /// Caps how many technologies share the full circle when spreadAngle is computed; with 8 here
    /// and 12 technologies, the step is 2π/8.
    /// </summary>
    public int TechnologiesPerLayer = 8;

    public float NominalLayerRadius = 0.45f;

    public AgeTransform AgeTransform;

    public AgePrimitiveImage EraDisk;

    public AgePrimitiveLabel EraNumber;

    public AgeTransform EraUnlockContainer;

    public AgeTransform TechnologiesContainer;

    public AgeTransform MedalsContainer;

    public AgeTransform WondersContainer;

    public AgePrimitiveImage[] CategoryImages;

    public Transform TechnologyFramePrefab;

    public Transform EraUnlockPrefab;

    public Transform MedalPrefab;

    public Transform WonderPrefab;

    public Color DisabledEraColor;

    public Color EnabledEraColor;

    public Color DisabledTextColor;

    public Color EnabledTextColor;

    /// <summary>
    /// Angular step in radians, set by SetupEra to 2π divided by the technology count, or by
    /// TechnologiesPerLayer once the count reaches it.
    /// </summary>
    private float spreadAngle;

    /// <summary>
    /// Middle of this frame's AgeTransform, taken in SetupEra; technology frames are offset from
    /// this point.
    /// </summary>
    private Vector2 diskCenter;

    /// <summary>
    /// Set to RefreshTechnology at the end of SetupEra and used by RefreshEra for every technology
    /// row.
    /// </summary>
    private AgeTransform.RefreshTableItem<TechnologyDefinition> refreshTechnologyDelegate;

    /// <summary>
    /// Maps each listed technology to its frame; filled by SetupTechnology and read by
    /// GetTechnologyAgeTransform.
    /// </summary>
    private Dictionary<TechnologyDefinition, TechnologyFrame> technologiesDictionnary;

    /// <summary>
    /// True only when the shared downloadable content was reported during SetupEra; gates the medal
    /// and wonder section of RefreshEra.
    /// </summary>
    private bool displayMedalsAndWonder;

    /// <summary>
    /// Recomputed by each RefreshEra: true when this era's wonder technology is researched or the
    /// era is number 1, and passed to every medal and wonder item.
    /// </summary>
    private bool unlockedWonderTech;

    private GameObject selectionClient;

    /// <summary>
    /// Built once, on the first RefreshEra that finds a quest journal, then kept for later
    /// refreshes.
    /// </summary>
    private List<Quest> medalQuests;

    /// <summary>
    /// Filled by SetupMedal as each medal item is bound, so later refreshes can update the items
    /// without rebinding them.
    /// </summary>
    private List<MedalGuiItem> medalQuestsGui;

    private Quest wonderQuest;

    /// <summary>
    /// Holds at most the single wonder for this era, taken from OrderedWonders by era number.
    /// </summary>
    private DepartmentOfIndustry.ConstructibleElement[] wonders;

    private IQuestManagementService questManagementService;

    private IQuestRepositoryService questRepositoryService;

    private IGameService gameService;

    private DepartmentOfTheInterior departmentOfTheInterior;

    private DepartmentOfIndustry departmentOfIndustry;

    /// <summary>
    /// Running angle in degrees for the next medal; it starts at 270 minus half a medal's spread
    /// and is advanced by SetupMedal.
    /// </summary>
    private float currentAngle;

    /// <summary>
    /// Angle handed to each wonder item; RefreshEra sets it to 239 when the wonder is first found.
    /// </summary>
    private float currentWonderAngle;

    #region Properties

    public Empire Empire { get; private set; }

    public ResearchEraFrame.TechnologyEra Era { get; private set; }

    public List<TechnologyDefinition> Technologies { get; private set; }

    #endregion

    /// <summary>
    /// The dictionary indexer throws KeyNotFoundException for a definition that was not set up for
    /// this era.
    /// </summary>
    public AgeTransform GetTechnologyAgeTransform(TechnologyDefinition definition)
    {
        return this.technologiesDictionnary[definition].AgeTransform;
    }

    /// <summary>
    /// Tooltips are docked only when the frames are not in simple mode.
    /// </summary>
    public void SetSimpleMode(bool simple)
    {
        List<TechnologyFrame> children = this.TechnologiesContainer.GetChildren<TechnologyFrame>(true);
        for (int i = 0; i < children.Count; i++)
        {
            children[i].SetSimpleMode(simple);
            children[i].DockTooltip(!simple);
        }
    }    

    /// <summary>
    /// Stores the industry and interior departments for the later wonder binding. It then styles
    /// the disk for the locked or unlocked case, loads medal and wonder data the first time they
    /// are available, and refreshes all technology frames.
    /// </summary>
    public void RefreshEra(bool unlocked, DepartmentOfIndustry departmentOfIndustry, DepartmentOfTheInterior departmentOfTheInterior, DepartmentOfScience departmentOfScience)
    {
        this.departmentOfIndustry = departmentOfIndustry;
        this.departmentOfTheInterior = departmentOfTheInterior;

        // The wonder technology name is formed by appending the era number, for example
        // TechnologyDefinitionWonder2 for era 2; era 1 counts as unlocked whatever that state is.
        var technologyState = departmentOfScience.GetTechnologyState("TechnologyDefinitionWonder" + this.Era.EraNumber);
        this.unlockedWonderTech = technologyState == DepartmentOfScience.ConstructibleElement.State.Researched || this.Era.EraNumber == 1;

        // Hides every unlock sector first; the locked branch shows only the earned sectors again,
        // and an unlocked era shows none.
        for (int i = 0; i < this.EraUnlockContainer.GetChildren().Count; i++)
        {
            this.EraUnlockContainer.GetChildren()[i].Visible = false;
        }

        if (unlocked)
        {
            this.EraDisk.TintColor = this.EnabledEraColor;
            this.EraNumber.TintColor = this.EnabledTextColor;
            // The era's effect text replaces $EraEffects; for era 3 it comes from the key
            // %NotificationNewEra3Effects.
            this.EraDisk.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%ResearchEraUnlockedDescription").Replace("$EraEffects", AgeLocalizer.Instance.LocalizeString("%NotificationNewEra" + this.Era.EraNumber + "Effects"));

	        {
		        TechnologyEra era = Era;
		        // Empires tagged FactionTraitDrakkens8 see a plan level one above the era number,
		        // so era 4 gives 5, which exceeds the cap of 4 and adds no plan line.
		        int planLevel = era.EraNumber;
		        int maxPlanLevel = 4;
		        if (this.Empire.SimulationObject.Tags.Contains("FactionTraitDrakkens8"))
		        {
			        planLevel++;
		        }
		        if (planLevel <= maxPlanLevel)
		        {
			        AgeTooltip eraTooltip = this.EraDisk.AgeTransform.AgeTooltip;
			        eraTooltip.Content += "\n \n";
			        eraTooltip.Content += AgeLocalizer.Instance.LocalizeString("%AvailabilityEmpirePlanLevel"+planLevel);
		        }
		        IDownloadableContentService service = Services.GetService<IDownloadableContentService>();
		        // The medal hint is added only when the shared content is present and only for
		        // eras below 6.
		        if (service != null && service.IsShared(DownloadableContent9.ReadOnlyName))
		        {
			        TechnologyEra medalEra = this.Era;
			        if (medalEra.EraNumber < 6)
			        {
				        AgeTooltip eraTooltip = this.EraDisk.AgeTransform.AgeTooltip;
				        eraTooltip.Content += "\n \n";
				        eraTooltip.Content += AgeLocalizer.Instance.LocalizeString("%MedalUnlockedByEra");
			        }
		        }
	        }
        }
        else
        {
            this.EraDisk.TintColor = this.DisabledEraColor;
            this.EraNumber.TintColor = this.DisabledTextColor;
            // Total number of sectors in the progress ring, read from the empire's research
            // properties.
            var totalPrerequisites =
                (int)this.Empire.GetAgency<DepartmentOfScience>().GetResearchPropertyValue(
                    SimulationProperties.EraTechnologyCountPrerequisite);
            // Progress toward this era is read from the previous era's property, for example
            // Era2RequiredUnlockedTechnologyCount when this is era 3.
            var unlockedPrerequisites =
                (int)this.Empire.GetAgency<DepartmentOfScience>().GetResearchPropertyValue(
                    "Era" + (this.Era.EraNumber - 1) + "RequiredUnlockedTechnologyCount");

            // With no progress the tooltip shows the locked description; otherwise $Num and $Total
            // in the partial format are replaced with the earned and total counts.
            if (unlockedPrerequisites == 0)
            {
				this.EraDisk.AgeTransform.AgeTooltip.Content = "%ResearchEraLockedDescription";
            }
	        else {
		        this.EraDisk.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%ResearchEraPartiallyUnlockedFormat");
		        this.EraDisk.AgeTransform.AgeTooltip.Content = this.EraDisk.AgeTransform.AgeTooltip.Content.Replace("$Num", unlockedPrerequisites.ToString());
		        this.EraDisk.AgeTransform.AgeTooltip.Content = this.EraDisk.AgeTransform.AgeTooltip.Content.Replace("$Total", totalPrerequisites.ToString());
	        }

            // Skipped when the total is zero, so no sectors are drawn.
            if (totalPrerequisites > 0)
            {
                this.EraUnlockContainer.ReserveChildren(unlockedPrerequisites, this.EraUnlockPrefab, "Item");

                // Each sector spans 360/total degrees, less 3 degrees of padding at each end; with
                // a total of 4, sector 1 covers 93 to 177 degrees.
                var unlockSpreadAngle = 360f / totalPrerequisites;
                var unlockSpreadPadding = 3f;
                for (int i = 0; i < this.EraUnlockContainer.GetChildren().Count; i++)
                {
                    // Children past the earned count stay hidden by the loop at the top of the
                    // method.
                    if (i < unlockedPrerequisites)
                    {
                        var unlockSector = this.EraUnlockContainer.GetChildren()[i].GetComponent<AgePrimitiveSector>();
                        unlockSector.MinAngle = (unlockSpreadAngle * i) + unlockSpreadPadding;
                        unlockSector.MaxAngle = (unlockSpreadAngle * (i + 1)) - unlockSpreadPadding;
                        this.EraUnlockContainer.GetChildren()[i].Visible = true;
                        this.EraUnlockContainer.StartAllModifiers(true, true);
                    }
                }
            }
        }

        if (this.displayMedalsAndWonder)
        {
            // Quests are gathered only while either the medal list or the wonder quest is still
            // missing; whatever has been found is kept.
            if (this.medalQuests == null || this.wonderQuest == null)
            {
                // Era subcategory name, for example Era2, used to match quests to this era.
                StaticString eraName = "Era" + this.Era.EraNumber;

                var interior = this.Empire.GetAgency<DepartmentOfInternalAffairs>();
                if (interior != null && interior.QuestJournal != null)
                {
                    // Pools in-progress, completed and failed quests, so medals and the wonder are
                    // listed whatever the quest's outcome.
                    var quests = new List<Quest>(interior.QuestJournal.Read(QuestState.InProgress));

                    var read = interior.QuestJournal.Read(QuestState.Completed);
                    if (read != null)
                    {
                        quests.AddRange(read);
                    }

                    read = interior.QuestJournal.Read(QuestState.Failed);
                    if (read != null)
                    {
                        quests.AddRange(read);
                    }

                    if (medalQuests == null)
                    {
                        medalQuests = new List<Quest>(quests);
                        // Keeps global, first-winner medal quests whose subcategory is this era,
                        // then sorts them by name in descending order.
                        medalQuests = medalQuests.Where((Quest quest) =>
                        {
                            return
                                quest.QuestDefinition != null &&
                                quest.QuestDefinition.IsGlobal &&
                                quest.QuestDefinition.GlobalWinner == GlobalQuestWinner.First &&
                                quest.QuestDefinition.Category == QuestDefinition.CategoryMedal &&
                                quest.QuestDefinition.SubCategory == eraName;
                        }).ToList();
                        medalQuests = medalQuests.OrderByDescending(quest => quest.Name).ToList();

                        this.medalQuestsGui = new List<MedalGuiItem>();

                        this.MedalsContainer.ReserveChildren(medalQuests.Count, this.MedalPrefab, "Medal" + eraName + "_");

                        // The first item's MedalAngleSpread centers the arc on 270 degrees; with a
                        // spread of 20, the first medal starts at 260.
                        if (this.MedalsContainer.GetChildren().Count > 0)
                        {
                            var medalItem = this.MedalsContainer.GetChildren()[0].GetComponent<MedalGuiItem>();
                            this.currentAngle = 270f - 0.5f * medalItem.MedalAngleSpread;
                        }

                        // SetupMedal runs once per quest, binding each item and advancing
                        // currentAngle.
                        this.MedalsContainer.RefreshChildrenIList(medalQuests, this.SetupMedal, true, false);
                    }

                    if (this.wonderQuest == null)
                    {
                        // The wonder quest uses the same match with the wonder category and takes
                        // the first hit, or null when none matches.
                        this.wonderQuest =
                            quests.FirstOrDefault(
                                quest =>
                                    quest.QuestDefinition != null &&
                                    quest.QuestDefinition.IsGlobal &&
                                    quest.QuestDefinition.GlobalWinner == GlobalQuestWinner.First &&
                                    quest.QuestDefinition.Category == QuestDefinition.CategoryWonder &&
                                    quest.QuestDefinition.SubCategory == eraName);
                    }
                }
            }

            // The wonder is looked up only when the era number can index OrderedWonders; era 2
            // takes element 1.
            if (this.wonders == null && this.departmentOfIndustry.OrderedWonders != null)
            {
                TechnologyEra era = this.Era;
                if (era.EraNumber > 0 && era.EraNumber <= this.departmentOfIndustry.OrderedWonders.Length)
                {
                    this.wonders = new DepartmentOfIndustry.ConstructibleElement[] { this.departmentOfIndustry.OrderedWonders[this.Era.EraNumber - 1] };
                    this.WondersContainer.ReserveChildren(this.wonders.Length, this.WonderPrefab, "Wonder" + this.Era.EraNumber + "_");
                    this.currentWonderAngle = 239f;
                }
            }
        }

        // Medal items are refreshed on every call with the latest wonder-technology state.
        if (this.medalQuestsGui != null)
        {
            foreach (var medal in this.medalQuestsGui)
            {
                medal.RefreshContent(this.unlockedWonderTech);
            }
        }

        if (this.wonders != null)
        {
            // The wonder item is rebound through SetupWonder on each refresh.
            this.WondersContainer.RefreshChildrenArray(this.wonders, this.SetupWonder, true, false);
        }

        // Each container is shown only when it has items.
        this.MedalsContainer.Visible = (this.medalQuests != null && this.medalQuests.Count > 0);
        this.WondersContainer.Visible = (this.wonders != null && this.wonders.Length > 0);

		// Updates every technology frame with the empire's current research state through
		// RefreshTechnology.
		this.TechnologiesContainer.RefreshChildrenIList(this.Technologies, this.refreshTechnologyDelegate, true, false);
    }

    /// <summary>
    /// Stores the era, empire and selection client, fills the category icons, then collects this
    /// era's technologies and builds their frames.
    /// </summary>
    public void SetupEra(Empire empire, TechnologyEra era, GameObject client, List<string> researchCategories)
    {
        this.selectionClient = client;
        this.Era = era;
        this.Empire = empire;

        this.diskCenter.Set(0.5f * this.AgeTransform.Width, 0.5f * this.AgeTransform.Height);

        this.technologiesDictionnary = new Dictionary<TechnologyDefinition, TechnologyFrame>();
        IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
        Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");

        // An era number of zero or less, such as the -1 that TechnologyEra keeps when no era GUI
        // element exists, shows a dash; other eras show a Roman numeral.
        this.EraNumber.Text = "-";
        if (Era.EraNumber > 0)
        {
            this.EraNumber.Text = AgeUtils.ToRoman(this.Era.EraNumber);
        }

        for (int i = 0; i < researchCategories.Count; i++)
        {	            
        	// Categories past the available images are skipped; the title is set on the tooltip
        	// even when no small icon texture is found.
        	if (i < this.CategoryImages.Length && guiPanelHelper.TryGetGuiElement(researchCategories[i], out GuiElement guiElement))
            {
                this.CategoryImages[i].AgeTransform.AgeTooltip.Content = guiElement.Title;
                if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out Texture2D texture2D))
                {
                    this.CategoryImages[i].Image = texture2D;
                }
            }
        }

        this.Technologies = new List<TechnologyDefinition>();
        IDatabase<DepartmentOfScience.ConstructibleElement> database = Databases.GetDatabase<DepartmentOfScience.ConstructibleElement>(false);
        // A technology is listed only if it is a TechnologyDefinition, is not hidden, passes its
        // prerequisites with the Discard flag, and has a TechnologyGuiElement tied to this era's
        // definition name.
        foreach (DepartmentOfScience.ConstructibleElement constructibleElement in database.GetValues())
        {
            TechnologyDefinition technologyDefinition = constructibleElement as TechnologyDefinition;
            if (technologyDefinition == null)
            {
                continue;
            }
            if (technologyDefinition.Visibility == TechnologyDefinitionVisibility.Hidden)
            {
                continue;
            }
            if (!DepartmentOfTheTreasury.CheckConstructiblePrerequisites(this.Empire, constructibleElement, new string[]{ConstructionFlags.Discard}))
            {
                continue;
            }
            if (!guiPanelHelper.TryGetGuiElement(technologyDefinition.Name, out GuiElement guiElement))
            {
                continue;
            }
            TechnologyGuiElement technologyGuiElement = (guiElement as TechnologyGuiElement);
            if (technologyGuiElement == null || technologyGuiElement.TechnologyEraReference != era.Definition.Name)
            {
                continue;
            }
            this.Technologies.Add(technologyDefinition);
        }
        // 6.2831855 is 2π; with 8 per layer, 5 technologies give a step of 2π/5 and 12 give 2π/8.
        // With no technologies, spreadAngle keeps its previous value.
        if (this.Technologies.Count > 0)
        {
            if (this.Technologies.Count < this.TechnologiesPerLayer)
            {
                this.spreadAngle = 6.2831855f / this.Technologies.Count;
            }
            else
            {
                this.spreadAngle = 6.2831855f / this.TechnologiesPerLayer;
            }
        }

		// Reserving and then refreshing with SetupTechnology builds each frame and fills
		// technologiesDictionnary.
		this.TechnologiesContainer.ReserveChildren(this.Technologies.Count, this.TechnologyFramePrefab, "Item");
		this.TechnologiesContainer.RefreshChildrenIList(this.Technologies, this.SetupTechnology, true, false);

        // Later refreshes use RefreshTechnology, which only updates state, instead of the full
        // setup.
        this.refreshTechnologyDelegate = this.RefreshTechnology;

        {
            var dlcService = Services.GetService<IDownloadableContentService>();
            // Quest services are fetched only when medals and wonders will be shown; the asserts
            // flag a missing game or service.
            this.displayMedalsAndWonder = dlcService != null && dlcService.IsShared(DownloadableContent9.ReadOnlyName);

            if (this.displayMedalsAndWonder)
            {
                this.gameService = Services.GetService<IGameService>();
                Diagnostics.Assert(this.gameService != null && this.gameService.Game != null);

                this.questRepositoryService = this.gameService.Game.Services.GetService<IQuestRepositoryService>();
                Diagnostics.Assert(this.questRepositoryService != null);
                this.questManagementService = this.gameService.Game.Services.GetService<IQuestManagementService>();
                Diagnostics.Assert(this.questManagementService != null);
            }
        }
    }

    /// <summary>
    /// Reads the technology's current state from the empire's science department and passes it to
    /// the frame.
    /// </summary>
    private void RefreshTechnology(AgeTransform tableitem, TechnologyDefinition technologyDefinition, int index)
    {
        var frame = tableitem.GetComponent<TechnologyFrame>();

        var deptScience = this.Empire.GetAgency<DepartmentOfScience>();
        frame.Refresh(this.Empire, deptScience.GetTechnologyState(technologyDefinition));
    }

    /// <summary>
    /// Binds a medal at the running angle, then advances the angle by the item's spread plus jitter
    /// so the next medal follows along the arc.
    /// </summary>
    private void SetupMedal(AgeTransform tableitem, Quest quest, int index)
    {
        var frame = tableitem.GetComponent<MedalGuiItem>();

        frame.Bind(quest, this.Empire, "Era" + this.Era.EraNumber, this.gameService, this.questManagementService, this.currentAngle, this.unlockedWonderTech);
        this.currentAngle += frame.MedalAngleSpread + frame.MedalAngleJitter;

        this.medalQuestsGui.Add(frame);
    }

    /// <summary>
    /// Each frame is placed at the disk center plus its GUI element's X and Y offsets, which are
    /// scaled by HighDefinitionFactor in high definition. It is then shifted by half its size so
    /// its middle sits on that point; center (200,200), offset (50,-30) and a 40 by 40 frame give
    /// (230,150).
    /// </summary>
    private void SetupTechnology(AgeTransform tableitem, TechnologyDefinition technologyDefinition, int index)
    {
        var frame = tableitem.GetComponent<TechnologyFrame>();

        // Dictionary.Add throws on a repeated definition.
        this.technologiesDictionnary.Add(technologyDefinition, frame);

        frame.SetupTechnology(this.Empire, technologyDefinition, this.selectionClient);
        frame.name = technologyDefinition.Name;

        if (frame.TechnologyGuiElement != null)
        {
            frame.AgeTransform.X = this.diskCenter.x + (!AgeUtils.HighDefinition ? frame.TechnologyGuiElement.X : (frame.TechnologyGuiElement.X * AgeUtils.HighDefinitionFactor));
            frame.AgeTransform.Y = this.diskCenter.y + (!AgeUtils.HighDefinition ? frame.TechnologyGuiElement.Y : (frame.TechnologyGuiElement.Y * AgeUtils.HighDefinitionFactor));

            frame.AgeTransform.X -= 0.5f * frame.AgeTransform.Width;
            frame.AgeTransform.Y -= 0.5f * frame.AgeTransform.Height;
        }
        else
        {
            // Without a GUI element, the error is logged and the frame is centered on the disk.
            Diagnostics.LogError("The technology {0} doesn't have a TechnologyGuiElement", new object[]
            {
                technologyDefinition.Name
            });

            frame.AgeTransform.X = this.diskCenter.x;
            frame.AgeTransform.Y = this.diskCenter.y;

            frame.AgeTransform.X -= 0.5f * frame.AgeTransform.Width;
            frame.AgeTransform.Y -= 0.5f * frame.AgeTransform.Height;
        }
    }

    /// <summary>
    /// Binds the wonder item to this era's wonder quest, which may be null, at currentWonderAngle.
    /// </summary>
    private void SetupWonder(AgeTransform tableitem, DepartmentOfIndustry.ConstructibleElement wonder, int index)
    {
        var frame = tableitem.GetComponent<WonderGuiItem>();

        frame.Bind(this.wonderQuest, wonder, this.departmentOfTheInterior, this.departmentOfIndustry, this.currentWonderAngle, this.unlockedWonderTech);
        this.currentAngle += frame.WonderAngleSpread + frame.WonderAngleJitter;
    }

    /// <summary>
    /// Pairs an era definition with its display number; a null definition throws
    /// ArgumentNullException.
    /// </summary>
    public struct TechnologyEra
    {
        public int EraNumber { get; private set; }

        public TechnologyEraDefinition Definition { get; private set; }

        public TechnologyEra(TechnologyEraDefinition definition) : this()
        {
            if (definition == null)
            {
                throw new ArgumentNullException("definition");
            }
            this.Definition = definition;
            // EraNumber stays -1 unless the definition's GUI element is a TechnologyEraGuiElement.
            this.EraNumber = -1;

            IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
            if (guiPanelHelper.TryGetGuiElement(definition.Name, out GuiElement guiElement))
            {
                TechnologyEraGuiElement technologyEraGuiElement = guiElement as TechnologyEraGuiElement;
                if (technologyEraGuiElement != null)
                {
                    this.EraNumber = technologyEraGuiElement.TechnologyEraNumber;
                }
            }
        }
    }
}
