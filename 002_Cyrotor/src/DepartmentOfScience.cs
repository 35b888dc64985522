using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;

/// <summary>
/// The department of research: the state of each technology for the empire (researched, being
/// researched...), the research queue and the queue of technologies unlocked with orbs, and the
/// technology era the empire has reached. A researched technology puts its descriptor on the
/// empire's research object (class ClassResearch, a child of the empire), which is what the
/// technology prerequisites look for, and its own descriptors on the empire.
/// </summary>
public partial class DepartmentOfScience : Agency, Cyrotor.Xml.Serialization.IXmlSerializable
{
	/// <summary>
	/// The class descriptor of the empire's research object.
	/// </summary>
	public static readonly StaticString ClassResearch = new StaticString("ClassResearch");

	/// <summary>
	/// Carried by the technologies that give the empire its ships.
	/// </summary>
	public static readonly StaticString TagShipTechnology = new StaticString("Seafaring");

	/// <summary>
	/// The technology that opens the parley and the bribe of villages.
	/// </summary>
	public static readonly StaticString TechnologyMapActionParley = new StaticString("TechnologyDefinitionMapActionParley");

	/// <summary>
	/// The technology that lets cities sacrifice population.
	/// </summary>
	public static readonly StaticString TechnologyPopulationSacrifice = new StaticString("TechnologyDefinitionNecrophages8");

	private readonly HashSet<StaticString> researchedTechnologies = new HashSet<StaticString>();

	private ConstructionQueue orbUnlockQueue = new ConstructionQueue();

	private ConstructionQueue researchQueue = new ConstructionQueue();

	public DepartmentOfScience(global::Empire empire) : base(empire)
	{
		this.CurrentTechnologyEraNumber = 1;
	}

	public delegate void ConstructibleElementEventHandler(object sender, ConstructibleElementEventArgs e);

	public event EventHandler<ConstructionChangeEventArgs> ResearchQueueChanged;

	public event DepartmentOfScience.ConstructibleElementEventHandler TechnologyUnlocked;

	/// <summary>
	/// True once every technology the empire may see has been researched.
	/// </summary>
	public bool AllResearchCompleted
	{
		get
		{
			foreach (DepartmentOfScience.ConstructibleElement technology in this.TechnologyDatabase)
			{
				TechnologyDefinition technologyDefinition = technology as TechnologyDefinition;
				if (technologyDefinition != null && technologyDefinition.Visibility == TechnologyDefinitionVisibility.Visible && !this.researchedTechnologies.Contains(technologyDefinition.Name))
				{
					return false;
				}
			}
			return true;
		}
	}

	/// <summary>
	/// The number of the latest technology era the empire has entered (1 at the start).
	/// </summary>
	public int CurrentTechnologyEraNumber { get; private set; }

	/// <summary>
	/// The technologies waiting to be unlocked with orbs, first to come first.
	/// </summary>
	public ConstructionQueue OrbUnlockQueue
	{
		get
		{
			return this.orbUnlockQueue;
		}
	}

	/// <summary>
	/// The technologies the empire researches, the one in progress first.
	/// </summary>
	public ConstructionQueue ResearchQueue
	{
		get
		{
			return this.researchQueue;
		}
	}

	/// <summary>
	/// The empire's research object, whose descriptors are the technologies researched.
	/// </summary>
	public SimulationObjectWrapper ResearchSimulationObjectWrapper { get; private set; }

	/// <summary>
	/// Every technology and era of the game.
	/// </summary>
	public IEnumerable<DepartmentOfScience.ConstructibleElement> TechnologyDatabase
	{
		get
		{
			IDatabase<DepartmentOfScience.ConstructibleElement> database = Databases.GetDatabase<DepartmentOfScience.ConstructibleElement>(false);
			if (database == null)
			{
				return Enumerable.Empty<DepartmentOfScience.ConstructibleElement>();
			}
			return database;
		}
	}

	/// <summary>
	/// Fills the tooltip of a technology: its class, its name, and what it unlocks.
	/// </summary>
	public static void BuildTechnologyTooltip(TechnologyDefinition technologyDefinition, global::Empire empire, AgeTooltip ageTooltip, MultipleConstructibleTooltipData.TechnologyState state = MultipleConstructibleTooltipData.TechnologyState.Normal)
	{
		if (ageTooltip == null)
		{
			return;
		}
		string tooltipClass;
		string tooltipContent;
		object clientData;
		DepartmentOfScience.BuildTechnologyTooltip(technologyDefinition, empire, out tooltipClass, out tooltipContent, out clientData, state);
		ageTooltip.Class = tooltipClass;
		ageTooltip.Content = tooltipContent;
		ageTooltip.ClientData = clientData;
	}

