/*
 * Represents a map boost placed at a world position, tracking its definition, the turns left on
 * its effect, and which units of which empire it affects. At each turn start, a boost with a
 * finite duration either counts down or, once the count is at zero or the buff is available, asks
 * the manager to strip the effect from the affected units, clears them and resets the count. A
 * duration of -1 skips that cycle entirely. Every assignment to IsBuffAvailable raises
 * StatusChanged.
 */
using Cyrotor;
using static Cyrotor.Diagnostics;
using Cyrotor.Graphics.Profiling;
using Cyrotor.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Scene;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System;

public class MapBoost : IGameEntity, IGameEntityWithWorldPosition, IWorldPositionable, IWorldEntityMappingOverride
{
	public MapBoost(GameEntityGUID guid, WorldPosition position, MapBoostDefinition mapBoostDefinition, MapBoostManager mapBoostManager)
	{
		this.GUID = guid;
		this.WorldPosition = position;
		this.MapBoostDefinition = mapBoostDefinition;
		this.RemainingTurns = this.MapBoostDefinition.EffectDuration;
		this.mapBoostManager = mapBoostManager;
		this.isBuffAvailable = true;
		// A duration of -1 means OnBeginTurn never counts down or removes the effect, and
		// RemainingTurns stays at -1.
		this.effectLastsAllMadSeason = (this.MapBoostDefinition.EffectDuration == -1);
	}

	public event EventHandler StatusChanged;

	public GameEntityGUID GUID { get; private set; }

	public WorldPosition WorldPosition { get; private set; }

	public MapBoostDefinition MapBoostDefinition { get; private set; }

	public int RemainingTurns { get; set; }

	public bool IsBuffAvailable
	{
		get
		{
			return this.isBuffAvailable;
		}
		set
		{
			this.isBuffAvailable = value;
			if (this.StatusChanged != null)
			{
				// Raised with null event args on every assignment, even when the value is
				// unchanged.
				this.StatusChanged(this, null);
			}
		}
	}

	public Unit[] AffectedUnits { get; set; }

	public int AffectedEmpireIndex { get; set; }

	public UnitData[] AffectedUnitsData { get; set; }

	/// <summary>
	/// Both TryResolve overloads always succeed, giving the fixed mapping name MapBoost and a null
	/// context.
	/// </summary>
	public bool TryResolve(out string mappingName)
	{
		mappingName = "MapBoost";
		return true;
	}

	public bool TryResolve(out InterpreterContext context)
	{
		context = null;
		return true;
	}

	public void OnBeginTurn()
	{
		if (!this.effectLastsAllMadSeason)
		{
			// With duration 3 and the buff unavailable, the count goes 3, 2, 1, 0 over three
			// turns, and the fourth turn start removes the effect and resets it to 3; while the
			// buff is available this branch runs on every turn.
			if (this.RemainingTurns <= 0 || this.IsBuffAvailable)
			{
				IGameService gameService = Services.GetService<IGameService>();
				// AffectedEmpireIndex must be a valid index into the current game's empire list.
				Empire empire = (gameService.Game as global::Game).Empires[this.AffectedEmpireIndex];
				this.mapBoostManager.RemoveEffectFromUnits(this.MapBoostDefinition, this.AffectedUnits, empire);
				this.ClearAffectedUnits();
				this.RemainingTurns = this.MapBoostDefinition.EffectDuration;
				// This assignment goes through the property, so StatusChanged is raised.
				this.IsBuffAvailable = true;
			}
			else
			{
				this.RemainingTurns--;
			}
		}
	}

	public void CreateAffectedUnitsData()
	{
		if (this.AffectedUnitsData != null)
		{
			this.AffectedUnitsData = null;
		}
		// AffectedUnits must be set; one entry is built per unit, holding the shared empire index
		// and that unit's GUID.
		UnitData[] unitsData = new UnitData[this.AffectedUnits.Length];
		for (int i = 0; i < this.AffectedUnits.Length; i++)
		{
			unitsData[i].empireIndex = this.AffectedEmpireIndex;
			unitsData[i].guid = this.AffectedUnits[i].GUID;
		}
		this.AffectedUnitsData = unitsData;
	}

	public void ClearAffectedUnits()
	{
		// Units and their data are cleared together, so the two stay in step.
		this.AffectedUnits = null;
		this.AffectedUnitsData = null;
	}

	protected MapBoostManager mapBoostManager;

	private bool effectLastsAllMadSeason;

	private bool isBuffAvailable;
}
