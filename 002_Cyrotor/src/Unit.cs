using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// A unit on the simulation side: built from a unit design, it lives in a garrison (army, city,
/// camp...), gains experience and levels, unlocks skills (heroes), carries abilities (its design's,
/// its skills' and those added at run time, counted by reference) and may be embarked on water.
/// </summary>
public class Unit : SimulationObjectWrapper, IGameEntity, IUnitAbilityController, IPathfindingContextProvider, IXmlSerializable
{
	public static readonly StaticString ReadOnlyCategory = new StaticString("Unit");

	/// <summary>
	/// The resource that a unit's actions cost (the treasury's action points).
	/// </summary>
	public static readonly StaticString ResourceNameActionPoint = DepartmentOfTheTreasury.Resources.ActionPoint;

	/// <summary>
	/// Carried by an embarked unit (a land unit moving on water).
	/// </summary>
	public static readonly StaticString TagEmbarked = new StaticString("Embarked");

	/// <summary>
	/// Carried by a hero unit.
	/// </summary>
	public static readonly StaticString TagHero = new StaticString("Hero");

	/// <summary>
	/// Carried by a unit that changes form with the seasons.
	/// </summary>
	public static readonly StaticString TagShifter = new StaticString("UnitTypeShifter");

	/// <summary>
	/// Carried by a unit that can be immolated, and by one that already is.
	/// </summary>
	public static readonly StaticString TagImmolable = new StaticString("ImmolableUnit");

	public static readonly StaticString TagImmolated = new StaticString("ImmolatedUnit");

	public static readonly StaticString TagWinterForm = new StaticString("WinterShifted");

	private readonly List<Unit.UnitAbilityReferenceCount> unitAbilityReferenceCounts = new List<Unit.UnitAbilityReferenceCount>();

	private readonly Dictionary<StaticString, int> unlockedSkillLevelBySkillName = new Dictionary<StaticString, int>();

	private GameEntityGUID guid;

	private UnitDesign unitDesign;

	private UnitRank currentUnitRank;

	private PathfindingContext pathfindingContext;

	public Unit(GameEntityGUID guid) : base(new StaticString("Unit#" + guid))
	{
		this.guid = guid;
		this.AppliedBoosts = new List<StaticString>();
		this.PathfindingContextMode = PathfindingContextMode.Default;
	}

	public Unit(GameEntityGUID guid, UnitDesign unitDesign) : this(guid)
	{
		this.UnitDesign = unitDesign;
	}

	protected Unit()
	{
		this.AppliedBoosts = new List<StaticString>();
		this.PathfindingContextMode = PathfindingContextMode.Default;
	}

	public event EventHandler<UnitSkillChangeEventArgs> UnitSkillChange;

	public event EventHandler<EventArgs> UnitRetrofited;

	public event EventHandler<EventArgs> WorldTerrainDamageReceived;

	public GameEntityGUID GUID
	{
		get
		{
			return this.guid;
		}
	}

	/// <summary>
	/// Set by the garrison that adds the unit, cleared by the one that removes it.
	/// </summary>
	public Garrison Garrison { get; set; }

	public UnitDesign UnitDesign
	{
		get
		{
			return this.unitDesign;
		}
		set
		{
			this.unitDesign = value;
			this.currentUnitRank = null;
			this.UnitRetrofit();
		}
	}

	/// <summary>
	/// The rank named by the design, looked up once in the UnitRank database.
	/// </summary>
	public UnitRank CurrentUnitRank
	{
		get
		{
			if (this.currentUnitRank == null && this.unitDesign != null && this.unitDesign.UnitRankReference != null)
			{
				IDatabase<UnitRank> database = Databases.GetDatabase<UnitRank>(false);
				UnitRank unitRank;
				if (database != null && database.TryGetValue(this.unitDesign.UnitRankReference.Name, out unitRank))
				{
					this.currentUnitRank = unitRank;
				}
			}
			return this.currentUnitRank;
		}
	}

	public int Level
	{
		get
		{
			UnitRank unitRank = this.CurrentUnitRank;
			if (unitRank != null && !StaticString.IsNullOrEmpty(unitRank.LevelPropertyName))
			{
				return (int)this.GetPropertyValue(unitRank.LevelPropertyName);
			}
			return (int)this.GetPropertyValue(SimulationProperties.Level);
		}
	}

	public List<StaticString> AppliedBoosts { get; private set; }

