/*
 * Holds a copy of one unit's identity, design, rank and property values as plain public fields.
 * Helpers read one property, derive the level and hero status, and format the identity fields as
 * log text.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using UnityEngine;

public class UnitSnapShot
{
	public bool Embarked { get; set; }

	/// <summary>
	/// Throws when the name or the Properties dictionary is null. A name missing from the
	/// dictionary yields 0, the default that TryGetValue leaves.
	/// </summary>
	public float GetPropertyValue(StaticString propertyName)
	{
		if (propertyName == null)
		{
			throw new ArgumentNullException("Name");
		}

		if (this.Properties == null)
		{
			throw new ArgumentNullException("Properties");
		}

		float result;
		this.Properties.TryGetValue(propertyName, out result);
		return result;
	}

	public int GetLevel()
	{
		// The Level property is rounded to the nearest integer, so 3.6 gives 4.
		return Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.Level));
	}

	public bool IsHero()
	{
		// Hero status depends only on the rank name.
		return this.RankName == "UnitRankHero";
	}

	/// <summary>
	/// Builds indented multi-line text of the identity, design and rank fields, opening with two
	/// blank lines.
	/// </summary>
	public string LogWholeSnapshot()
	{
		string text = "\n\n   UnitSnapShot";
		text = text + "\n   UnitGUID = " + this.UnitGUID;
		text = text + "\n   IsReinforcement = " + this.IsReinforcement;
		text = text + "\n   UnitDesignDefinitionName = " + this.UnitDesignDefinitionName;
		text = text + "\n   UnitDesignModel = " + this.UnitDesignModel;
		text = text + "\n   UnitDesignModelRevision = " + this.UnitDesignModelRevision;

		string str = text;
		text = str + "\n\n   Rank " + this.RankName + " level " + this.RankLevel;

		text = text + "\n\n   Properties:";
		return text;
	}

	public ContenderSnapShot ContenderSnapShot;

	public GameEntityGUID UnitGUID;

	public GameEntityGUID GarrisonGUID;

	public Dictionary<StaticString, float> Properties;

	public StaticString RankName;

	public StaticString UnitDesignDefinitionName;

	public uint UnitDesignModel;

	public uint UnitDesignModelRevision;

	public int RankLevel;

	public bool IsReinforcement;

	public int EmpireIndex;

	public UnitAbilityReference[] ValidUnitAbilitiesReferences;

	public StaticString MirageDefinitionName;
}
