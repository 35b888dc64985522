/*
 * Defines a unit skill as a list of levels plus groups of prerequisite names read from XML. Each
 * UnitSkillPrerequisite element is one group whose names are separated by '|'. The setter splits
 * and trims them, and the getter joins them back. The level accessors yield the abilities,
 * descriptors or parent descriptor references of one level, and yield nothing for an out-of-range
 * index or a missing array.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;

public class UnitSkill : ConstructibleElement, ILevelDescriptorEffectProvider
{
	[XmlElement(Type = typeof(UnitSkillLevel), ElementName = "UnitSkillLevel")]
	public UnitSkillLevel[] UnitSkillLevels { get; set; }

	[XmlIgnore]
	public List<StaticString[]> UnitSkillPrerequisites { get; set; }

	[XmlElement(ElementName = "UnitSkillPrerequisite")]
	public string[] XmlSerializableUnitSkillPrerequisites
	{
		get
		{
			if (UnitSkillPrerequisites == null)
			{
				return null;
			}
			// A single builder is reused across groups and reset by setting Length to 0.
			StringBuilder stringBuilder = new StringBuilder();
			string[] array = new string[UnitSkillPrerequisites.Count];
			for (int i = 0; i < UnitSkillPrerequisites.Count; i++)
			{
				// Groups with zero or one name skip the builder; {"A", "B"} becomes "A|B".
				if (UnitSkillPrerequisites[i].Length == 0)
				{
					array[i] = string.Empty;
					continue;
				}
				if (UnitSkillPrerequisites[i].Length == 1)
				{
					array[i] = UnitSkillPrerequisites[i][0];
					continue;
				}
				stringBuilder.Length = 0;
				for (int j = 0; j < UnitSkillPrerequisites[i].Length; j++)
				{
					if (j > 0)
					{
						stringBuilder.Append('|');
					}
					stringBuilder.Append(UnitSkillPrerequisites[i][j]);
				}
				array[i] = stringBuilder.ToString();
			}
			return array;
		}
		set
		{
			// Clear relies on the constructor having created the list, and each call replaces all
			// groups. The element " A | B " becomes {"A", "B"} after splitting and trimming.
			UnitSkillPrerequisites.Clear();
			if (value != null)
			{
				for (int i = 0; i < value.Length; i++)
				{
					string[] array = value[i].Split('|');
					UnitSkillPrerequisites.Add(Array.ConvertAll<string, StaticString>(array, (string match) => match.Trim()));
				}
			}
		}
	}

	public int LevelCount
	{
		get
		{
			if (UnitSkillLevels == null)
			{
				return 0;
			}
			return UnitSkillLevels.Length;
		}
	}

	public UnitSkill()
	{
		UnitSkillPrerequisites = new List<StaticString[]>();
		DefaultClass = UnitDesign.ReadOnlyDefaultClass;
	}

	public IEnumerable<UnitAbilityReference> GetAbilitiesForLevel(int levelIndex)
	{
		// Iterator: these checks run on the first enumeration, not at the call. Any index outside
		// 0 to LevelCount - 1 gives an empty sequence.
		if (UnitSkillLevels == null || UnitSkillLevels.Length <= levelIndex || levelIndex < 0 || UnitSkillLevels[levelIndex].UnitAbilities == null)
		{
			yield break;
		}
		for (int i = 0; i < UnitSkillLevels[levelIndex].UnitAbilities.Length; i++)
		{
			yield return UnitSkillLevels[levelIndex].UnitAbilities[i];
		}
	}

	public IEnumerable<SimulationDescriptor> GetDescriptorsForLevel(int levelIndex)
	{
		// Reading SimulationDescriptors resolves the level's references on first use, so the first
		// enumeration can query the descriptor database and can yield null entries.
		if (UnitSkillLevels == null || UnitSkillLevels.Length <= levelIndex || levelIndex < 0 || UnitSkillLevels[levelIndex].SimulationDescriptors == null)
		{
			yield break;
		}
		for (int i = 0; i < UnitSkillLevels[levelIndex].SimulationDescriptors.Length; i++)
		{
			yield return UnitSkillLevels[levelIndex].SimulationDescriptors[i];
		}
	}

	public IEnumerable<ParentSimulationDescriptorReference> GetParentDescriptorsForLevel(int levelIndex)
	{
		if (UnitSkillLevels == null || UnitSkillLevels.Length <= levelIndex || levelIndex < 0 || UnitSkillLevels[levelIndex].ParentSimulationDescriptors == null)
		{
			yield break;
		}
		for (int i = 0; i < UnitSkillLevels[levelIndex].ParentSimulationDescriptors.Length; i++)
		{
			yield return UnitSkillLevels[levelIndex].ParentSimulationDescriptors[i];
		}
	}
}