	public bool HasMapBoost
	{
		get
		{
			return this.AppliedBoosts.Count > 0;
		}
	}

	public bool Embarked
	{
		get
		{
			return base.SimulationObject != null && base.SimulationObject.Tags.Contains(Unit.TagEmbarked);
		}
	}

	public PathfindingContextMode PathfindingContextMode { get; set; }

	public Dictionary<StaticString, int> UnlockedSkillLevelBySkillName
	{
		get
		{
			return this.unlockedSkillLevelBySkillName;
		}
	}

	/// <summary>
	/// Adds one reference to the ability; the same ability added twice is counted, not doubled.
	/// </summary>
	public void AddUnitAbility(UnitAbilityReference unitAbilityReference, out Unit.UnitAbilityReferenceCount unitAbilityReferenceCount)
	{
		unitAbilityReferenceCount = this.unitAbilityReferenceCounts.Find((Unit.UnitAbilityReferenceCount match) => match.UnitAbilityReference.Name == unitAbilityReference.Name && match.UnitAbilityReference.Level == unitAbilityReference.Level);
		if (unitAbilityReferenceCount == null)
		{
			unitAbilityReferenceCount = new Unit.UnitAbilityReferenceCount(unitAbilityReference);
			this.unitAbilityReferenceCounts.Add(unitAbilityReferenceCount);
		}
		unitAbilityReferenceCount.Count++;
	}

	/// <summary>
	/// Takes one reference off the ability; it is gone when no reference is left.
	/// </summary>
	public void RemoveUnitAbility(UnitAbilityReference unitAbilityReference)
	{
		Unit.UnitAbilityReferenceCount unitAbilityReferenceCount = this.unitAbilityReferenceCounts.Find((Unit.UnitAbilityReferenceCount match) => match.UnitAbilityReference.Name == unitAbilityReference.Name && match.UnitAbilityReference.Level == unitAbilityReference.Level);
		if (unitAbilityReferenceCount == null)
		{
			return;
		}
		unitAbilityReferenceCount.Count--;
		if (unitAbilityReferenceCount.Count <= 0)
		{
			this.unitAbilityReferenceCounts.Remove(unitAbilityReferenceCount);
		}
	}

	/// <summary>
	/// The design's abilities, then those of the unlocked skill levels, then those added at run
	/// time (disabled ones left out). For the same name, the highest level wins.
	/// </summary>
	public UnitAbilityReference[] GetAbilities()
	{
		List<UnitAbilityReference> abilities = new List<UnitAbilityReference>();
		if (this.unitDesign != null)
		{
			UnitAbilityReference[] designAbilities = this.unitDesign.GetAbilities();
			if (designAbilities != null)
			{
				for (int index = 0; index < designAbilities.Length; index++)
				{
					Unit.MergeAbility(abilities, designAbilities[index]);
				}
			}
		}
		if (this.unlockedSkillLevelBySkillName.Count > 0)
		{
			IDatabase<UnitSkill> database = Databases.GetDatabase<UnitSkill>(false);
			if (database != null)
			{
				foreach (KeyValuePair<StaticString, int> unlockedSkill in this.unlockedSkillLevelBySkillName)
				{
					UnitSkill unitSkill;
					if (!database.TryGetValue(unlockedSkill.Key, out unitSkill))
					{
						continue;
					}
					for (int level = 0; level <= unlockedSkill.Value; level++)
					{
						foreach (UnitAbilityReference unitAbilityReference in unitSkill.GetAbilitiesForLevel(level))
						{
							Unit.MergeAbility(abilities, unitAbilityReference);
						}
					}
				}
			}
		}
		for (int index = 0; index < this.unitAbilityReferenceCounts.Count; index++)
		{
			if (!this.unitAbilityReferenceCounts[index].Disabled)
			{
				Unit.MergeAbility(abilities, this.unitAbilityReferenceCounts[index].UnitAbilityReference);
			}
		}
		return abilities.ToArray();
	}

	/// <summary>
	/// A negative level matches any level of the named ability; otherwise the level must match.
	/// </summary>
	public bool CheckUnitAbility(StaticString unitAbilityName, int level = -1)
	{
		UnitAbilityReference[] abilities = this.GetAbilities();
		for (int index = 0; index < abilities.Length; index++)
		{
			if (abilities[index].Name == unitAbilityName && (level < 0 || abilities[index].Level == level))
			{
				return true;
			}
		}
		return false;
	}

