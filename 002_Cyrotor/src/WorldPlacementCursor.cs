/*
 * Abstract base for world cursors that place a constructible element for a city. Activation
 * expects exactly a City and a ConstructibleElement. It stores them, resolves the city's
 * construction queue through the empire's DepartmentOfIndustry, fills the interpreter context with
 * placement names, and creates highlights. Adding or removing queue entries rebuilds the
 * highlights. Deactivation, or a change to a null game, clears the context, destroys the
 * highlights and unsubscribes from the queue. Objects that subclasses put in gameObjects are
 * destroyed by DestroyHighlights.
 */
using Cyrotor;
using Cyrotor.Math;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Sound;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Simulation.Sound;
using Cyrotor.Unity.Simulation.UnityGameEntity;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Xml.Expression;
using Cyrotor.Xml;
using Cyrotor.Xml.Expression;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;
using WorldLayerMask = System.Int32;

public abstract class WorldPlacementCursor : WorldCursor
{
	#region Fields

	/// <summary>
	/// Name of the Unity layer the constructor turns into a one-bit raycast mask.
	/// </summary>
	public static StaticString LayerName = "WorldPlacementCursorTarget";

	protected static readonly StaticString ValidPlacementMouseCursorKey = "ValidPlacementPosition";

	/// <summary>
	/// Highlight objects owned by this cursor; DestroyHighlights destroys them and empties the
	/// list.
	/// </summary>
	protected List<GameObject> gameObjects = new List<GameObject>();

	#endregion

	#region Constructors

	public WorldPlacementCursor()
		: base()
	{
		this.IsStatic = true;
		this.InterpreterContext = new InterpreterContext(null);
		// Example: if the layer's index is 9, the mask is 1 << 9 = 512.
		this.LayerMask = 1 << UnityEngine.LayerMask.NameToLayer(WorldPlacementCursor.LayerName);
	}

	#endregion

	#region Properties

	public City City { get; private set; }

	public ConstructibleElement ConstructibleElement { get; private set; }

	public ConstructionQueue ConstructionQueue { get; private set; }

	public IWorldEntityMappingService WorldEntityMappingService { get; private set; }

	protected InterpreterContext InterpreterContext { get; private set; }

	#endregion

	#region Methods

	protected virtual void CreateHighlights()
	{ }

	protected virtual void DestroyHighlights()
	{
		for (int iHighlightGameObject = 0; iHighlightGameObject < this.gameObjects.Count; ++iHighlightGameObject)
		{
			UnityEngine.Object.Destroy(this.gameObjects[iHighlightGameObject]);
		}

		this.gameObjects.Clear();
	}

	protected void SetValidForMouseCursorKey(bool positionValid)
	{
		this.SetMouseCursorKeyStatus(WorldPlacementCursor.ValidPlacementMouseCursorKey, positionValid);
	}

	/// <summary>
	/// Needs City, with its empire and faction, and ConstructibleElement already set;
	/// OnCursorActivate sets both before calling this.
	/// </summary>
	protected virtual void InitializeInterpreterContext()
	{
		this.InterpreterContext.Clear();
		this.InterpreterContext.Register("PlacementCursorClass", this.GetType().ToString());

		// Retrieve the affinity mapping name stripped of its common prefix.
		string affinityMappingKey = "AffinityMapping";
		string affinityMappingValue = this.City.Empire.Faction.AffinityMapping.Name;
		// Example: a mapping named AffinityMappingX is registered as X; a name without the prefix
		// is registered unchanged.
		if (affinityMappingValue.StartsWith(affinityMappingKey))
		{
			affinityMappingValue = affinityMappingValue.Substring(affinityMappingKey.Length);
		}
		this.InterpreterContext.Register(affinityMappingKey, affinityMappingValue);
		this.InterpreterContext.Register("ConstructibleElementName", this.ConstructibleElement.Name);
		this.InterpreterContext.Register("ConstructibleElementCategory", this.ConstructibleElement.Category);
		this.InterpreterContext.Register("ConstructibleElementSubCategory", this.ConstructibleElement.SubCategory);
	}

