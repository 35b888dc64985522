/*
 * Runs the AI for one major empire. Initialization applies personalities, registers the player for
 * ticks, creates an Amas entity and an empire entity, and creates one city entity per existing
 * city, each initialized in turn. It then subscribes to the interior's city changes. A city added
 * later gets its entity at once, but that entity initializes in a coroutine that Tick advances
 * until it finishes. A removed city has its entity released. Each run first checks for elimination
 * and, when the empire is eliminated, switches to Dead once and releases all entities.
 */
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cyrotor.Endless.Fantasy.Contextes;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.AI.BehaviourTree.Specialized;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.Common;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Trigger;
using Cyrotor.WorldGenerator.Embedded;
using Cyrotor.WorldGenerator.Generator;
using Endless.Gui.Tooltips;
using UnityEngine.Playables;

[Diagnostics.Tag("AI")]
public class AIPlayer_MajorEmpire : AIPlayer, ITickable
{
	public AIPlayer_MajorEmpire(MajorEmpire majorEmpire)
	{
		this.MajorEmpire = majorEmpire;
		this.cityCoroutineList = new List<Coroutine>();
		// Starts idle; the state becomes NeedTick only when a city coroutine is queued.
		this.State = TickableState.NoTick;
	}

	public AIData_Faction AIData_Faction { get; set; }

	public MajorEmpire MajorEmpire { get; set; }

	public PlayerController PlayerController
	{
		get
		{
			Diagnostics.Assert(this.MajorEmpire != null, "Invalid null empire.");
			return this.MajorEmpire.PlayerControllers.AI;
		}
	}

	public TickableState State { get; set; }

	public void Tick()
	{
		// With nothing queued, the player reports NoTick again.
		if (this.cityCoroutineList.Count == 0)
		{
			this.State = TickableState.NoTick;
			return;
		}
		// Going backwards lets RemoveAt drop a finished coroutine without shifting the ones not
		// yet visited.
		for (int i = this.cityCoroutineList.Count - 1; i >= 0; i--)
		{
			this.cityCoroutineList[i].Run();
			if (this.cityCoroutineList[i].IsFinished)
			{
				this.cityCoroutineList.RemoveAt(i);
			}
		}
	}

	public override string ToString()
	{
		return string.Format("AIPlayer: Empire {0}", (this.MajorEmpire == null) ? "(null)" : this.MajorEmpire.Index.ToString());
	}

	public override void WriteXml(XmlWriter writer)
	{
		// The attribute is written before the base call, because an XmlWriter accepts attributes
		// only before the element's content.
		writer.WriteAttributeString<int>("EmpireIndex", this.MajorEmpire.Index);
		base.WriteXml(writer);
	}

	protected override IEnumerator OnInitialize()
	{
		yield return base.OnInitialize();
		IGameService gameService = Services.GetService<IGameService>();
		this.ApplyPersonalities(gameService.Game as Game, new Empire[]
		{
			this.MajorEmpire
		});
		// OnRelease unregisters the player.
		this.tickableRepository = AIScheduler.Services.GetService<ITickableRepositoryAIHelper>();
		this.tickableRepository.Register(this);
		Diagnostics.Assert(this.AIEntities != null);
		// Entities join AIEntities before they initialize. The Amas entity initializes before the
		// empire entity.
		AIEntity_Amas amasEntity = new AIEntity_Amas(this.MajorEmpire);
		amasEntity.AIPlayer = this;
		amasEntity.Empire = this.MajorEmpire;
		AIEntity_Amas addedAmasEntity = amasEntity;
		this.AIEntities.Add(addedAmasEntity);
		AIEntity_Empire empireEntity = new AIEntity_Empire(this.MajorEmpire);
		empireEntity.AIPlayer = this;
		empireEntity.Empire = this.MajorEmpire;
		AIEntity_Empire addedEmpireEntity = empireEntity;
		this.AIEntities.Add(addedEmpireEntity);
		// The faction data is set before any entity's Initialize runs.
		this.AIData_Faction = new AIData_Faction();
		this.AIData_Faction.Initialize(this.MajorEmpire);
		yield return addedAmasEntity.Initialize();
		yield return addedEmpireEntity.Initialize();
		this.departmentOfTheInterior = this.MajorEmpire.GetAgency<DepartmentOfTheInterior>();
		// Cities present at start-up initialize inline and join the list only after their
		// Initialize completes. Cities added later go through Tick instead.
		for (int i = 0; i < this.departmentOfTheInterior.Cities.Count; i++)
		{
			AIEntity_City cityEntity = new AIEntity_City(this.MajorEmpire);
			cityEntity.AIPlayer = this;
			cityEntity.City = this.departmentOfTheInterior.Cities[i];
			yield return cityEntity.Initialize();
			this.AIEntities.Add(cityEntity);
		}
		// The player subscribes only after the existing cities have their entities.
		this.departmentOfTheInterior.CitiesCollectionChanged += this.Interior_CitiesCollectionChanged;
		yield break;
	}