	public StaticString[] GetUnitAbilityParameters(StaticString unitAbilityName)
	{
		UnitAbilityReference[] abilities = this.GetAbilities();
		for (int index = 0; index < abilities.Length; index++)
		{
			if (abilities[index].Name == unitAbilityName)
			{
				return abilities[index].Parameters;
			}
		}
		return null;
	}

	/// <summary>
	/// Finds which of the unit's abilities grants the battle action (at the ability's level or at
	/// any level); the name is empty and the level -1 when none does.
	/// </summary>
	public void FindUnitAbilityFromBattleActionName(StaticString battleActionName, out StaticString unitAbilityName, out int unitAbilityLevel)
	{
		unitAbilityName = StaticString.Empty;
		unitAbilityLevel = -1;
		IDatabase<UnitAbility> database = Databases.GetDatabase<UnitAbility>(false);
		if (database == null)
		{
			return;
		}
		UnitAbilityReference[] abilities = this.GetAbilities();
		for (int index = 0; index < abilities.Length; index++)
		{
			UnitAbility unitAbility;
			if (!database.TryGetValue(abilities[index].Name, out unitAbility))
			{
				continue;
			}
			int level = abilities[index].Level;
			bool found = unitAbility.BattleActionUnitReferences != null && unitAbility.BattleActionUnitReferences.Any((XmlNamedReference reference) => reference.Name == battleActionName);
			if (!found && unitAbility.AbilityLevels != null && level >= 0 && level < unitAbility.AbilityLevels.Length && unitAbility.AbilityLevels[level].BattleActionUnitReferences != null)
			{
				found = unitAbility.AbilityLevels[level].BattleActionUnitReferences.Any((XmlNamedReference reference) => reference.Name == battleActionName);
			}
			if (found)
			{
				unitAbilityName = abilities[index].Name;
				unitAbilityLevel = level;
				return;
			}
		}
	}

	/// <summary>
	/// Adds experience (scaled by the unit's gain modifier when asked), then levels the unit up as
	/// long as it holds enough for the next level.
	/// </summary>
	public void GainXp(float experience, bool silent, bool applyModifier)
	{
		if (experience <= 0f)
		{
			return;
		}
		if (applyModifier)
		{
			float modifier = this.GetPropertyValue(SimulationProperties.UnitExperienceGainModifier);
			if (modifier > 0f)
			{
				experience *= modifier;
			}
		}
		base.SetPropertyBaseValue(SimulationProperties.UnitExperience, this.GetPropertyBaseValue(SimulationProperties.UnitExperience) + experience);
		base.SetPropertyBaseValue(SimulationProperties.UnitAccumulatedExperience, this.GetPropertyBaseValue(SimulationProperties.UnitAccumulatedExperience) + experience);
		this.Refresh(silent);
		UnitRank unitRank = this.CurrentUnitRank;
		StaticString levelProperty = (unitRank != null && !StaticString.IsNullOrEmpty(unitRank.LevelPropertyName)) ? unitRank.LevelPropertyName : SimulationProperties.Level;
		float nextLevelExperience = this.GetPropertyValue(SimulationProperties.UnitNextLevelExperience);
		while (nextLevelExperience > 0f && this.GetPropertyBaseValue(SimulationProperties.UnitExperience) >= nextLevelExperience)
		{
			if (unitRank != null && unitRank.MaximumLevel >= 0 && this.Level >= unitRank.MaximumLevel)
			{
				break;
			}
			base.SetPropertyBaseValue(SimulationProperties.UnitExperience, this.GetPropertyBaseValue(SimulationProperties.UnitExperience) - nextLevelExperience);
			base.SetPropertyBaseValue(levelProperty, this.GetPropertyBaseValue(levelProperty) + 1f);
			if (unitRank != null && !StaticString.IsNullOrEmpty(unitRank.LevelUpDescriptor))
			{
				IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
				SimulationDescriptor descriptor;
				if (database != null && database.TryGetValue(unitRank.LevelUpDescriptor, out descriptor))
				{
					base.AddDescriptor(descriptor, true);
				}
			}
			this.Refresh(silent);
			nextLevelExperience = this.GetPropertyValue(SimulationProperties.UnitNextLevelExperience);
		}
	}