	public static void BuildTechnologyTooltip(TechnologyDefinition technologyDefinition, global::Empire empire, out string tooltipClass, out string tooltipContent, out object clientData, MultipleConstructibleTooltipData.TechnologyState state = MultipleConstructibleTooltipData.TechnologyState.Normal)
	{
		tooltipClass = string.Empty;
		tooltipContent = string.Empty;
		clientData = null;
		if (technologyDefinition == null)
		{
			return;
		}
		tooltipClass = technologyDefinition.TooltipClass;
		tooltipContent = technologyDefinition.Name;
		List<DepartmentOfIndustry.ConstructibleElement> unlocks = technologyDefinition.GetUnlocksByTechnology();
		if (unlocks.Count == 0)
		{
			unlocks.Add(technologyDefinition);
		}
		clientData = new MultipleConstructibleTooltipData(empire, empire, unlocks, technologyDefinition, state);
	}

	/// <summary>
	/// Fills the tooltip of a technology shown for a faction affinity (no empire yet): the
	/// content names the affinity the technology is shown for.
	/// </summary>
	public static void BuildTechnologyTooltipWithAffinity(TechnologyDefinition technologyDefinition, StaticString affinity, AgeTooltip ageTooltip, MultipleConstructibleTooltipData.TechnologyState state)
	{
		if (ageTooltip == null || technologyDefinition == null)
		{
			return;
		}
		DepartmentOfScience.BuildTechnologyTooltip(technologyDefinition, null, ageTooltip, state);
		if (!StaticString.IsNullOrEmpty(affinity))
		{
			ageTooltip.Content = string.Format("{0}{1}", technologyDefinition.Name, affinity);
		}
	}

	/// <summary>
	/// The visible technologies of the eras given that the target empire has researched and the
	/// empire has not (and could research): what a spy may steal.
	/// </summary>
	public static void FillStealableTechnology(global::Empire empire, global::Empire targetEmpire, int eraMinimum, int eraMaximum, ref List<DepartmentOfScience.ConstructibleElement> technologies)
	{
		if (technologies == null)
		{
			technologies = new List<DepartmentOfScience.ConstructibleElement>();
		}
		technologies.Clear();
		if (empire == null || targetEmpire == null)
		{
			return;
		}
		DepartmentOfScience thief = empire.GetAgency<DepartmentOfScience>();
		DepartmentOfScience target = targetEmpire.GetAgency<DepartmentOfScience>();
		if (thief == null || target == null)
		{
			return;
		}
		foreach (DepartmentOfScience.ConstructibleElement technology in target.TechnologyDatabase)
		{
			TechnologyDefinition technologyDefinition = technology as TechnologyDefinition;
			if (technologyDefinition == null || technologyDefinition.Visibility != TechnologyDefinitionVisibility.Visible || (technologyDefinition.TechnologyFlags & DepartmentOfScience.ConstructibleElement.TechnologyFlag.OrbUnlock) != DepartmentOfScience.ConstructibleElement.TechnologyFlag.None)
			{
				continue;
			}
			int era = DepartmentOfScience.GetTechnologyEraNumber(technologyDefinition);
			if (era < eraMinimum || era > eraMaximum)
			{
				continue;
			}
			if (target.GetTechnologyState(technologyDefinition) != DepartmentOfScience.ConstructibleElement.State.Researched || thief.GetTechnologyState(technologyDefinition) == DepartmentOfScience.ConstructibleElement.State.Researched)
			{
				continue;
			}
			if (!DepartmentOfTheTreasury.CheckConstructiblePrerequisites(empire, technologyDefinition, ConstructionFlags.Prerequisite))
			{
				continue;
			}
			technologies.Add(technologyDefinition);
		}
	}

	/// <summary>
	/// The number of the last technology era of the game.
	/// </summary>
	public static int GetMaxEraNumber()
	{
		int maximum = 1;
		IDatabase<DepartmentOfScience.ConstructibleElement> database = Databases.GetDatabase<DepartmentOfScience.ConstructibleElement>(false);
		if (database != null)
		{
			foreach (DepartmentOfScience.ConstructibleElement element in database)
			{
				TechnologyEraDefinition technologyEraDefinition = element as TechnologyEraDefinition;
				if (technologyEraDefinition != null)
				{
					maximum = Math.Max(maximum, technologyEraDefinition.TechnologyEraNumber);
				}
			}
		}
		return maximum;
	}

