using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using UnityEngine;

/// <summary>
/// How the population of a city works: one group of workers for each kind of work (food, industry,
/// science, dust, influence), as many symbols as the city has workers of that kind. The player
/// moves workers from one group to another by dragging them (the WorkersDragPanel posts the move).
/// Opened from the city's info panel.
/// </summary>
public class CityWorkersPanel : GuiPanel
{
	/// <summary>
	/// The kinds of work, in the order of the groups.
	/// </summary>
	public static readonly StaticString[] WorkerTypes = new StaticString[]
	{
		SimulationProperties.FoodPopulation,
		SimulationProperties.IndustryPopulation,
		SimulationProperties.SciencePopulation,
		SimulationProperties.DustPopulation,
		SimulationProperties.CityPointPopulation
	};

	public WorkersGroup[] WorkersGroups;

	public AgePrimitiveLabel PopulationLabel;

	private readonly Dictionary<StaticString, int> workers = new Dictionary<StaticString, int>();

	private City city;

	public City City
	{
		get
		{
			return this.city;
		}
		private set
		{
			if (this.city != null)
			{
				this.city.Refreshed -= this.City_Refreshed;
				this.city.CityDistrictCollectionChange -= this.City_CollectionChange;
			}
			this.city = value;
			if (this.city != null)
			{
				this.city.Refreshed += this.City_Refreshed;
				this.city.CityDistrictCollectionChange += this.City_CollectionChange;
			}
		}
	}

	/// <summary>
	/// How many workers the city has at each kind of work (as the groups show them).
	/// </summary>
	public IDictionary<StaticString, int> Workers
	{
		get
		{
			return this.workers;
		}
	}

	public void Bind(City city)
	{
		this.City = city;
		base.NeedRefresh = true;
	}

	public void Unbind()
	{
		this.City = null;
		this.workers.Clear();
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		this.workers.Clear();
		if (this.City == null)
		{
			return;
		}
		for (int index = 0; index < CityWorkersPanel.WorkerTypes.Length; index++)
		{
			this.workers[CityWorkersPanel.WorkerTypes[index]] = Mathf.FloorToInt(this.City.GetPropertyValue(CityWorkersPanel.WorkerTypes[index]));
		}
		if (this.PopulationLabel != null)
		{
			this.PopulationLabel.Text = GuiFormater.FormatGui(this.City.GetPropertyValue(SimulationProperties.Population), false, true, false, 0);
		}
		if (this.WorkersGroups == null)
		{
			return;
		}
		WorkersDragPanel workersDragPanel = (base.GuiService != null) ? base.GuiService.GetGuiPanel<WorkersDragPanel>() : null;
		for (int index = 0; index < this.WorkersGroups.Length && index < CityWorkersPanel.WorkerTypes.Length; index++)
		{
			if (this.WorkersGroups[index] != null && workersDragPanel != null)
			{
				this.WorkersGroups[index].RefreshContent(this.City, this.workers[CityWorkersPanel.WorkerTypes[index]], CityWorkersPanel.WorkerTypes[index], workersDragPanel);
			}
		}
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		base.UseRefreshLoop = true;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		if (parameters != null && parameters.Length > 0 && parameters[0] is City)
		{
			this.Bind(parameters[0] as City);
		}
		base.NeedRefresh = true;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		base.NeedRefresh = false;
		yield return base.OnHide(instant);
	}

	protected override void OnUnloadGame(Cyrotor.Unity.Game.IGame game)
	{
		this.Unbind();
		base.OnUnloadGame(game);
	}

	private void City_Refreshed(object sender)
	{
		base.NeedRefresh = true;
	}

	private void City_CollectionChange(object sender, CollectionChangeEventArgs e)
	{
		base.NeedRefresh = true;
	}
}