	/// <summary>
	/// A new unit starts with the experience its design rewards at creation.
	/// </summary>
	public void UpdateExperienceReward(Cyrotor.Unity.Game.Empire empire)
	{
		if (this.unitDesign == null)
		{
			return;
		}
		float reward = Math.Max(0f, this.unitDesign.ExperienceReward);
		base.SetPropertyBaseValue(SimulationProperties.UnitExperienceRewardAtCreation, reward);
		float accumulated = this.GetPropertyBaseValue(SimulationProperties.UnitAccumulatedExperience);
		if (reward > accumulated)
		{
			this.GainXp(reward - accumulated, true, false);
		}
	}

	public bool HasEnoughActionPointLeft(int cost)
	{
		float maximum = this.GetPropertyValue(SimulationProperties.MaximumNumberOfActionPoints);
		float spent = this.GetPropertyValue(SimulationProperties.ActionPointsSpent);
		return maximum - spent >= cost;
	}

	public bool IsHero()
	{
		return this.unitDesign is UnitProfile && ((UnitProfile)this.unitDesign).IsHero;
	}

	public bool IsWounded()
	{
		return this.GetPropertyValue(SimulationProperties.Health) < this.GetPropertyValue(SimulationProperties.MaximumHealth);
	}

	public bool IsShifter()
	{
		return base.SimulationObject != null && base.SimulationObject.Tags.Contains(Unit.TagShifter);
	}

	/// <summary>
	/// A shifter is in its season's form when its shifting form matches the season (1 in winter,
	/// 0 otherwise).
	/// </summary>
	public bool IsInCurrentSeasonForm()
	{
		if (!this.IsShifter())
		{
			return false;
		}
		float expected = SimulationGlobal.GlobalTagsContains(Season.ReadOnlyWinter) ? 1f : 0f;
		return Math.Abs(this.GetPropertyValue(SimulationProperties.ShiftingForm) - expected) < 0.5f;
	}

	/// <summary>
	/// Puts a shifter in the form of the current season.
	/// </summary>
	public void UpdateShiftingForm()
	{
		if (!this.IsShifter())
		{
			return;
		}
		this.SetShiftingForm(SimulationGlobal.GlobalTagsContains(Season.ReadOnlyWinter));
	}

	/// <summary>
	/// Puts a shifter in its winter form, or in its usual one.
	/// </summary>
	public void SetShiftingForm(bool winterForm)
	{
		if (!this.IsShifter())
		{
			return;
		}
		base.SetPropertyBaseValue(SimulationProperties.ShiftingForm, winterForm ? 1f : 0f);
		if (winterForm)
		{
			base.SimulationObject.Tags.AddTag(Unit.TagWinterForm);
		}
		else
		{
			base.SimulationObject.Tags.RemoveTag(Unit.TagWinterForm);
		}
		this.Refresh(false);
	}

	public bool IsImmolableUnit()
	{
		return base.SimulationObject != null && base.SimulationObject.Tags.Contains(Unit.TagImmolable);
	}

	public bool IsAlreadyImmolated()
	{
		return base.SimulationObject != null && base.SimulationObject.Tags.Contains(Unit.TagImmolated);
	}

	/// <summary>
	/// Embarks (on water) or disembarks the unit; a seafaring unit is never embarked.
	/// </summary>
	public void SwitchToEmbarkedUnit(bool embarked)
	{
		if (base.SimulationObject == null)
		{
			return;
		}
		if (embarked && !base.SimulationObject.Tags.Contains(DownloadableContent16.SeafaringUnit))
		{
			base.SimulationObject.Tags.AddTag(Unit.TagEmbarked);
		}
		else
		{
			base.SimulationObject.Tags.RemoveTag(Unit.TagEmbarked);
		}
		this.Refresh(false);
	}

	public PathfindingContext GenerateContext()
	{
		Empire empire = (this.Garrison != null) ? this.Garrison.Empire : null;
		if (this.pathfindingContext == null || this.pathfindingContext.Empire != empire)
		{
			this.pathfindingContext = new PathfindingContext(this.GUID, empire, this);
		}
		else
		{
			this.pathfindingContext.RefreshMovementCapacity(this);
		}
		this.pathfindingContext.RefreshProperties(base.GetPropertyValue(SimulationProperties.MovementRatio), base.GetPropertyValue(SimulationProperties.MaximumMovement), false, false, base.GetPropertyValue(SimulationProperties.MaximumMovementOnLand), base.GetPropertyValue(SimulationProperties.MaximumMovementOnWater));
		return this.pathfindingContext;
	}

	public int GetSkillLevel(StaticString skillName)
	{
		int level;
		if (this.unlockedSkillLevelBySkillName.TryGetValue(skillName, out level))
		{
			return level;
		}
		return -1;
	}

