/*
 * Presents one unit to the GUI, built either from a live Unit, optionally with a simulation object
 * that overrides its values, or from a list of battle snapshots. Most getters pick a source in a
 * fixed order: the override, then the live unit, then the latest snapshot, falling back to null,
 * zero or empty text. Health, armor, level, experience and upkeep come from GetPropertyValue.
 * Titles, icons and health-state texts come from GUI elements that are looked up through the panel
 * helper and cached in fields. Snapshot-only data such as design, rank and empire is resolved
 * through game databases and services.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using UnityEngine;

public class GuiUnit : IComparable, IUnitAbilityController, IUnitRankController, IComparable<GuiUnit>, IAttributeFeatureProvider, IBattleActionProvider, ICategoryProvider, IDescriptorEffectProvider, IImageFeatureProvider, IPropertyEffectFeatureProvider, ITitleFeatureProvider
{
	/// <summary>
	/// Live-unit form. When an override is given, it supplies property values in place of the
	/// unit's own, and GetAttributeDelta reports the difference between the two.
	/// </summary>
	public GuiUnit(Unit unit, SimulationObject simulationObjectOverride = null)
	{
		this.guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
		Diagnostics.Assert(this.guiPanelHelper != null, "Unable to access GuiPanelHelper");
		this.Unit = unit;
		this.SimulationObjectOverride = simulationObjectOverride;
		this.unitSnapshots = null;
	}

	/// <summary>
	/// Snapshot form. The list is read in order, with the first entry as the origin state and the
	/// last as the current one, which the snapshot getters below assume.
	/// </summary>
	public GuiUnit(List<UnitSnapShot> unitSnapshots)
	{
		this.guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
		Diagnostics.Assert(this.guiPanelHelper != null, "Unable to access GuiPanelHelper");
		this.Unit = null;
		this.SimulationObjectOverride = null;
		this.unitSnapshots = unitSnapshots;
	}

	public Unit Unit { get; private set; }

	public SimulationObject SimulationObjectOverride { get; private set; }

	public UnitSnapShot UnitSnapshot
	{
		get
		{
			// The last snapshot counts as the current state; the result is null when there are no
			// snapshots, which includes every live-unit instance.
			if (this.unitSnapshots == null || this.unitSnapshots.Count == 0)
			{
				return null;
			}
			return this.unitSnapshots[this.unitSnapshots.Count - 1];
		}
	}

	public UnitSnapShot UnitSnapshotBeforeEndEncounter
	{
		get
		{
			// Needs at least two snapshots; with exactly two, this returns the same entry as
			// OriginUnitSnapshot.
			if (this.unitSnapshots == null || this.unitSnapshots.Count < 2)
			{
				return null;
			}
			return this.unitSnapshots[this.unitSnapshots.Count - 2];
		}
	}

	public UnitSnapShot OriginUnitSnapshot
	{
		get
		{
			if (this.unitSnapshots == null || this.unitSnapshots.Count == 0)
			{
				return null;
			}
			return this.unitSnapshots[0];
		}
	}

	public GameEntityGUID GUID
	{
		get
		{
			// Falls back from the live unit to the latest snapshot, then to GameEntityGUID.Zero
			// when neither exists.
			if (this.Unit != null)
			{
				return this.Unit.GUID;
			}
			if (this.UnitSnapshot != null)
			{
				return this.UnitSnapshot.UnitGUID;
			}
			return GameEntityGUID.Zero;
		}
	}

	public Empire Empire
	{
		get
		{
			// A live unit without a garrison yields null without consulting snapshots; a snapshot
			// empire index outside 0 to Empires.Length - 1 also yields null.
			if (this.Unit != null)
			{
				if (this.Unit.Garrison != null)
				{
					return this.Unit.Garrison.Empire;
				}
			}
			else if (this.UnitSnapshot != null && this.UnitSnapshot.EmpireIndex >= 0)
			{
				IGameService gameService = Services.GetService<IGameService>();
				Diagnostics.Assert(gameService != null);
				Game game = gameService.Game as Game;
				Diagnostics.Assert(game != null);
				if (this.UnitSnapshot.EmpireIndex < game.Empires.Length)
				{
					return game.Empires[this.UnitSnapshot.EmpireIndex];
				}
			}
			return null;
		}
	}

	public UnitDesign UnitDesign
	{
		get
		{
			if (this.Unit != null)
			{
				return this.Unit.UnitDesign;
			}
			if (this.UnitSnapshot != null)
			{
				UnitDesign result;
				// For snapshots, the design is looked up by model and revision in the
				// DepartmentOfDefense of the snapshot's empire.
				IUnitDesignDatabase unitDesignDatabase = this.Empire.GetAgency<DepartmentOfDefense>();
				if (unitDesignDatabase != null && unitDesignDatabase.TryGetValue(this.UnitSnapshot.UnitDesignModel, this.UnitSnapshot.UnitDesignModelRevision, out result, true))
				{
					return result;
				}
			}
			return null;
		}
	}

	public XmlNamedReference BattleActionName
	{
		get
		{
			// Uses the live unit's action if there is one, otherwise the design's, which for
			// snapshot instances goes through UnitDesign.
			if (this.Unit != null)
			{
				return ((IBattleActionProvider)this.Unit).BattleActionName;
			}
			return ((IBattleActionProvider)this.UnitDesign).BattleActionName;
		}
	}

	public virtual StaticString Category
	{
		get
		{
			return global::Unit.ReadOnlyCategory;
		}
	}

	public StaticString SubCategory
	{
		get
		{
			return this.UnitDesign.SubCategory;
		}
	}

	public string ClassTitle
	{
		get
		{
			if (this.ClassGuiElement != null)
			{
				return this.ClassGuiElement.Title;
			}
			return string.Empty;
		}
	}

	public string ClassDescription
	{
		get
		{
			if (this.ClassGuiElement != null)
			{
				return this.ClassGuiElement.Description;
			}
			return string.Empty;
		}
	}

	public int AttackingHitInfo
	{
		get
		{
			return (int)this.GetPropertyValue(SimulationProperties.AttackingHitInfo);
		}
	}

	public float Health
	{
		get
		{
			// Rounded up and then clamped at zero; for example, 12.3 shows as 13 and -4 shows as
			// 0.
			float health = Mathf.Ceil(this.GetPropertyValue(SimulationProperties.Health));
			return Mathf.Max(health, 0f);
		}
	}

	public float MaximumHealth
	{
		get
		{
			// Rounded up and then kept at least 1; for example, a stored 0 becomes 1.
			float maximumHealth = Mathf.Ceil(this.GetPropertyValue(SimulationProperties.MaximumHealth));
			return Mathf.Max(maximumHealth, 1f);
		}
	}

	public float HealthRatio
	{
		get
		{
			// Uses the rounded values; for example, health 29.2 and maximum 40 give 30 / 40 =
			// 0.75, which is wounded because the fine state needs a ratio strictly above 0.75.
			if (this.MaximumHealth != 0f)
			{
				return this.Health / this.MaximumHealth;
			}
			return 0f;
		}
	}

	public virtual string HealthTitle
	{
		get
		{
			ExtendedGuiElement healthLevelGuiElement = this.GetHealthLevelGuiElement();
			if (healthLevelGuiElement != null)
			{
				return healthLevelGuiElement.Title;
			}
			return string.Empty;
		}
	}

	public virtual string HealthDescription
	{
		get
		{
			ExtendedGuiElement healthLevelGuiElement = this.GetHealthLevelGuiElement();
			if (healthLevelGuiElement != null)
			{
				return healthLevelGuiElement.Description;
			}
			return string.Empty;
		}
	}

	public Color HealthColor
	{
		get
		{
			ExtendedGuiElement healthLevelGuiElement = this.GetHealthLevelGuiElement();
			if (healthLevelGuiElement != null)
			{
				return healthLevelGuiElement.Color;
			}
			return Color.white;
		}
	}

	public float Armor
	{
		get
		{
			float armor = Mathf.Ceil(this.GetPropertyValue(SimulationProperties.Armor));
			return Mathf.Max(armor, 0f);
		}
	}

	public int Level
	{
		get
		{
			return Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.Level));
		}
	}

	public int LevelDisplayed
	{
		get
		{
			return Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.LevelDisplayed));
		}
	}

	public float AccumulatedExperience
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.UnitAccumulatedExperience);
		}
	}

	public float CurrentExperience
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.UnitExperience);
		}
	}

	public float NextLevelExperience
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.UnitNextLevelExperience);
		}
	}

	public virtual string FormattedUpkeep
	{
		get
		{
			float militaryUpkeep = this.GetPropertyValue(SimulationProperties.MilitaryUpkeep);
			GuiElement guiElement;
			// The localized upkeep title and the symbol are added only when the MilitaryUpkeep
			// element is found and is an ExtendedGuiElement; otherwise only the formatted number
			// is returned.
			if (this.guiPanelHelper.TryGetGuiElement(SimulationProperties.MilitaryUpkeep, out guiElement))
			{
				ExtendedGuiElement extendedGuiElement = guiElement as ExtendedGuiElement;
				if (extendedGuiElement != null)
				{
					return string.Format("{0} {1} {2}", AgeLocalizer.Instance.LocalizeString("%UpkeepTitle"), GuiFormater.FormatGui(militaryUpkeep, false, false, false, 1), extendedGuiElement.SymbolString);
				}
			}
			return GuiFormater.FormatGui(militaryUpkeep, false, false, false, 1);
		}
	}

	public string Title
	{
		get
		{
			return this.UnitDesign.Title;
		}
	}

	public StaticString DefaultClass
	{
		get
		{
			return this.UnitDesign.DefaultClass;
		}
	}

	public UnitRank CurrentUnitRank
	{
		get
		{
			if (this.Unit != null)
			{
				return this.Unit.CurrentUnitRank;
			}
			if (this.UnitSnapshot != null)
			{
				// Snapshots store only a rank name, which is resolved through the UnitRank
				// database; the result is null when the name is not found.
				IDatabase<UnitRank> database = Databases.GetDatabase<UnitRank>(false);
				UnitRank result;
				database.TryGetValue(this.UnitSnapshot.RankName, out result);
				return result;
			}
			return null;
		}
	}

	public bool IsMilitia
	{
		get
		{
			// Only a live unit can count as militia, so snapshot instances always return false.
			return this.Unit != null && this.Unit.Garrison != null && this.Unit.Garrison is Militia;
		}
	}

	public bool IsShifted
	{
		get
		{
			// Any positive ShiftingForm value counts as shifted.
			return this.GetPropertyValue(SimulationProperties.ShiftingForm) > 0f;
		}
	}

	public bool HasJustLeveledUp
	{
		get
		{
			// True when the unit is still alive and its level in the last snapshot is higher than
			// in the first.
			return this.UnitSnapshot != null && this.OriginUnitSnapshot != null && this.Health > 0f && this.UnitSnapshot.GetLevel() - this.OriginUnitSnapshot.GetLevel() > 0;
		}
	}

	public bool HasBeenLastStanding
	{
		get
		{
			if (this.UnitSnapshot == null || this.UnitSnapshotBeforeEndEncounter == null)
			{
				return false;
			}
			if (this.UnitSnapshot.GetPropertyValue(SimulationProperties.Health) <= 0f)
			{
				return false;
			}
			// A last stand means alive in the final snapshot, dead in the one before it, and
			// holding the last-stand ability; the ability check needs the live unit, which
			// TryGetUnit finds by GUID.
			Unit unit = this.TryGetUnit();
			return unit != null && unit.CheckUnitAbility(UnitAbility.ReadonlyLastStand, -1) && this.UnitSnapshotBeforeEndEncounter.GetPropertyValue(SimulationProperties.Health) <= 0f;
		}
	}

	public bool HasRisenFromTheDead
	{
		get
		{
			// Looks for this unit's GUID in the undead list recorded on the latest snapshot's
			// contender.
			return this.UnitSnapshot != null && this.UnitSnapshot.ContenderSnapShot != null && this.UnitSnapshot.ContenderSnapShot.NewUndeadUnitGUIDs != null && this.UnitSnapshot.ContenderSnapShot.NewUndeadUnitGUIDs.Contains(this.GUID);
		}
	}

	/// <summary>
	/// Prefix for the health-state element names, so the fine state looks up UnitHealthFine;
	/// derived classes can override it to use other elements.
	/// </summary>
	protected virtual string InternalName
	{
		get
		{
			return "Unit";
		}
	}

	protected GuiElement UnitBodyGuiElement
	{
		get
		{
			// Cached after the first successful lookup. A failed lookup logs a warning and is
			// retried on the next access because the field stays null, and ClassGuiElement works
			// the same way.
			if (this.unitBodyGuiElement == null && !this.guiPanelHelper.TryGetGuiElement(this.UnitDesign.UnitBodyDefinitionReference, out this.unitBodyGuiElement))
			{
				Diagnostics.LogWarning("Cannot find a GuiElement for the unit body {0}", new object[]
				{
					this.UnitDesign.SubCategory
				});
			}
			return this.unitBodyGuiElement;
		}
	}

	protected virtual GuiElement ClassGuiElement
	{
		get
		{
			if (this.classGuiElement == null && !this.guiPanelHelper.TryGetGuiElement(this.UnitDesign.SubCategory, out this.classGuiElement))
			{
				Diagnostics.LogWarning("Cannot find a GuiElement for the unit class {0}", new object[]
				{
					this.UnitDesign.SubCategory
				});
			}
			return this.classGuiElement;
		}
	}

	/// <summary>
	/// Same format as FormattedUpkeep, but for an amount supplied by the caller and with the
	/// HeroUpkeep element's symbol.
	/// </summary>
	public string FormatUpkeep(float upkeep)
	{
		GuiElement guiElement;
		if (this.guiPanelHelper.TryGetGuiElement(SimulationProperties.HeroUpkeep, out guiElement))
		{
			ExtendedGuiElement extendedGuiElement = guiElement as ExtendedGuiElement;
			if (extendedGuiElement != null)
			{
				return string.Format("{0} {1} {2}", AgeLocalizer.Instance.LocalizeString("%UpkeepTitle"), GuiFormater.FormatGui(upkeep, false, false, false, 1), extendedGuiElement.SymbolString);
			}
		}
		return GuiFormater.FormatGui(upkeep, false, false, false, 1);
	}

	public Color GetEmpireColor(Empire empireLooking)
	{
		// Armies choose their colour per viewer; any other garrison, or no garrison at all, uses
		// the owning empire's colour.
		Garrison garrison = this.TryGetGarrison();
		if (garrison == null)
		{
			return this.Empire.Color;
		}
		Army army = garrison as Army;
		if (army == null)
		{
			return this.Empire.Color;
		}
		return army.GetEmpireColor(empireLooking);
	}

	public Texture2D GetFactionIcon(StaticString size, Empire empireLooking)
	{
		// Without a garrison the icon comes from the empire's faction; with one, GuiGarrison picks
		// it based on the viewer.
		Garrison garrison = this.TryGetGarrison();
		if (garrison == null)
		{
			GuiFaction guiFaction = new GuiFaction(this.Empire.Faction);
			return guiFaction.GetImageTexture(size, false);
		}
		GuiGarrison guiGarrison = new GuiGarrison(garrison);
		return guiGarrison.GetFactionIcon(size, empireLooking);
	}

	public float GetAttributeValue(StaticString attributeName)
	{
		return this.GetPropertyValue(attributeName);
	}

	public float GetAttributeDelta(StaticString attributeName)
	{
		// With an override, the delta is the override value minus the live value; for example,
		// override armor 14 against unit armor 10 gives 4. For snapshots, it is the last value
		// minus the first.
		if (this.Unit != null && this.SimulationObjectOverride != null)
		{
			return this.SimulationObjectOverride.GetPropertyValue(attributeName) - this.Unit.GetPropertyValue(attributeName);
		}
		if (this.OriginUnitSnapshot != null && this.UnitSnapshot != null)
		{
			return this.UnitSnapshot.GetPropertyValue(attributeName) - this.OriginUnitSnapshot.GetPropertyValue(attributeName);
		}
		return 0f;
	}

	public bool CheckUnitAbility(StaticString unitAbilityName, int level = -1)
	{
		return this.Unit != null && this.Unit.CheckUnitAbility(unitAbilityName, level);
	}

	public StaticString[] GetUnitAbilityParameters(StaticString unitAbilityName)
	{
		// Uses whichever source implements IUnitAbilityController, trying the live unit first;
		// returns null when neither does.
		if (this.Unit is IUnitAbilityController)
		{
			return ((IUnitAbilityController)this.Unit).GetUnitAbilityParameters(unitAbilityName);
		}
		if (this.UnitSnapshot is IUnitAbilityController)
		{
			return (this.UnitSnapshot as IUnitAbilityController).GetUnitAbilityParameters(unitAbilityName);
		}
		return null;
	}

	public UnitAbilityReference[] GetAbilities()
	{
		if (this.Unit != null)
		{
			return ((IUnitAbilityController)this.Unit).GetAbilities();
		}
		if (this.UnitSnapshot != null)
		{
			return this.UnitSnapshot.ValidUnitAbilitiesReferences;
		}
		// Returns an empty array rather than null when there is no source.
		return new UnitAbilityReference[0];
	}

	public Unit TryGetUnit()
	{
		if (this.Unit != null)
		{
			return this.Unit;
		}
		// A snapshot-only instance looks the unit up by GUID in the game entity repository; the
		// result is null if the entity is missing or is not a Unit.
		IGameService gameService = Services.GetService<IGameService>();
		IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
		IGameEntity gameEntity;
		if (gameEntityRepositoryService.TryGetValue(this.GUID, out gameEntity))
		{
			return gameEntity as Unit;
		}
		return null;
	}

	public IGarrison TryGetUnitGarrison()
	{
		if (this.Unit != null)
		{
			return this.Unit.Garrison;
		}
		if (this.UnitSnapshot != null)
		{
			// For snapshots, the garrison recorded in the latest snapshot is looked up by its
			// GUID.
			IGameService gameService = Services.GetService<IGameService>();
			IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
			IGameEntity gameEntity;
			if (gameEntityRepositoryService.TryGetValue(this.UnitSnapshot.GarrisonGUID, out gameEntity))
			{
				return gameEntity as IGarrison;
			}
		}
		return null;
	}

	public virtual bool TryGetTextureFromIcon(StaticString size, out Texture2D texture)
	{
		return this.guiPanelHelper.TryGetTextureFromIcon(this.UnitBodyGuiElement, size, out texture);
	}

	public Texture2D GetPortraitTexture(StaticString size)
	{
		Texture2D result;
		// The success flag is ignored, so the result is whatever TryGetTextureFromIcon left in the
		// out value.
		this.TryGetTextureFromIcon(size, out result);
		return result;
	}

	public SimulationObject GetSimulationObject()
	{
		// Returns only the live unit's object, never the override.
		if (this.Unit != null)
		{
			return this.Unit.SimulationObject;
		}
		return null;
	}

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		if (this.Unit != null)
		{
			// Lazily yields each descriptor of the live unit's simulation object; snapshot
			// instances yield nothing.
			for (int index = 0; index < this.Unit.SimulationObject.DescriptorHolders.Count; index++)
			{
				yield return this.Unit.SimulationObject.DescriptorHolders[index].Descriptor;
			}
		}
		yield break;
	}

	public int CompareTo(GuiUnit other)
	{
		// Non-militia units sort before militia, and ties are broken by GUID order.
		if (!this.IsMilitia && other.IsMilitia)
		{
			return -1;
		}
		if (this.IsMilitia && !other.IsMilitia)
		{
			return 1;
		}
		return this.GUID.CompareTo(other.GUID);
	}

	public int CompareTo(object obj)
	{
		// Casts the argument, so passing something other than a GuiUnit throws
		// InvalidCastException.
		return this.CompareTo((GuiUnit)obj);
	}

	public Booster GetPoisonBooster()
	{
		IGameService gameService = Services.GetService<IGameService>();
		IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
		DepartmentOfPlanificationAndDevelopment departmentOfPlanificationAndDevelopment = playerControllerRepositoryService.ActivePlayerController.Empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
		// Scans the active player's active boosters for a hero-targeted one named
		// BoosterDamageGovernor whose context is this instance's live unit, and returns the first
		// match.
		foreach (Booster booster in departmentOfPlanificationAndDevelopment.GetActiveBoosters())
		{
			BoosterDefinition boosterDefinition = booster.BoosterDefinition;
			if (boosterDefinition.Target == BoosterDefinition.TargetType.Hero)
			{
				Unit unit = booster.Context as Unit;
				if (unit == this.Unit && boosterDefinition.Name == "BoosterDamageGovernor")
				{
					return booster;
				}
			}
		}
		return null;
	}

	protected ExtendedGuiElement GetHealthLevelGuiElement()
	{
		// Poison takes precedence over the health ratio. Otherwise a ratio above 0.75 is fine,
		// above 0.25 is wounded, and anything else is critical, so a ratio of exactly 0.25 is
		// critical.
		Booster poisonBooster = this.GetPoisonBooster();
		if (poisonBooster != null)
		{
			// The poisoned element is cached after its first lookup, and its description is
			// rebuilt from the original text with the current duration and value on every call.
			if (this.healthPoisonedGuiElement == null)
			{
				GuiElement guiElement;
				if (!this.guiPanelHelper.TryGetGuiElement(this.InternalName + "HealthPoisoned", out guiElement))
				{
					Diagnostics.LogWarning("Cannot find a GuiElement for the hero health {0}", new object[]
					{
						"HealthPoisoned"
					});
				}
				else
				{
					this.healthPoisonedGuiElement = (guiElement as ExtendedGuiElement);
				}
			}
			if (this.healthPoisonedGuiElement != null)
			{
				{
					string template;
					// The template is stored on first use because the element's Description is
					// overwritten below, and later calls must start again from the text that still
					// holds $Duration and $Value.
					if (!GuiUnit.poisonedDescriptionTemplates.TryGetValue(this.healthPoisonedGuiElement, out template))
					{
						template = this.healthPoisonedGuiElement.Description;
						GuiUnit.poisonedDescriptionTemplates.Add(this.healthPoisonedGuiElement, template);
					}
					string poisonedDescription = AgeLocalizer.Instance.LocalizeString(template).Replace("$Duration", poisonBooster.RemainingTime.ToString());
					// The poison value is shown as an absolute value, so a negative UnitPoison
					// still reads as a positive number.
					poisonedDescription = poisonedDescription.Replace("$Value", GuiFormater.FormatGui(Math.Abs(this.Unit.GetPropertyValue(SimulationProperties.UnitPoison)), true, false, false, 1));
					this.healthPoisonedGuiElement.Description = poisonedDescription;
				}
			}
			return this.healthPoisonedGuiElement;
		}
		if (this.HealthRatio > 0.75f)
		{
			if (this.healthFineGuiElement == null)
			{
				GuiElement healthGuiElement;
				if (!this.guiPanelHelper.TryGetGuiElement(this.InternalName + "HealthFine", out healthGuiElement))
				{
					Diagnostics.LogWarning("Cannot find a GuiElement for the hero health {0}", new object[]
					{
						"HealthFine"
					});
				}
				else
				{
					this.healthFineGuiElement = (healthGuiElement as ExtendedGuiElement);
				}
			}
			return this.healthFineGuiElement;
		}
		if (this.HealthRatio > 0.25f)
		{
			if (this.healthWoundedGuiElement == null)
			{
				GuiElement healthGuiElement;
				if (!this.guiPanelHelper.TryGetGuiElement(this.InternalName + "HealthWounded", out healthGuiElement))
				{
					Diagnostics.LogWarning("Cannot find a GuiElement for the hero health {0}", new object[]
					{
						"HealthWounded"
					});
				}
				else
				{
					this.healthWoundedGuiElement = (healthGuiElement as ExtendedGuiElement);
				}
			}
			return this.healthWoundedGuiElement;
		}
		if (this.healthCriticalGuiElement == null)
		{
			GuiElement healthGuiElement;
			if (!this.guiPanelHelper.TryGetGuiElement(this.InternalName + "HealthCritical", out healthGuiElement))
			{
				Diagnostics.LogWarning("Cannot find a GuiElement for the hero health {0}", new object[]
				{
					"HealthCritical"
				});
			}
			else
			{
				this.healthCriticalGuiElement = (healthGuiElement as ExtendedGuiElement);
			}
		}
		return this.healthCriticalGuiElement;
	}

	protected Garrison TryGetGarrison()
	{
		if (this.Unit != null)
		{
			return this.Unit.Garrison;
		}
		IGameService gameService = Services.GetService<IGameService>();
		IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
		IGameEntity gameEntity;
		// Reads UnitSnapshot directly, so this needs either a live unit or at least one snapshot.
		if (gameEntityRepositoryService.TryGetValue(this.UnitSnapshot.GarrisonGUID, out gameEntity))
		{
			return gameEntity as Garrison;
		}
		return null;
	}

	protected float GetPropertyValue(StaticString propertyName)
	{
		// Sources are checked in this order: override, live unit, latest snapshot, then 0. For
		// example, a live unit with an override reports the override's values.
		if (this.SimulationObjectOverride != null)
		{
			return this.SimulationObjectOverride.GetPropertyValue(propertyName);
		}
		if (this.Unit != null)
		{
			return this.Unit.GetPropertyValue(propertyName);
		}
		if (this.UnitSnapshot != null)
		{
			return this.UnitSnapshot.GetPropertyValue(propertyName);
		}
		return 0f;
	}

	/// <summary>
	/// The fine and wounded states need a ratio strictly above these thresholds;
	/// GetHealthLevelGuiElement uses the same values as literals.
	/// </summary>
	public const float HealthFineThreshold = 0.75f;

	public const float HealthWoundedThreshold = 0.25f;

	public const string HealthFineName = "HealthFine";

	public const string HealthWoundedName = "HealthWounded";

	public const string HealthCriticalName = "HealthCritical";

	public const string HealthPoisonedName = "HealthPoisoned";

	protected List<UnitSnapShot> unitSnapshots;

	protected GuiElement unitBodyGuiElement;

	protected GuiElement classGuiElement;

	protected ExtendedGuiElement healthFineGuiElement;

	protected ExtendedGuiElement healthWoundedGuiElement;

	protected ExtendedGuiElement healthCriticalGuiElement;

	protected ExtendedGuiElement healthPoisonedGuiElement;

	/// <summary>
	/// Static, so templates are kept across all GuiUnit instances, keyed by the element they were
	/// read from.
	/// </summary>
	private static Dictionary<ExtendedGuiElement, string> poisonedDescriptionTemplates = new Dictionary<ExtendedGuiElement, string>();

	protected IGuiPanelHelper guiPanelHelper;
}