	protected override void OnCursorActivate(bool activate, params object[] parameters)
	{
		// The base receives only the flag; the parameters go to the overload chosen below.
		base.OnCursorActivate(activate);

		if (activate)
		{
			this.OnCursorActivate(parameters);
		}
		else
		{
			this.OnCursorDeactivate();
		}
	}

	/// <summary>
	/// Any parameter error is logged and returns before any field is set, so the cursor is left
	/// with no city and no highlights.
	/// </summary>
	protected virtual void OnCursorActivate(params object[] parameters)
	{
		Diagnostics.Assert(this.WorldEntityMappingService != null);
		Diagnostics.Assert(this.GlobalPositionningService != null);

		// Check parameters.
		if (parameters.Length != 2)
		{
			Diagnostics.LogError("Invalid number of parameters for placement cursor.");
			return;
		}

		City city = parameters[0] as City;
		ConstructibleElement constructibleElement = parameters[1] as ConstructibleElement;

		if (city == null)
		{
			Diagnostics.LogError("Invalid parameter for placement cursor (expecting parameter of type 'City' at index 0).");
			return;
		}

		if (constructibleElement == null)
		{
			Diagnostics.LogError("Invalid parameter for placement cursor (expecting parameter of type 'ConstructibleElement' at index 1).");
			return;
		}

		// Initialize members.
		this.City = city;
		this.ConstructibleElement = constructibleElement;

		// Resolve the construction queue.
		Diagnostics.Assert(this.City.Empire != null);
		DepartmentOfIndustry departmentOfIndustry = this.City.Empire.GetAgency<DepartmentOfIndustry>();
		Diagnostics.Assert(departmentOfIndustry != null);

		// A null queue is tolerated: no handler is attached, and the context and highlights are
		// still built.
		this.ConstructionQueue = departmentOfIndustry.GetConstructionQueue(city);
		if (this.ConstructionQueue != null)
		{
			this.ConstructionQueue.CollectionChanged += this.ConstructionQueue_CollectionChanged;
		}

		// The context is filled before the highlights are created, so highlight code runs with the
		// placement values already registered.
		this.InitializeInterpreterContext();
		this.CreateHighlights();
	}

	protected virtual void OnCursorDeactivate()
	{
		this.InterpreterContext.Clear();
		this.DestroyHighlights();
		this.City = null;
		this.ConstructibleElement = null;
		if (this.ConstructionQueue != null)
		{
			// Detaching here stops later queue changes from rebuilding highlights for a cursor
			// that is no longer active.
			this.ConstructionQueue.CollectionChanged -= this.ConstructionQueue_CollectionChanged;
			this.ConstructionQueue = null;
		}
	}

	/// <summary>
	/// With a null game, does the same cleanup as deactivation and also drops the context's
	/// simulation object.
	/// </summary>
	protected override void GameChange(IGame game)
	{
		base.GameChange(game);
		if (game == null)
		{
			this.InterpreterContext.Clear();
			this.InterpreterContext.SimulationObject = null;
			this.DestroyHighlights();
			this.City = null;
			this.ConstructibleElement = null;
			if (this.ConstructionQueue != null)
			{
				this.ConstructionQueue.CollectionChanged -= this.ConstructionQueue_CollectionChanged;
				this.ConstructionQueue = null;
			}
		}
	}

	protected virtual void ResetHightlights()
	{
		this.DestroyHighlights();
		this.CreateHighlights();
	}

	/// <summary>
	/// Keeps the mapping service in step with the current technique; OnCursorActivate asserts that
	/// it is set.
	/// </summary>
	protected override void WorldViewTechniqueChange(WorldViewTechnique technique)
	{
		base.WorldViewTechniqueChange(technique);
		if (technique != null)
		{
			this.WorldEntityMappingService = technique.GetService<IWorldEntityMappingService>();
		}
		else
		{
			this.WorldEntityMappingService = null;
		}
	}

	#endregion

	#region Event Handlers

	private void ConstructionQueue_CollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		// Only Add and Remove rebuild the highlights; Refresh and any other action is ignored.
		switch (e.Action)
		{
			case CollectionChangeAction.Add:
			case CollectionChangeAction.Remove:
				this.ResetHightlights();
				break;
			default:
				break;
		}
	}

	#endregion
}