	public bool IsSkillUnlocked(StaticString skillName)
	{
		return this.unlockedSkillLevelBySkillName.ContainsKey(skillName);
	}

	/// <summary>
	/// Unlocks the skill at the level (a level below the current one is ignored), adds the skill
	/// level's descriptors and counts the skill point spent.
	/// </summary>
	public void UnlockSkill(StaticString skillName, int level)
	{
		int currentLevel = this.GetSkillLevel(skillName);
		if (level <= currentLevel)
		{
			return;
		}
		this.unlockedSkillLevelBySkillName[skillName] = level;
		IDatabase<UnitSkill> database = Databases.GetDatabase<UnitSkill>(false);
		UnitSkill unitSkill;
		if (database != null && database.TryGetValue(skillName, out unitSkill))
		{
			for (int index = currentLevel + 1; index <= level; index++)
			{
				foreach (SimulationDescriptor descriptor in unitSkill.GetDescriptorsForLevel(index))
				{
					base.AddDescriptor(descriptor, true);
				}
			}
		}
		base.SetPropertyBaseValue(SimulationProperties.SkillPointsSpent, this.GetPropertyBaseValue(SimulationProperties.SkillPointsSpent) + (level - currentLevel));
		this.Refresh(false);
		this.OnUnitSkillChange(skillName, level);
	}

	/// <summary>
	/// Brings the skill back to the level (below 0 the skill is locked again), removing the
	/// descriptors of the levels given back and their skill points.
	/// </summary>
	public void RevertSkillAtLevel(StaticString skillName, int level)
	{
		int currentLevel = this.GetSkillLevel(skillName);
		if (currentLevel < 0 || level >= currentLevel)
		{
			return;
		}
		IDatabase<UnitSkill> database = Databases.GetDatabase<UnitSkill>(false);
		UnitSkill unitSkill;
		if (database != null && database.TryGetValue(skillName, out unitSkill))
		{
			for (int index = currentLevel; index > level && index >= 0; index--)
			{
				foreach (SimulationDescriptor descriptor in unitSkill.GetDescriptorsForLevel(index))
				{
					base.RemoveDescriptor(descriptor);
				}
			}
		}
		if (level < 0)
		{
			this.unlockedSkillLevelBySkillName.Remove(skillName);
		}
		else
		{
			this.unlockedSkillLevelBySkillName[skillName] = level;
		}
		base.SetPropertyBaseValue(SimulationProperties.SkillPointsSpent, Math.Max(0f, this.GetPropertyBaseValue(SimulationProperties.SkillPointsSpent) - (currentLevel - Math.Max(level, -1))));
		this.Refresh(false);
		this.OnUnitSkillChange(skillName, level);
	}

	public void CopySkillsFrom(Unit unit)
	{
		foreach (KeyValuePair<StaticString, int> unlockedSkill in unit.unlockedSkillLevelBySkillName)
		{
			this.UnlockSkill(unlockedSkill.Key, unlockedSkill.Value);
		}
	}

	public void CopyRanksFrom(Unit unit)
	{
		UnitRank unitRank = unit.CurrentUnitRank;
		StaticString levelProperty = (unitRank != null && !StaticString.IsNullOrEmpty(unitRank.LevelPropertyName)) ? unitRank.LevelPropertyName : SimulationProperties.Level;
		base.SetPropertyBaseValue(levelProperty, unit.GetPropertyBaseValue(levelProperty));
		base.SetPropertyBaseValue(SimulationProperties.UnitExperience, unit.GetPropertyBaseValue(SimulationProperties.UnitExperience));
		base.SetPropertyBaseValue(SimulationProperties.UnitAccumulatedExperience, unit.GetPropertyBaseValue(SimulationProperties.UnitAccumulatedExperience));
	}

	/// <summary>
	/// Copies the state that is saved with a unit (health, experience, action points spent...).
	/// </summary>
	public void CopySerializablePropertiesFrom(Unit unit)
	{
		StaticString[] properties = new StaticString[]
		{
			SimulationProperties.Health,
			SimulationProperties.UnitExperience,
			SimulationProperties.UnitAccumulatedExperience,
			SimulationProperties.ActionPointsSpent,
			SimulationProperties.SkillPointsSpent,
			SimulationProperties.ShiftingForm
		};
		for (int index = 0; index < properties.Length; index++)
		{
			base.SetPropertyBaseValue(properties[index], unit.GetPropertyBaseValue(properties[index]));
		}
		this.AppliedBoosts.Clear();
		this.AppliedBoosts.AddRange(unit.AppliedBoosts);
	}

