using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;

/// <summary>
/// An empire of the game (major, minor, naval, lesser...): the framework's empire with the game's
/// faction, color and player controllers. The departments are the agencies each kind of empire
/// creates in CreateAgencies.
/// </summary>
public class Empire : Cyrotor.Unity.Game.Empire, IDescriptorEffectProvider, IPropertyEffectFeatureProvider, IXmlSerializable
{
	/// <summary>
	/// Set on an empire's simulation object once it is eliminated.
	/// </summary>
	public static readonly StaticString TagEmpireEliminated = new StaticString("EmpireEliminated");

	/// <summary>
	/// The lobby data key under which a player says it is ready.
	/// </summary>
	public static readonly StaticString LobbyKey_Ready = new StaticString("Ready");

	private Empire.PlayerControllersSet playerControllers = new Empire.PlayerControllersSet();

	public Empire(StaticString name, Faction faction, int colorIndex) : base(name)
	{
		this.Faction = faction;
		this.ColorIndex = colorIndex;
	}

	protected Empire() : base(StaticString.Empty)
	{
	}

	public Faction Faction { get; protected set; }

	/// <summary>
	/// The class descriptor of every empire, left out of the effects it shows.
	/// </summary>
	public StaticString DefaultClass
	{
		get
		{
			return new StaticString("ClassEmpire");
		}
	}

	/// <summary>
	/// Index of the empire's color in the empire color palette.
	/// </summary>
	public int ColorIndex { get; set; }

	public Color Color { get; set; }

	public virtual bool IsControlledByAI { get; set; }

	public override string LocalizedName
	{
		get
		{
			if (this.Faction == null)
			{
				return (string)base.Name;
			}
			return this.Faction.LocalizedName;
		}
	}

	public Empire.PlayerControllersSet PlayerControllers
	{
		get
		{
			return this.playerControllers;
		}
	}

	/// <summary>
	/// Brings the color index back into the palette when a save holds one beyond it; the color
	/// follows the index.
	/// </summary>
	public void CheckNavalColorIndex()
	{
		IDatabase<Palette> database = Databases.GetDatabase<Palette>(false);
		if (database == null)
		{
			return;
		}
		foreach (Palette palette in database)
		{
			if (palette.Colors == null || palette.Colors.Length == 0)
			{
				continue;
			}
			if (this.ColorIndex < 0 || this.ColorIndex >= palette.Colors.Length)
			{
				this.ColorIndex = Math.Abs(this.ColorIndex) % palette.Colors.Length;
			}
			this.Color = palette.Colors[this.ColorIndex];
			break;
		}
	}

	/// <summary>
	/// Runs the state's update on each department that takes part in that game state
	/// (IGameStateUpdatable of the state's type).
	/// </summary>
	public void Update<T>(GameInterface gameInterface, T state) where T : GameState
	{
		foreach (Cyrotor.Unity.Game.Agency agency in base.Agencies)
		{
			IGameStateUpdatable<T> updatable = agency as IGameStateUpdatable<T>;
			if (updatable != null)
			{
				updatable.Update(gameInterface);
			}
		}
	}

	/// <summary>
	/// The descriptors the empire holds, but its class.
	/// </summary>
	IEnumerable<SimulationDescriptor> IDescriptorEffectProvider.GetDescriptors()
	{
		if (base.SimulationObject == null)
		{
			yield break;
		}
		for (int index = 0; index < base.SimulationObject.DescriptorHolders.Count; index++)
		{
			SimulationDescriptor descriptor = base.SimulationObject.DescriptorHolders[index].Descriptor;
			if (!descriptor.Name.Equals(this.DefaultClass))
			{
				yield return descriptor;
			}
		}
	}

	SimulationObject IPropertyEffectFeatureProvider.GetSimulationObject()
	{
		return base.SimulationObject;
	}

	public override void ReadXml(XmlReader reader)
	{
		string factionName = reader.GetAttribute("FactionName");
		if (!string.IsNullOrEmpty(factionName))
		{
			IDatabase<Faction> database = Databases.GetDatabase<Faction>(false);
			Faction faction;
			if (database != null && database.TryGetValue(factionName, out faction))
			{
				this.Faction = faction;
			}
		}
		this.ColorIndex = reader.GetAttribute<int>("ColorIndex");
		this.IsControlledByAI = reader.GetAttribute<bool>("IsControlledByAI");
		base.ReadXml(reader);
	}

	public override void WriteXml(XmlWriter writer)
	{
		if (this.Faction != null)
		{
			writer.WriteAttributeString("FactionName", (string)this.Faction.Name);
		}
		writer.WriteAttributeString<int>("ColorIndex", this.ColorIndex);
		writer.WriteAttributeString<bool>("IsControlledByAI", this.IsControlledByAI);
		base.WriteXml(writer);
	}

	public override string ToString()
	{
		return string.Format("{0} (index: {1})", base.Name, base.Index);
	}

	/// <summary>
	/// The empire takes its class descriptor (DefaultClass) before its departments initialize.
	/// </summary>
	protected override IEnumerator OnInitialize()
	{
		this.AddDescriptorFromDatabase(this.DefaultClass);
		yield return base.OnInitialize();
	}

	/// <summary>
	/// Adds the descriptor of that name, of the simulation descriptors' database, unless the empire
	/// holds it already (read from a save).
	/// </summary>
	protected void AddDescriptorFromDatabase(StaticString descriptorName)
	{
		IDatabase<SimulationDescriptor> simulationDescriptors = Databases.GetDatabase<SimulationDescriptor>(false);
		SimulationDescriptor descriptor;
		if (!base.SimulationObject.Tags.Contains(descriptorName) && simulationDescriptors != null && simulationDescriptors.TryGetValue(descriptorName, out descriptor))
		{
			base.AddDescriptor(descriptor, false);
		}
	}

	/// <summary>
	/// The player controllers bound to the empire: the server's, the local client's and the AI's.
	/// </summary>
	public class PlayerControllersSet
	{
		public PlayerController AI { get; set; }

		public PlayerController Client { get; set; }

		public PlayerController Server { get; set; }
	}
}
