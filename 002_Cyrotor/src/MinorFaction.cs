/*
 * Minor faction definition read from XML, adding assimilation trait, city pacification and
 * mercenary design references to Faction. Cloning a faction flagged HasToBeRandomized returns a
 * copy of a randomly chosen visible, non-randomized minor faction from the Faction database,
 * marked IsRandom; any other faction gets a shallow copy. Its descriptors come only from its
 * assimilation traits.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public class MinorFaction : Faction
{
	private FactionTrait[] assimilationTraits;

	[XmlElement(Type = typeof(XmlNamedReference), ElementName = "AssimilationTrait")]
	public XmlNamedReference[] AssimilationTraitReferences { get; set; }

	[XmlIgnore]
	public FactionTrait[] AssimilationTraits
	{
		get
		{
			return XmlNamedReference.GetInstancesFromXmlReferences<FactionTrait>(this.AssimilationTraitReferences, ref this.assimilationTraits);
		}
	}

	[XmlElement(Type = typeof(XmlNamedReference), ElementName = "CityPacificationDescriptor")]
	public XmlNamedReference CityPacificationDescriptor { get; set; }

	[XmlElement(Type = typeof(XmlNamedReference), ElementName = "MercenaryUnitDesignReference")]
	public XmlNamedReference[] MercenaryUnitDesignReferences { get; set; }

	public override object Clone()
	{
		if (this.HasToBeRandomized == true)
		{
			IDatabase<Faction> database = Databases.GetDatabase<Faction>(false);
			if (database != null)
			{
				List<Faction> validFactions = new List<Faction>();
				foreach (Faction faction in database.GetValues())
				{
					if (faction is MinorFaction)
					{
						if (faction.IsHidden == false && faction.HasToBeRandomized == false)
						{
							validFactions.Add(faction);
						}
					}
				}

				// Random.Range with int bounds excludes the upper bound, so with three valid
				// factions the index is 0, 1 or 2.
				MinorFaction clone = validFactions[UnityEngine.Random.Range(0, validFactions.Count)].Clone() as MinorFaction;
				Diagnostics.Assert(clone != null);
				clone.IsRandom = true;
				return clone;
			}
			else
			{
				Diagnostics.LogError("Failed to clone faction '{0}' because it had to be randomized but no other faction could be returned.", this.Name);
				return null;
			}
		}
		else
		{
			// MemberwiseClone copies fields shallowly, so reference arrays are shared with the
			// original.
			return base.MemberwiseClone();
		}
	}

	public override IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		// The base GetDescriptors is not called, and null assimilation traits are skipped.
		foreach (FactionTrait factionTrait in this.AssimilationTraits)
		{
			if (factionTrait == null)
			{
				continue;
			}

			foreach (SimulationDescriptor descriptor in factionTrait.GetDescriptors())
			{
				yield return descriptor;
			}
		}
	}
}