	public void NotifyWorldTerrainDamageReceived()
	{
		if (this.WorldTerrainDamageReceived != null)
		{
			this.WorldTerrainDamageReceived(this, EventArgs.Empty);
		}
	}

	public override void ReadXml(XmlReader reader)
	{
		this.guid = (GameEntityGUID)reader.GetAttribute<ulong>("GUID");
		string unitDesignName = reader.GetAttribute("UnitDesignName");
		base.ReadXml(reader);
		int count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("UnlockedSkills");
		this.unlockedSkillLevelBySkillName.Clear();
		for (int index = 0; index < count; index++)
		{
			StaticString skillName = reader.GetAttribute("Name");
			int level = reader.GetAttribute<int>("Level");
			reader.Skip();
			this.unlockedSkillLevelBySkillName[skillName] = level;
		}
		reader.ReadEndElement("UnlockedSkills");
		count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("AppliedBoosts");
		this.AppliedBoosts.Clear();
		for (int index = 0; index < count; index++)
		{
			this.AppliedBoosts.Add(reader.ReadElementString("BoostName"));
		}
		reader.ReadEndElement("AppliedBoosts");
		if (!string.IsNullOrEmpty(unitDesignName) && this.unitDesign == null)
		{
			IDatabase<UnitDesign> database = Databases.GetDatabase<UnitDesign>(false);
			UnitDesign design;
			if (database != null && database.TryGetValue(unitDesignName, out design))
			{
				this.unitDesign = design;
			}
		}
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<ulong>("GUID", (ulong)this.GUID);
		if (this.unitDesign != null)
		{
			writer.WriteAttributeString("UnitDesignName", (string)this.unitDesign.Name);
		}
		base.WriteXml(writer);
		writer.WriteStartElement("UnlockedSkills");
		writer.WriteAttributeString<int>("Count", this.unlockedSkillLevelBySkillName.Count);
		foreach (KeyValuePair<StaticString, int> unlockedSkill in this.unlockedSkillLevelBySkillName)
		{
			writer.WriteStartElement("Skill");
			writer.WriteAttributeString("Name", (string)unlockedSkill.Key);
			writer.WriteAttributeString<int>("Level", unlockedSkill.Value);
			writer.WriteEndElement();
		}
		writer.WriteEndElement();
		writer.WriteStartElement("AppliedBoosts");
		writer.WriteAttributeString<int>("Count", this.AppliedBoosts.Count);
		for (int index = 0; index < this.AppliedBoosts.Count; index++)
		{
			writer.WriteElementString("BoostName", (string)this.AppliedBoosts[index]);
		}
		writer.WriteEndElement();
	}

	public override string ToString()
	{
		return string.Format("{0} ({1})", base.Name, (this.unitDesign != null) ? this.unitDesign.Name : StaticString.Empty);
	}

	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);
		this.Garrison = null;
		this.pathfindingContext = null;
		this.unitAbilityReferenceCounts.Clear();
	}

	protected virtual void OnUnitSkillChange(StaticString skillName, int level)
	{
		if (this.UnitSkillChange != null)
		{
			this.UnitSkillChange(this, new UnitSkillChangeEventArgs(skillName, level));
		}
	}

	private static void MergeAbility(List<UnitAbilityReference> abilities, UnitAbilityReference unitAbilityReference)
	{
		int index = abilities.FindIndex((UnitAbilityReference match) => match.Name == unitAbilityReference.Name);
		if (index < 0)
		{
			abilities.Add(unitAbilityReference);
		}
		else if (abilities[index].Level < unitAbilityReference.Level)
		{
			abilities[index] = unitAbilityReference;
		}
	}

	private void UnitRetrofit()
	{
		if (this.UnitRetrofited != null)
		{
			this.UnitRetrofited(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// An ability added to a unit at run time, with the number of sources that added it; a disabled
	/// one is kept but not granted.
	/// </summary>
	public class UnitAbilityReferenceCount
	{
		public UnitAbilityReferenceCount(UnitAbilityReference unitAbilityReference)
		{
			this.UnitAbilityReference = unitAbilityReference;
		}

		public UnitAbilityReference UnitAbilityReference { get; private set; }

		public int Count { get; set; }

		public bool Disabled { get; set; }
	}
}