	/// <summary>
	/// The era of a technology: that of the era definition its prerequisites name, the first era
	/// when they name none.
	/// </summary>
	public static int GetTechnologyEraNumber(TechnologyDefinition technologyDefinition)
	{
		if (technologyDefinition == null || technologyDefinition.Prerequisites == null)
		{
			return 1;
		}
		IDatabase<DepartmentOfScience.ConstructibleElement> database = Databases.GetDatabase<DepartmentOfScience.ConstructibleElement>(false);
		if (database == null)
		{
			return 1;
		}
		for (int index = 0; index < technologyDefinition.Prerequisites.Length; index++)
		{
			TechnologyPrerequisite technologyPrerequisite = technologyDefinition.Prerequisites[index] as TechnologyPrerequisite;
			DepartmentOfScience.ConstructibleElement element;
			if (technologyPrerequisite != null && !technologyPrerequisite.Inverted && database.TryGetValue(technologyPrerequisite.SimulationDescriptorReference, out element) && element is TechnologyEraDefinition)
			{
				return ((TechnologyEraDefinition)element).TechnologyEraNumber;
			}
		}
		return 1;
	}

	public static Texture2D GetTechnologyImage(TechnologyDefinition technologyDefinition, StaticString size)
	{
		IGuiService guiService = Services.GetService<IGuiService>();
		GuiElement guiElement;
		Texture2D texture;
		if (technologyDefinition != null && guiService != null && guiService.GuiPanelHelper != null && guiService.GuiPanelHelper.TryGetGuiElement(technologyDefinition.Name, out guiElement) && guiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, size, out texture))
		{
			return texture;
		}
		return null;
	}

	/// <summary>
	/// The title of the technology's gui element (a localization key); its name when it has none.
	/// </summary>
	public static string GetTechnologyTitle(TechnologyDefinition technologyDefinition)
	{
		if (technologyDefinition == null)
		{
			return string.Empty;
		}
		IGuiService guiService = Services.GetService<IGuiService>();
		GuiElement guiElement;
		if (guiService != null && guiService.GuiPanelHelper != null && guiService.GuiPanelHelper.TryGetGuiElement(technologyDefinition.Name, out guiElement))
		{
			return guiElement.Title;
		}
		return technologyDefinition.Name;
	}

	/// <summary>
	/// Villages may be bribed once parley is open.
	/// </summary>
	public bool CanBribe()
	{
		return this.IsResearched(DepartmentOfScience.TechnologyMapActionParley);
	}

	public bool CanParley()
	{
		return this.IsResearched(DepartmentOfScience.TechnologyMapActionParley);
	}

	/// <summary>
	/// Pillage comes with the content pack that brought it, shared in the game.
	/// </summary>
	public bool CanPillage()
	{
		IDownloadableContentService downloadableContentService = Services.GetService<IDownloadableContentService>();
		return downloadableContentService != null && downloadableContentService.IsShared(DownloadableContent11.ReadOnlyName);
	}

	public bool CanSacrificePopulation()
	{
		return this.IsResearched(DepartmentOfScience.TechnologyPopulationSacrifice);
	}

	/// <summary>
	/// Resources and boosters are traded on the market once its technology is researched; an
	/// empire banned from the market may not, unless the ban is ignored.
	/// </summary>
	public bool CanTradeResourcesAndBoosters(bool ignoreMarketBan)
	{
		if (!this.IsResearched(TechnologyDefinition.Names.MarketplaceResources))
		{
			return false;
		}
		return ignoreMarketBan || base.Empire.SimulationObject == null || !base.Empire.SimulationObject.Tags.Contains(DiplomaticAbilityDefinition.MarketBan);
	}

	/// <summary>
	/// A property of the empire's research object (the counts of technologies researched in each
	/// era...).
	/// </summary>
	public float GetResearchPropertyValue(StaticString propertyName)
	{
		if (this.ResearchSimulationObjectWrapper == null)
		{
			return 0f;
		}
		return this.ResearchSimulationObjectWrapper.GetPropertyValue(propertyName);
	}

	public DepartmentOfScience.ConstructibleElement.State GetTechnologyState(StaticString technologyName)
	{
		IDatabase<DepartmentOfScience.ConstructibleElement> database = Databases.GetDatabase<DepartmentOfScience.ConstructibleElement>(false);
		DepartmentOfScience.ConstructibleElement technology;
		if (database != null && database.TryGetValue(technologyName, out technology))
		{
			return this.GetTechnologyState(technology);
		}
		return this.researchedTechnologies.Contains(technologyName) ? DepartmentOfScience.ConstructibleElement.State.Researched : DepartmentOfScience.ConstructibleElement.State.NotAvailable;
	}

	/// <summary>
	/// Researched once unlocked; InProgress while queued (for research or for orbs); Available
	/// when its prerequisites hold; NotAvailable otherwise.
	/// </summary>
	public DepartmentOfScience.ConstructibleElement.State GetTechnologyState(ConstructibleElement technology)
	{
		if (technology == null)
		{
			throw new ArgumentNullException("technology");
		}
		if (this.researchedTechnologies.Contains(technology.Name))
		{
			return DepartmentOfScience.ConstructibleElement.State.Researched;
		}
		if (this.ResearchQueue.Contains(technology) || this.OrbUnlockQueue.Contains(technology))
		{
			return DepartmentOfScience.ConstructibleElement.State.InProgress;
		}
		if (DepartmentOfTheTreasury.CheckConstructiblePrerequisites(base.Empire, technology, ConstructionFlags.Prerequisite))
		{
			return DepartmentOfScience.ConstructibleElement.State.Available;
		}
		return DepartmentOfScience.ConstructibleElement.State.NotAvailable;
	}

	/// <summary>
	/// Whether the empire has researched a technology that gives it ships.
	/// </summary>
	public bool HaveResearchedShipTechnology()
	{
		foreach (DepartmentOfScience.ConstructibleElement technology in this.TechnologyDatabase)
		{
			if (technology.Tags.Contains(DepartmentOfScience.TagShipTechnology) && this.researchedTechnologies.Contains(technology.Name))
			{
				return true;
			}
		}
		return false;
	}

	public void UnlockTechnology(StaticString technologyName, bool notify)
	{
		IDatabase<DepartmentOfScience.ConstructibleElement> database = Databases.GetDatabase<DepartmentOfScience.ConstructibleElement>(false);
		DepartmentOfScience.ConstructibleElement technology;
		if (database == null || !database.TryGetValue(technologyName, out technology))
		{
			Diagnostics.LogError("Unable to find the technology '{0}'.", new object[]
			{
				technologyName
			});
			return;
		}
		this.UnlockTechnology(technology, notify);
	}

	/// <summary>
	/// Makes the technology researched (taking it out of the queues): its descriptor goes on the
	/// research object, its own descriptors on the empire, an era moves the empire into it. When
	/// notified, the department tells it (TechnologyUnlocked).
	/// </summary>
	public void UnlockTechnology(ConstructibleElement technology, bool notify)
	{
		if (technology == null)
		{
			throw new ArgumentNullException("technology");
		}
		if (!this.researchedTechnologies.Add(technology.Name))
		{
			return;
		}
		this.RemoveFromQueue(this.ResearchQueue, technology);
		this.RemoveFromQueue(this.OrbUnlockQueue, technology);
		IDatabase<SimulationDescriptor> descriptors = Databases.GetDatabase<SimulationDescriptor>(false);
		SimulationDescriptor technologyDescriptor;
		if (this.ResearchSimulationObjectWrapper != null && descriptors != null && descriptors.TryGetValue(technology.Name, out technologyDescriptor))
		{
			this.ResearchSimulationObjectWrapper.AddDescriptor(technologyDescriptor, true);
		}
		global::Empire empire = base.Empire as global::Empire;
		if (empire != null && technology.Descriptors != null)
		{
			for (int index = 0; index < technology.Descriptors.Length; index++)
			{
				if (technology.Descriptors[index] != null)
				{
					empire.AddDescriptor(technology.Descriptors[index], true);
				}
			}
		}
		TechnologyEraDefinition technologyEraDefinition = technology as TechnologyEraDefinition;
		if (technologyEraDefinition != null && technologyEraDefinition.TechnologyEraNumber > this.CurrentTechnologyEraNumber)
		{
			this.CurrentTechnologyEraNumber = technologyEraDefinition.TechnologyEraNumber;
		}
		if (empire != null)
		{
			empire.Refresh(false);
		}
		if (notify && this.TechnologyUnlocked != null)
		{
			this.TechnologyUnlocked(this, new ConstructibleElementEventArgs(technology));
		}
	}

	public override void ReadXml(XmlReader reader)
	{
		int count = reader.GetAttribute<int>("Count");
		this.CurrentTechnologyEraNumber = Math.Max(1, reader.GetAttribute<int>("CurrentTechnologyEraNumber", 1));
		base.ReadXml(reader);
		List<StaticString> names = new List<StaticString>();
		for (int index = 0; index < count; index++)
		{
			names.Add(reader.ReadElementString("Technology"));
		}
		reader.ReadElementSerializable<ConstructionQueue>("ResearchQueue", ref this.researchQueue);
		reader.ReadElementSerializable<ConstructionQueue>("OrbUnlockQueue", ref this.orbUnlockQueue);
		for (int index = 0; index < names.Count; index++)
		{
			this.UnlockTechnology(names[index], false);
		}
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<int>("Count", this.researchedTechnologies.Count);
		writer.WriteAttributeString<int>("CurrentTechnologyEraNumber", this.CurrentTechnologyEraNumber);
		base.WriteXml(writer);
		foreach (StaticString name in this.researchedTechnologies)
		{
			writer.WriteElementString("Technology", (string)name);
		}
		writer.WriteElementSerializable<ConstructionQueue>("ResearchQueue", ref this.researchQueue);
		writer.WriteElementSerializable<ConstructionQueue>("OrbUnlockQueue", ref this.orbUnlockQueue);
	}

	protected override IEnumerator OnInitialize()
	{
		yield return base.OnInitialize();
		this.ResearchSimulationObjectWrapper = new SimulationObjectWrapper("Research");
		IDatabase<SimulationDescriptor> descriptors = Databases.GetDatabase<SimulationDescriptor>(false);
		SimulationDescriptor classDescriptor;
		if (descriptors != null && descriptors.TryGetValue(DepartmentOfScience.ClassResearch, out classDescriptor))
		{
			this.ResearchSimulationObjectWrapper.AddDescriptor(classDescriptor, true);
		}
		base.Empire.AddChild(this.ResearchSimulationObjectWrapper);
		base.Empire.RegisterPass("GameClientState_Turn_End", "ComputeResearchProgress", this.GameClientState_Turn_End_ComputeResearchProgress);
	}

	protected override void OnRelease()
	{
		base.OnRelease();
		this.researchedTechnologies.Clear();
		this.ResearchQueue.Dispose();
		this.OrbUnlockQueue.Dispose();
		if (this.ResearchSimulationObjectWrapper != null)
		{
			this.ResearchSimulationObjectWrapper.Dispose();
			this.ResearchSimulationObjectWrapper = null;
		}
	}

	private bool IsResearched(StaticString technologyName)
	{
		return this.researchedTechnologies.Contains(technologyName);
	}

	private void RemoveFromQueue(ConstructionQueue queue, ConstructibleElement technology)
	{
		Construction construction = queue.Get(technology);
		if (construction == null)
		{
			return;
		}
		queue.Remove(construction);
		if (queue == this.ResearchQueue && this.ResearchQueueChanged != null)
		{
			this.ResearchQueueChanged(this, new ConstructionChangeEventArgs(ConstructionChangeEventAction.Completed, null, construction));
		}
	}

	/// <summary>
	/// What the department researches: the technologies and the technology eras.
	/// </summary>
	[System.Xml.Serialization.XmlType("TechnologyConstructibleElement")]
	public abstract class ConstructibleElement : DepartmentOfIndustry.ConstructibleElement
	{
		/// <summary>
		/// The state of a technology for one empire.
		/// </summary>
		public enum State
		{
			NotAvailable,
			Available,
			InProgress,
			Researched
		}

		/// <summary>
		/// Flags of a technology: an OrbUnlock is unlocked with orbs, not researched.
		/// </summary>
		[Flags]
		public enum TechnologyFlag
		{
			None = 0,
			OrbUnlock = 1
		}

		[XmlAttribute("TechnologyFlags")]
		public DepartmentOfScience.ConstructibleElement.TechnologyFlag TechnologyFlags { get; set; }

		/// <summary>
		/// The elements of the other departments (units, improvements...) whose prerequisites ask
		/// for this technology.
		/// </summary>
		public List<DepartmentOfIndustry.ConstructibleElement> GetUnlocksByTechnology()
		{
			List<DepartmentOfIndustry.ConstructibleElement> unlocks = new List<DepartmentOfIndustry.ConstructibleElement>();
			IDatabase<DepartmentOfIndustry.ConstructibleElement> database = Databases.GetDatabase<DepartmentOfIndustry.ConstructibleElement>(false);
			if (database == null)
			{
				return unlocks;
			}
			foreach (DepartmentOfIndustry.ConstructibleElement element in database)
			{
				if (element == null || element == this || element.Prerequisites == null)
				{
					continue;
				}
				for (int index = 0; index < element.Prerequisites.Length; index++)
				{
					TechnologyPrerequisite technologyPrerequisite = element.Prerequisites[index] as TechnologyPrerequisite;
					if (technologyPrerequisite != null && !technologyPrerequisite.Inverted && technologyPrerequisite.SimulationDescriptorReference == this.Name)
					{
						unlocks.Add(element);
						break;
					}
				}
			}
			return unlocks;
		}
	}
}