	protected override void OnRelease()
	{
		if (this.departmentOfTheInterior != null)
		{
			this.departmentOfTheInterior.CitiesCollectionChanged -= this.Interior_CitiesCollectionChanged;
			this.departmentOfTheInterior = null;
		}
		if (this.MajorEmpire != null)
		{
			this.MajorEmpire = null;
		}
		// Queued city coroutines are dropped without being finished.
		if (this.cityCoroutineList != null)
		{
			this.cityCoroutineList.Clear();
			this.cityCoroutineList = null;
		}
		if (this.tickableRepository != null)
		{
			this.tickableRepository.Unregister(this);
			this.tickableRepository = null;
		}
		if (this.AIData_Faction != null)
		{
			this.AIData_Faction = null;
		}
		base.OnRelease();
	}

	protected override void OnRun()
	{
		// Only the first run after the elimination tag appears acts here, since the state is then
		// Dead. All entities and the blackboard are cleared, and the base run still follows.
		if (this.MajorEmpire.SimulationObject.Tags.Contains(Empire.TagEmpireEliminated) && base.AIState != AIPlayer.PlayerState.Dead)
		{
			base.ChangeAIState(AIPlayer.PlayerState.Dead);
			for (int i = 0; i < this.AIEntities.Count; i++)
			{
				this.AIEntities[i].Release();
			}
			this.AIEntities.Clear();
			base.Blackboard.Clear();
		}
		base.OnRun();
	}

	private IEnumerator InitializeCity(AIEntity_City newCity)
	{
		// The entity initializes from the next tick on: the city joins the game's entities (and
		// gets its AI data) only after the interior has told of it.
		yield return null;
		// Unlike start-up cities, a city added later also runs Load after Initialize.
		yield return newCity.Initialize();
		yield return newCity.Load();
		yield break;
	}

	private void Interior_CitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		switch (e.Action)
		{
		case CollectionChangeAction.Add:
		{
			AIEntity_City cityEntity = new AIEntity_City(this.MajorEmpire);
			cityEntity.AIPlayer = this;
			cityEntity.City = (e.Element as City);
			this.cityCoroutineList.Add(Coroutine.StartCoroutine(this.InitializeCity(cityEntity), null));
			// Ensures Tick runs until the queued coroutine finishes.
			this.State = TickableState.NeedTick;
			// The entity is in AIEntities before its initialization has finished.
			this.AIEntities.Add(cityEntity);
			break;
		}
		case CollectionChangeAction.Remove:
			// Releases the first city entity whose City is the removed element by reference and
			// stops there. If none matches, nothing happens. Actions other than Add and Remove are
			// ignored.
			for (int i = 0; i < this.AIEntities.Count; i++)
			{
				if (this.AIEntities[i] is AIEntity_City)
				{
					AIEntity_City removedCityEntity = this.AIEntities[i] as AIEntity_City;
					if (removedCityEntity.City == e.Element)
					{
						removedCityEntity.Release();
						this.AIEntities.RemoveAt(i);
						break;
					}
				}
			}
			break;
		}
	}

	private List<Coroutine> cityCoroutineList;

	private DepartmentOfTheInterior departmentOfTheInterior;

	private ITickableRepositoryAIHelper tickableRepository;
}
