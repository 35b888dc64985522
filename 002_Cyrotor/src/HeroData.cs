using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// What the AI knows of a hero's bent: for each assignation type, the share of the hero's skill
/// levels that serve it (a skill serves the type its sub-category names), the type it leans to
/// most, and how strongly.
/// </summary>
public class HeroData
{
	public HeroData()
	{
		this.ChosenSpecialty = -1;
	}

	/// <summary>
	/// The hero's fitness for each assignation type (indexed by AIHeroAssignationType), between 0
	/// and 1, summing to 1 once the hero has a skill that serves a type.
	/// </summary>
	public float[] CurrentSpecialtyFitness { get; private set; }

	/// <summary>
	/// The assignation type the hero is fittest for; -1 while no skill of the hero serves one.
	/// </summary>
	public int ChosenSpecialty { get; private set; }

	/// <summary>
	/// How much the hero wants its own specialty: its fitness for it.
	/// </summary>
	public float WantMySpecialtyScore { get; private set; }

	public void Initialize(Unit hero)
	{
		this.CurrentSpecialtyFitness = new float[AILayer_HeroAssignation.HeroAssignationTypeNames.Length];
		this.ChosenSpecialty = -1;
		this.WantMySpecialtyScore = 0f;
	}

	/// <summary>
	/// Reckons the fitness again from the hero's skills: each unlocked skill counts its level plus
	/// one for the type its sub-category names. The fittest type becomes the chosen specialty; on
	/// a tie the one chosen before stays.
	/// </summary>
	public void Update(Unit hero)
	{
		string[] typeNames = AILayer_HeroAssignation.HeroAssignationTypeNames;
		if (this.CurrentSpecialtyFitness == null || this.CurrentSpecialtyFitness.Length != typeNames.Length)
		{
			this.CurrentSpecialtyFitness = new float[typeNames.Length];
		}
		for (int index = 0; index < this.CurrentSpecialtyFitness.Length; index++)
		{
			this.CurrentSpecialtyFitness[index] = 0f;
		}
		if (hero == null)
		{
			return;
		}
		float total = 0f;
		IDatabase<UnitSkill> unitSkillDatabase = Databases.GetDatabase<UnitSkill>(false);
		if (unitSkillDatabase != null)
		{
			foreach (KeyValuePair<StaticString, int> unlockedSkill in hero.UnlockedSkillLevelBySkillName)
			{
				UnitSkill unitSkill;
				if (!unitSkillDatabase.TryGetValue(unlockedSkill.Key, out unitSkill) || StaticString.IsNullOrEmpty(unitSkill.SubCategory))
				{
					continue;
				}
				int typeIndex = System.Array.IndexOf(typeNames, unitSkill.SubCategory.ToString());
				if (typeIndex < 0)
				{
					continue;
				}
				float points = unlockedSkill.Value + 1;
				this.CurrentSpecialtyFitness[typeIndex] += points;
				total += points;
			}
		}
		if (total <= 0f)
		{
			this.ChosenSpecialty = -1;
			this.WantMySpecialtyScore = 0f;
			return;
		}
		for (int index = 0; index < this.CurrentSpecialtyFitness.Length; index++)
		{
			this.CurrentSpecialtyFitness[index] /= total;
		}
		int bestIndex = this.ChosenSpecialty;
		for (int index = 0; index < this.CurrentSpecialtyFitness.Length; index++)
		{
			if (bestIndex < 0 || bestIndex >= this.CurrentSpecialtyFitness.Length || this.CurrentSpecialtyFitness[index] > this.CurrentSpecialtyFitness[bestIndex])
			{
				bestIndex = index;
			}
		}
		this.ChosenSpecialty = bestIndex;
		this.WantMySpecialtyScore = this.CurrentSpecialtyFitness[bestIndex];
	}
}
