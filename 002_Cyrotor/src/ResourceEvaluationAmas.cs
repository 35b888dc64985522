/*
 * Runs an AMAS built from the "ResourceEvaluationAmas" definition for one major-empire AI player,
 * with one child agent group per city. The constructor builds the AMAS and adds the existing
 * cities through the collection-change handler, then subscribes to that event. Later city
 * additions and removals keep the children in sync. Callers drive Initialize and Load as
 * coroutines and call Run for each evaluation. Release undoes the subscription and frees the
 * definitions.
 */
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.Framework;
using System;
using System.Collections;
using System.ComponentModel;

public class ResourceEvaluationAmas
	{
		public ResourceEvaluationAmas(AIPlayer_MajorEmpire player)
		{
			if (player == null)
			{
				throw new ArgumentNullException("player");
			}
			this.AIPlayer = player;
			IDatabase<AgentGroupDefinition> database = Databases.GetDatabase<AgentGroupDefinition>(false);
			Diagnostics.Assert(database != null);
			AgentGroupDefinition agentGroupDefinition;
			// When a lookup fails, the constructor logs and returns early. The instance then has
			// no AMAS or no city definition, and it never subscribes to city changes.
			if (!database.TryGetValue("ResourceEvaluationAmas", out agentGroupDefinition))
			{
				Diagnostics.LogError("Can't found the ResourceEvaluationAmas definition.");
				return;
			}
			AmasDefinition amasDefinition = agentGroupDefinition as AmasDefinition;
			if (amasDefinition == null)
			{
				Diagnostics.LogError("ResourceEvaluationAmas is not an AMAS definition.");
				return;
			}
			this.amas = new Amas(amasDefinition, player);
			if (!database.TryGetValue("CityAgentGroup", out agentGroupDefinition))
			{
				Diagnostics.LogError("Can't found the CityAgentGroup definition.");
				return;
			}
			this.cityAgentsGroupDefinition = agentGroupDefinition;
			Diagnostics.Assert(this.AIPlayer.MajorEmpire != null);
			this.departmentOfTheInterior = this.AIPlayer.MajorEmpire.GetAgency<DepartmentOfTheInterior>();
			// Each current city is replayed as an Add event before subscribing, so the AMAS starts
			// with one child per existing city. After that, only change events need handling.
			for (int i = 0; i < this.departmentOfTheInterior.Cities.Count; i++)
			{
				City element = this.departmentOfTheInterior.Cities[i];
				this.DepartmentOfTheInterior_CitiesCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, element));
			}
			this.departmentOfTheInterior.CitiesCollectionChanged += this.DepartmentOfTheInterior_CitiesCollectionChanged;
		}

		~ResourceEvaluationAmas()
		{
		}

		public AIPlayer_MajorEmpire AIPlayer { get; private set; }

		public Amas AMAS
		{
			get
			{
				return this.amas;
			}
		}

		/// <summary>
		/// This is a coroutine that the caller must iterate. If construction failed and the AMAS is
		/// null, it logs and ends at once.
		/// </summary>
		public IEnumerator Initialize()
		{
			if (this.amas == null)
			{
				Diagnostics.LogError("Amas is null.");
				yield break;
			}
			yield return this.amas.Initialize();
			yield break;
		}

		public IEnumerator Load()
		{
			yield return this.amas.Load();
			yield break;
		}

		/// <summary>
		/// Each step is null-guarded, so Release also works after a constructor that returned
		/// early. Unsubscribing stops further child changes on the released AMAS.
		/// </summary>
		public void Release()
		{
			if (this.amas != null)
			{
				this.amas.Release();
			}
			if (this.cityAgentsGroupDefinition != null)
			{
				this.cityAgentsGroupDefinition.Release();
			}
			if (this.departmentOfTheInterior != null)
			{
				this.departmentOfTheInterior.CitiesCollectionChanged -= this.DepartmentOfTheInterior_CitiesCollectionChanged;
				this.departmentOfTheInterior = null;
			}
			this.AIPlayer = null;
		}

		/// <summary>
		/// The AMAS is reset before each run, so every evaluation starts from a reset state.
		/// </summary>
		public void Run()
		{
			Diagnostics.Assert(this.amas != null);
			this.amas.Reset();
			this.amas.Run(-1);
		}

		/// <summary>
		/// Add attaches a child group built from the city definition for the changed city, and
		/// Remove detaches it. Other actions change nothing. After any event, Initialize and Load
		/// are run to completion synchronously, so the AMAS is ready before the handler returns.
		/// </summary>
		private void DepartmentOfTheInterior_CitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
		{
			Diagnostics.Assert(this.amas != null);
			switch (e.Action)
			{
				case CollectionChangeAction.Add:
					this.amas.AddChild(this.cityAgentsGroupDefinition, e.Element);
					break;
				case CollectionChangeAction.Remove:
					this.amas.RemoveChild(e.Element);
					break;
			}
			UnityCoroutine coroutine = new UnityCoroutine(this.amas.Initialize(), null);
			coroutine.RunUntilIsFinished();
			coroutine = new UnityCoroutine(this.amas.Load(), null);
			coroutine.RunUntilIsFinished();
		}

		/// <summary>
		/// Assigned only in the constructor, and left null if the definition lookup failed.
		/// </summary>
		private readonly Amas amas;

		private readonly AgentGroupDefinition cityAgentsGroupDefinition;

		/// <summary>
		/// Kept so that Release can unsubscribe. It is cleared afterwards so a second Release skips
		/// this step.
		/// </summary>
		private DepartmentOfTheInterior departmentOfTheInterior;
	}
