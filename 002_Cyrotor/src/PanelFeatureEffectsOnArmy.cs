/*
 * Builds the effects panel that lists each map boost on an army, with one subtitle and one effect
 * list per boost. LoadMapBoostEffectsAndSetContext fills currentMapBoostDefinitionsContext from
 * the army and loads each boost's parsed effects into the EffectMapper at the same index. OnShow
 * then walks that list to set each subtitle's text, to stack subtitles and lists vertically, and
 * to size the panel. RefreshMapBoostEffects must run before OnShow, because OnShow only lays out
 * what the context list already holds. UnloadAndHideMapBoostEffects resets every slot and the
 * panel height to zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;
using SimulationEffect = Cyrotor.Unity.Gui.SimulationEffect;

public class PanelFeatureEffectsOnArmy : GuiPanelFeature
{
	/// <summary>
	/// OnLoad initializes exactly this many mappers and UnloadAndHideMapBoostEffects resets exactly
	/// this many slots, so EffectMapper and EffectSubtitle each need at least three entries.
	/// </summary>
	private const int maxMapBoostPerArmy = 3;
	/// <summary>
	/// Scratch list that is refilled for every boost in LoadMapBoostEffectsAndSetContext and
	/// emptied in UnloadAndHideMapBoostEffects.
	/// </summary>
	private List<SimulationEffect.EffectDescription> effectDescriptions = new List<SimulationEffect.EffectDescription>();
    /// <summary>
    /// Slot i of EffectSubtitle and slot i of EffectMapper both belong to entry i of
    /// currentMapBoostDefinitionsContext.
    /// </summary>
    public AgePrimitiveLabel[] EffectSubtitle;
	public GuiEffectMapper[] EffectMapper;
	public bool DisplayTitle
	{
		get; set;
	}
	/// <summary>
	/// OnLoad sets this to -1. Any positive value replaces the unit-count subtitle with a duration
	/// text in OnShow.
	/// </summary>
	public int TurnDuration
	{
		get; set;
	}

	/// <summary>
	/// The order of this list decides which subtitle and mapper slot each boost uses, both when
	/// loading and when laying out.
	/// </summary>
	protected List<MapBoostDefinition> currentMapBoostDefinitionsContext;
	protected IGuiSimulationParser simulationEffectParser;
	/// <summary>
	/// These are localization keys. DeserializeFeatureDescription can replace them from the feature
	/// XML.
	/// </summary>
	protected StaticString defaultNoEffects = "%FeatureNoEffectsTitle";
	protected StaticString defaultEffects = "%FeatureEffectsTitle";
	public override StaticString InternalName
	{
		get
		{
			return "Effects";
		}
		protected set
		{
		}
	}

    protected void ClearMapBoostEffects()
    {
		currentMapBoostDefinitionsContext.Clear();
    }

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.DisplayTitle = true;
		// With -1, the subtitles show the boost title and unit count rather than a turn duration.
		this.TurnDuration = -1;

		for (int i = 0; i < maxMapBoostPerArmy; i++)
		{
			// Only the first three mappers are initialized. This matches maxMapBoostPerArmy.
			EffectMapper[i].Initialize(this.GuiService, true);
		}

		this.currentMapBoostDefinitionsContext = new List<MapBoostDefinition>();
		this.simulationEffectParser = new SimulationEffectParser();
		// The GUI service's shared parser is preferred. Otherwise a new parser is wired to this
		// panel's GuiService.
		if (this.GuiService is IGuiService)
		{
			this.simulationEffectParser = this.GuiService.GuiSimulationParser;
		}
		else
		{
			SimulationEffectParser temp = new SimulationEffectParser();
			temp.GuiService = this.GuiService;
			this.simulationEffectParser = temp;
		}
		this.Enable();
	}

    protected override void DeserializeFeatureDescription(System.Xml.XmlElement featureDescription)
    {
        base.DeserializeFeatureDescription(featureDescription);
        // The element name chooses which title key is replaced, and the new key is read from its
        // Title attribute.
        if (featureDescription.Name == "NoEffectsTitle")
        {
            this.defaultNoEffects = featureDescription.GetAttribute("Title");
        }
        if (featureDescription.Name == "EffectsTitle")
        {
            this.defaultEffects = featureDescription.GetAttribute("Title");
        }
    }

	protected override IEnumerator OnShow(params object[] parameters)
	{
        float height = 0;
        float offsetY = 0;

		Army army = null;
		// Only the first Army in the parameters is used. With no Army, or with no boosts in
		// context, height stays 0 and the panel collapses.
		foreach (object parameter in parameters)
		{
			if (parameter != null && parameter is Army)
			{
				army = parameter as Army;
                break;
			}
		}

		if (army != null && currentMapBoostDefinitionsContext.Count > 0)
		{
			for (int index = 0; index < currentMapBoostDefinitionsContext.Count; index++)
			{
				// The subtitle is only toggled when its visibility differs from DisplayTitle.
				if (this.DisplayTitle && !this.EffectSubtitle[index].AgeTransform.Visible)
				{
					this.EffectSubtitle[index].AgeTransform.Visible = true;
				}
				else if (!this.DisplayTitle && this.EffectSubtitle[index].AgeTransform.Visible)
				{
					this.EffectSubtitle[index].AgeTransform.Visible = false;
				}

				EffectMapper[index].EffectsList.Visible = true;
				// The panel height counts the effect lists with their offsets and margins, and
				// the subtitles are added below, as they are in offsetY.
				height += EffectMapper[index].EffectsList.PixelOffsetTop + EffectMapper[index].EffectsList.PixelMarginTop + EffectMapper[index].EffectsList.Height + EffectMapper[index].EffectsList.PixelMarginBottom + EffectMapper[index].EffectsList.PixelOffsetBottom;

				// Check to see if we need to show Empty Effects Message
				if (EffectMapper[index].EffectsList.Height == 0f)
				{
					EffectSubtitle[index].Text = AgeLocalizer.Instance.LocalizeString(defaultNoEffects);
				}
				else
				{
					// For example, 1 uses the single text, 10 or 20 use the "Ten" text, and 3 or
					// 15 use the plural text. The number itself is put in place of $(Input).
					if (this.TurnDuration > 0)
					{
						string turnDurationString = string.Empty;
						if (this.TurnDuration < 2)
						{
							turnDurationString = AgeLocalizer.Instance.LocalizeString("%FeatureEffectsDurationSingle");
						}
						else if (this.TurnDuration % 10 == 0)
						{
							turnDurationString = AgeLocalizer.Instance.LocalizeString("%FeatureEffectsDurationTen");
						}
						else
						{
							turnDurationString = AgeLocalizer.Instance.LocalizeString("%FeatureEffectsDurationPlural");
						}
						EffectSubtitle[index].Text = turnDurationString.Replace("$(Input)", this.TurnDuration.ToString());
					}
					else
					{
						// Unit count
						int unitsCount = GetUnitsCountWithMapBoostEffect(army, currentMapBoostDefinitionsContext[index]);

						string unitsCountString;
						// A count of 0 or 1 takes the singular format. Only 2 or more take the
						// plural.
						if (unitsCount > 1)
						{
							unitsCountString = AgeLocalizer.Instance.LocalizeString("%PanelFeatureArmyUnitCountFormatPlural").Replace("$Units", unitsCount.ToString());
						}
						else
						{
							unitsCountString = AgeLocalizer.Instance.LocalizeString("%PanelFeatureArmyUnitCountFormatSingle").Replace("$Units", unitsCount.ToString());
						}

						IGuiEntity boostGuiElement = this.currentMapBoostDefinitionsContext[index];
						// The boost's own GUI title is localized and followed by the unit count in
						// parentheses.
						this.EffectSubtitle[index].Text = AgeLocalizer.Instance.LocalizeString(boostGuiElement.Gui.Title) + " (" + unitsCountString + ")";
					}

				}

                // Trace: with a subtitle extent of 20 and a list height of 50, the first subtitle
                // sits at Y 0 and its list at 20. The next subtitle then starts at 70. offsetY
                // advances by the list height alone, while height also adds the list's offsets and
                // margins.
                this.EffectSubtitle[index].AgeTransform.Y = offsetY;
				float subTitleOffset = this.EffectSubtitle[index].AgeTransform.PixelOffsetTop + this.EffectSubtitle[index].AgeTransform.PixelMarginTop + this.EffectSubtitle[index].AgeTransform.Height + this.EffectSubtitle[index].AgeTransform.PixelMarginBottom + this.EffectSubtitle[index].AgeTransform.PixelOffsetBottom;
                EffectMapper[index].EffectsList.Y = this.EffectSubtitle[index].AgeTransform.Y + subTitleOffset;
                offsetY += subTitleOffset;
                height += subTitleOffset;
				offsetY += EffectMapper[index].EffectsList.Height;
			}
		}

		// The computed height is applied before base.OnShow runs.
		this.AgeTransform.Height = height;
		yield return base.OnShow(parameters);
	}

	protected void RefreshMapBoostEffects(Army army, Empire playerEmpire)
	{
		// Unloading first hides every slot, so slots that a previous army used but the new one
		// does not stay hidden.
		UnloadAndHideMapBoostEffects();
		LoadMapBoostEffectsAndSetContext(army, playerEmpire);
	}

	protected void LoadMapBoostEffectsAndSetContext(Army army, Empire playerEmpire)
	{
		// With a null army, the context list and the mappers keep whatever the last unload left.
		if (army == null)
		{
			return;
		}

		currentMapBoostDefinitionsContext.Clear();
		// The context is rebuilt from scratch, in the order GetMapBoostsInArmy returns.
		currentMapBoostDefinitionsContext.AddRange(GetMapBoostsInArmy(army));

		if (army != null && currentMapBoostDefinitionsContext.Count > 0)
		{
			int effectMapperIndex = 0;
			foreach (MapBoostDefinition mapBoostDefinition in currentMapBoostDefinitionsContext)
			{
                // Cleared for each boost, so each mapper gets only its own boost's lines.
                this.effectDescriptions.Clear();

				GuiElement mapBoostGuiElement;
				// The lookup result may be null. It is only used for the optional tooltip override
				// line below.
				base.GuiService.GuiPanelHelper.TryGetGuiElement(mapBoostDefinition.Name, out mapBoostGuiElement);

				IEnumerable<SimulationDescriptor> simulationDescriptors = mapBoostDefinition.GetDescriptors(playerEmpire);

				if (simulationDescriptors != null)
				{
					foreach (SimulationDescriptor simulationDescriptor in simulationDescriptors)
					{
						// Descriptors are parsed against the player's empire, using the boost's
						// DefaultClass.
						simulationEffectParser.ParseSimulationDescriptor(simulationDescriptor, this.effectDescriptions, mapBoostDefinition.DefaultClass, false, playerEmpire, true, false, false);
					}
				}

				// A localized tooltip EffectOverride is appended after the parsed effects as one
				// extra line.
				if (mapBoostGuiElement is ExtendedGuiElement)
				{
					ExtendedGuiElement guiElement = mapBoostGuiElement as ExtendedGuiElement;
					if (guiElement.TooltipElement != null && !string.IsNullOrEmpty(guiElement.TooltipElement.EffectOverride))
					{
						SimulationEffect.EffectDescription mapBoostDescription = new SimulationEffect.EffectDescription();
						mapBoostDescription.Override = AgeLocalizer.Instance.LocalizeString(guiElement.TooltipElement.EffectOverride);
						effectDescriptions.Add(mapBoostDescription);
					}
				}

				// This index follows the context list, so it matches the index OnShow uses for the
				// subtitle of the same boost.
				EffectMapper[effectMapperIndex].LoadEffects(this.effectDescriptions, true);

				effectMapperIndex++;
			}
		}
	}

	protected void UnloadAndHideMapBoostEffects()
	{
		this.effectDescriptions.Clear();
		for (int index = 0; index < maxMapBoostPerArmy; index++)
		{
			EffectSubtitle[index].AgeTransform.Visible = false;
			EffectSubtitle[index].AgeTransform.Y = 0;
			EffectMapper[index].EffectsList.Visible = false;
			EffectMapper[index].EffectsList.Y = 0;
			EffectMapper[index].UnloadEffects();
		}

		// Height is zeroed here. OnShow sets it again from the loaded slots.
		this.AgeTransform.Height = 0;
	}
        
	private List<MapBoostDefinition> GetMapBoostsInArmy(Army army)
	{
		IDatabase<MapBoostDefinition> mapboostDefinitionDatabase = Databases.GetDatabase<MapBoostDefinition>(false);
		List<MapBoostDefinition> mapBoosts = new List<MapBoostDefinition>();
		// Check for mapboosts on army
		foreach (MapBoostDefinition mapboostDefinition in mapboostDefinitionDatabase)
		{
			if (army.MapBoostsOnArmy.Contains(mapboostDefinition.Name))
            {
                mapBoosts.Add(mapboostDefinition);
            }
		}

		return mapBoosts;
	}


	private int GetUnitsCountWithMapBoostEffect(Army army, MapBoostDefinition mapBoostDefinition)
	{
		List<Unit> unitsAffectedByTheEffect = new List<Unit>();
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(true);
		List<SimulationDescriptorReference> simulationDescriptors = new List<SimulationDescriptorReference>();
		// Validity is checked against the army's own empire, not the viewing player's.
		mapBoostDefinition.GetValidDescriptors(army.Empire, out simulationDescriptors);

		if (simulationDescriptors != null)
		{
			SimulationDescriptor simulationDescriptor;
			for (int descriptorIndex = 0; descriptorIndex < simulationDescriptors.Count; descriptorIndex++)
			{
				// Descriptor names missing from the database are skipped.
				if (database.TryGetValue(simulationDescriptors[descriptorIndex].Name, out simulationDescriptor))
				{
					for (int unitIndex = 0; unitIndex < army.StandardUnits.Count; unitIndex++)
					{
                        // The Contains check keeps a unit matched by several descriptors from
                        // being counted more than once.
                        if (!unitsAffectedByTheEffect.Contains(army.StandardUnits[unitIndex]) && army.StandardUnits[unitIndex].SimulationObject.Tags.Contains(simulationDescriptor.Name))
                        {
                            unitsAffectedByTheEffect.Add(army.StandardUnits[unitIndex]);
                        }
					}
					// The hero is checked separately, and only when the army has one.
					if (army.Hero != null && !unitsAffectedByTheEffect.Contains(army.Hero) && army.Hero.SimulationObject.Tags.Contains(simulationDescriptor.Name))
					{
						unitsAffectedByTheEffect.Add(army.Hero);
					}
				}
			}
		}

		return unitsAffectedByTheEffect.Count;
	}
}
