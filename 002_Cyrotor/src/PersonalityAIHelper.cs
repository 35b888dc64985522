/*
 * Keeps one Personality per empire, indexed by empire index, and lets AI code tune values through
 * it. Initialize builds the array from the game's empires and binds the random number service.
 * Personality definitions are then added or removed by reference, or picked at random by weight.
 * GetValue and the GetRegistryValue overloads pass a base value through the empire's per-path
 * multipliers, with a combining rule set by the value's type. Personalities are saved to XML, and
 * once a save has been loaded the random pick is skipped so the restored ones stand.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;

public class PersonalityAIHelper : AIHelper, IPersonalityAIHelper, IXmlSerializable, IService
{
	private IDatabase<AIPersonalityDefinition> aiPersonalityDatabase;

	private IDatabase<AIRandomPersonalityDescriptor> aiRandomPersonalityDescriptorDatabase;

	private List<AIRandomPersonalityDescriptor> randomPersonalityDescriptorsCache = new List<AIRandomPersonalityDescriptor>();

	/// <summary>
	/// Set by ReadXml when a version 2 or later save is read; from then on AddRandomPersonality
	/// returns without changes.
	/// </summary>
	private bool isPersonalitiesLoadedFromSave;

	/// <summary>
	/// Slot i belongs to game.Empires[i]; Initialize fills every slot, so it must run before
	/// ReadXml or any lookup.
	/// </summary>
	private Personality[] personalitiesByEmpireIndex;

	private IRandomNumberGeneratorAIHelper randomNumberGeneratorAIHelper;

	public override void ReadXml(XmlReader reader)
	{
		Diagnostics.Assert(reader != null);
		int version = reader.ReadVersionAttribute();
		base.ReadXml(reader);
		// Saves older than version 2 carry no personalities, so the array keeps the fresh ones
		// made by Initialize.
		if (version >= 2)
		{
			int personalityCount = reader.GetAttribute<int>("Count");
			reader.ReadStartElement("Personalities");
			Diagnostics.Assert(this.personalitiesByEmpireIndex != null);
			for (int i = 0; i < personalityCount; i++)
			{
				Personality personality = new Personality(null);
				reader.ReadElementSerializable<Personality>(ref personality);
				Diagnostics.Assert(personality != null);
				// Entries with no empire are read but dropped; the others overwrite the slot at
				// their empire's index.
				if (personality.Empire != null)
				{
					this.personalitiesByEmpireIndex[personality.Empire.Index] = personality;
				}
			}
			reader.ReadEndElement("Personalities");
			this.isPersonalitiesLoadedFromSave = true;
		}
	}

	public override void WriteXml(XmlWriter writer)
	{
		Diagnostics.Assert(writer != null);
		int version = writer.WriteVersionAttribute(2);
		base.WriteXml(writer);
		if (version >= 2)
		{
			writer.WriteStartElement("Personalities");
			Diagnostics.Assert(this.personalitiesByEmpireIndex != null);
			// Count is the full array length, which is the number of elements ReadXml then loops
			// over.
			writer.WriteAttributeString<int>("Count", this.personalitiesByEmpireIndex.Length);
			for (int i = 0; i < this.personalitiesByEmpireIndex.Length; i++)
			{
				IXmlSerializable personality = this.personalitiesByEmpireIndex[i];
				writer.WriteElementSerializable<IXmlSerializable>(ref personality);
			}
			writer.WriteEndElement();
		}
	}

	public void AddPersonality(Empire empire, StaticString personalityDefinitionReference)
	{
		if (empire == null)
		{
			throw new ArgumentNullException("empire");
		}
		Diagnostics.Assert(this.personalitiesByEmpireIndex != null && this.personalitiesByEmpireIndex.Length > empire.Index);
		AIPersonalityDefinition personalityDefinition;
		// An unknown reference is logged and ignored rather than thrown, leaving the personality
		// unchanged.
		if (!this.aiPersonalityDatabase.TryGetValue(personalityDefinitionReference, out personalityDefinition))
		{
			Diagnostics.LogWarning("Can't retrieve the personality definition {0}.", new object[]
			{
				personalityDefinitionReference
			});
			return;
		}
		Personality personality = this.personalitiesByEmpireIndex[empire.Index];
		Diagnostics.Assert(personality != null);
		personality.AddPersonality(personalityDefinition);
	}

	public void AddRandomPersonality(Empire empire)
	{
		if (empire == null)
		{
			throw new ArgumentNullException("empire");
		}
		// A personality restored from a save is kept as it is, with no random pick added on top.
		if (this.isPersonalitiesLoadedFromSave)
		{
			return;
		}
		Diagnostics.Assert(this.randomPersonalityDescriptorsCache != null);
		// The cache is shared scratch space, cleared on each call, that collects the eligible
		// descriptors in database order.
		this.randomPersonalityDescriptorsCache.Clear();
		Diagnostics.Assert(this.personalitiesByEmpireIndex != null);
		Personality personality = this.personalitiesByEmpireIndex[empire.Index];
		Diagnostics.Assert(personality != null);
		float totalWeight = 0f;
		Diagnostics.Assert(this.aiRandomPersonalityDescriptorDatabase != null);
		using (IEnumerator<AIRandomPersonalityDescriptor> enumerator = this.aiRandomPersonalityDescriptorDatabase.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				AIRandomPersonalityDescriptor descriptor = enumerator.Current;
				Diagnostics.Assert(descriptor != null);
				// A descriptor is eligible only if every simulation prerequisite passes on the
				// empire and then every personality prerequisite passes on its current
				// personality; a null array counts as no conditions.
				bool isEligible = true;
				if (descriptor.Prerequisites != null)
				{
					for (int i = 0; i < descriptor.Prerequisites.Length; i++)
					{
						Prerequisite prerequisite = descriptor.Prerequisites[i];
						Diagnostics.Assert(prerequisite != null);
						if (!prerequisite.Check(empire.SimulationObject))
						{
							isEligible = false;
							break;
						}
					}
				}
				if (isEligible)
				{
					if (descriptor.PersonalityPrerequisites != null)
					{
						for (int j = 0; j < descriptor.PersonalityPrerequisites.Length; j++)
						{
							PersonalityPrerequisite personalityPrerequisite = descriptor.PersonalityPrerequisites[j];
							Diagnostics.Assert(personalityPrerequisite != null);
							if (!personalityPrerequisite.Check(personality))
							{
								isEligible = false;
								break;
							}
						}
					}
					if (isEligible)
					{
						totalWeight += descriptor.Weight;
						this.randomPersonalityDescriptorsCache.Add(descriptor);
					}
				}
			}
		}
		Diagnostics.Assert(this.randomNumberGeneratorAIHelper != null);
		// Weighted pick: the roll walks the eligible list and subtracts each weight it passes.
		// With weights 2 and 3 and a roll of 2.5, the first is skipped leaving 0.5, so the second
		// is chosen; a roll of exactly 2 picks the first. If nothing is eligible, the loop does
		// nothing.
		float roll = this.randomNumberGeneratorAIHelper.Range(0f, totalWeight);
		for (int k = 0; k < this.randomPersonalityDescriptorsCache.Count; k++)
		{
			AIRandomPersonalityDescriptor candidateDescriptor = this.randomPersonalityDescriptorsCache[k];
			Diagnostics.Assert(candidateDescriptor != null);
			if (roll > candidateDescriptor.Weight)
			{
				roll -= candidateDescriptor.Weight;
			}
			else
			{
				// Every reference of the chosen descriptor goes through AddPersonality, so unknown
				// references are only logged.
				if (candidateDescriptor.PersonalityReferences != null)
				{
					for (int l = 0; l < candidateDescriptor.PersonalityReferences.Length; l++)
					{
						StaticString personalityDefinitionReference = candidateDescriptor.PersonalityReferences[l];
						this.AddPersonality(empire, personalityDefinitionReference);
					}
				}
				break;
			}
		}
	}

	public Personality GetPersonality(Empire empire)
	{
		if (empire == null)
		{
			throw new ArgumentNullException("empire");
		}
		Diagnostics.Assert(this.personalitiesByEmpireIndex != null);
		// An empire index past the array returns null instead of failing, unlike GetValue and
		// AddPersonality.
		if (this.personalitiesByEmpireIndex.Length <= empire.Index)
		{
			return null;
		}
		return this.personalitiesByEmpireIndex[empire.Index];
	}

	public object GetRegistryValue(Type valueType, Empire empire, string regitryPath, object defaultValue = null)
	{
		// The registry path serves twice, once to read the raw registry string and once as the key
		// for the personality's modifier.
		object baseValue = defaultValue;
		string registryString = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue(regitryPath);
		// A null or empty registry string keeps defaultValue; otherwise the string is converted to
		// valueType with invariant culture, so a decimal point is always a dot.
		if (!string.IsNullOrEmpty(registryString))
		{
			baseValue = Convert.ChangeType(registryString, valueType, System.Globalization.CultureInfo.InvariantCulture);
		}
		return this.GetValue<object>(empire, regitryPath, baseValue);
	}

	public T GetRegistryValue<T>(Empire empire, string regitryPath, T defaultValue = default(T))
	{
		T registryValue = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<T>(regitryPath, defaultValue);
		return this.GetValue<T>(empire, regitryPath, registryValue);
	}

	public T GetValue<T>(Empire empire, string path, T baseValue)
	{
		if (empire == null)
		{
			throw new ArgumentNullException("empire");
		}
		Diagnostics.Assert(this.personalitiesByEmpireIndex != null && this.personalitiesByEmpireIndex.Length > empire.Index);
		Personality personality = this.personalitiesByEmpireIndex[empire.Index];
		Diagnostics.Assert(personality != null);
		T modifiedValue = baseValue;
		// The branch is chosen from the runtime type of baseValue, so the object overload still
		// reaches the right modifier for a boxed value; null or any other type comes back
		// unchanged.
		if (baseValue is float)
		{
			modifiedValue = (T)((object)this.ApplyModifier(personality, (float)((object)modifiedValue), path));
		}
		else if (baseValue is int)
		{
			modifiedValue = (T)((object)this.ApplyModifier(personality, (int)((object)modifiedValue), path));
		}
		else if (baseValue is bool)
		{
			modifiedValue = (T)((object)this.ApplyModifier(personality, (bool)((object)modifiedValue), path));
		}
		else if (baseValue is string)
		{
			modifiedValue = (T)((object)this.ApplyModifier(personality, (string)((object)modifiedValue), path));
		}
		return modifiedValue;
	}

	public override IEnumerator Initialize(IServiceContainer serviceContainer, Game game)
	{
		yield return base.Initialize(serviceContainer, game);
		// Bound here because AddRandomPersonality asserts this service is present.
		yield return this.BindService<IRandomNumberGeneratorAIHelper>(serviceContainer, delegate(IRandomNumberGeneratorAIHelper service)
		{
			this.randomNumberGeneratorAIHelper = service;
		});
		this.aiPersonalityDatabase = Databases.GetDatabase<AIPersonalityDefinition>(false);
		this.aiRandomPersonalityDescriptorDatabase = Databases.GetDatabase<AIRandomPersonalityDescriptor>(false);
		this.personalitiesByEmpireIndex = new Personality[game.Empires.Length];
		for (int i = 0; i < this.personalitiesByEmpireIndex.Length; i++)
		{
			this.personalitiesByEmpireIndex[i] = new Personality(game.Empires[i]);
		}
		// Registered only after every per-empire slot has been filled.
		serviceContainer.AddService<IPersonalityAIHelper>(this);
		yield break;
	}

	public override void Release()
	{
		Diagnostics.Assert(this.personalitiesByEmpireIndex != null);
		for (int i = 0; i < this.personalitiesByEmpireIndex.Length; i++)
		{
			Diagnostics.Assert(this.personalitiesByEmpireIndex[i] != null);
			this.personalitiesByEmpireIndex[i].Release();
		}
		this.personalitiesByEmpireIndex = null;
		this.aiPersonalityDatabase = null;
		base.Release();
	}

	public void RemovePersonality(Empire empire, StaticString personalityDefinitionReference)
	{
		if (empire == null)
		{
			throw new ArgumentNullException("empire");
		}
		Diagnostics.Assert(this.personalitiesByEmpireIndex != null && this.personalitiesByEmpireIndex.Length > empire.Index);
		AIPersonalityDefinition personalityDefinition;
		if (!this.aiPersonalityDatabase.TryGetValue(personalityDefinitionReference, out personalityDefinition))
		{
			Diagnostics.LogWarning("Can't retrieve the personality definition {0}.", new object[]
			{
				personalityDefinitionReference
			});
			return;
		}
		Personality personality = this.personalitiesByEmpireIndex[empire.Index];
		Diagnostics.Assert(personality != null);
		personality.RemovePersonality(personalityDefinition);
	}

	/// <summary>
	/// A float is multiplied by the stored factor for the path; with no entry it is returned as is.
	/// </summary>
	private float ApplyModifier(Personality personality, float value, StaticString path)
	{
		if (personality.Multipliers.ContainsKey(path))
		{
			Diagnostics.Assert(personality.Multipliers[path] is float);
			value *= (float)personality.Multipliers[path];
		}
		return value;
	}

	private int ApplyModifier(Personality personality, int value, StaticString path)
	{
		if (personality.Multipliers.ContainsKey(path))
		{
			Diagnostics.Assert(personality.Multipliers[path] is float);
			// The product is rounded to the nearest int, so 4 with a factor of 1.3 gives 5.2 and
			// returns 5.
			value = UnityEngine.Mathf.RoundToInt(value * (float)personality.Multipliers[path]);
		}
		return value;
	}

	private bool ApplyModifier(Personality personality, bool value, StaticString path)
	{
		if (personality.Multipliers.ContainsKey(path))
		{
			Diagnostics.Assert(personality.Multipliers[path] is bool);
			// Booleans combine with AND, so a modifier can turn true into false but never false
			// into true.
			value = value && (bool)personality.Multipliers[path];
		}
		return value;
	}

	private string ApplyModifier(Personality personality, string value, StaticString path)
	{
		if (personality.Multipliers.ContainsKey(path))
		{
			Diagnostics.Assert(personality.Multipliers[path] is string);
			// For strings, the stored value replaces the base value outright.
			value = (string)personality.Multipliers[path];
		}
		return value;
	}
}
