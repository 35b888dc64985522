using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Cyrotor;
using Cyrotor.Unity.Game;
using UnityEngine;

/// <summary>
/// The base of the panels that list the units of a garrison (an army, a city with its militia, a
/// camp, a fortress, a village): it is bound to the garrison, tells whether the garrison belongs
/// to another empire than the active player's, keeps the player's selection of units (for the
/// transfers and new armies the panels create) and lists the units in its table. The panels of
/// another empire's garrison select nothing.
/// </summary>
public class UnitListPanel : GuiPanel
{
	public AgePrimitiveLabel Title;

	public AgeTransform UnitsTable;

	public Transform UnitPrefab;

	protected List<Unit> selectedUnits = new List<Unit>();

	protected bool interactionsAllowed = true;

	private readonly List<Unit> units = new List<Unit>();

	public Garrison Garrison { get; private set; }

	public Garrison Militia { get; private set; }

	/// <summary>
	/// The game object that holds the panel (the meta panel), if it was given one.
	/// </summary>
	public GameObject Client { get; private set; }

	public bool IsOtherEmpire { get; protected set; }

	/// <summary>
	/// The units listed: the garrison's, then the militia's.
	/// </summary>
	public ReadOnlyCollection<Unit> Units
	{
		get
		{
			return this.units.AsReadOnly();
		}
	}

	public ReadOnlyCollection<Unit> SelectUnits
	{
		get
		{
			return this.selectedUnits.AsReadOnly();
		}
	}

	public virtual void Bind(Garrison garrison, Garrison militia, GameObject client)
	{
		if (this.Garrison != null)
		{
			this.Unbind();
		}
		this.Garrison = garrison;
		this.Militia = militia;
		this.Client = client;
		this.IsOtherEmpire = true;
		if (this.Garrison != null)
		{
			this.Garrison.StandardUnitCollectionChange += this.Garrison_StandardUnitCollectionChange;
			IPlayerControllerRepositoryService playerControllerRepositoryService = (base.Game != null) ? base.Game.Services.GetService<IPlayerControllerRepositoryService>() : null;
			if (playerControllerRepositoryService != null && playerControllerRepositoryService.ActivePlayerController != null)
			{
				this.IsOtherEmpire = (playerControllerRepositoryService.ActivePlayerController.Empire != this.Garrison.Empire);
			}
			this.interactionsAllowed = (playerControllerRepositoryService != null && playerControllerRepositoryService.ActivePlayerController != null && playerControllerRepositoryService.ActivePlayerController.CanSendOrders());
		}
		if (this.Militia != null)
		{
			this.Militia.StandardUnitCollectionChange += this.Garrison_StandardUnitCollectionChange;
		}
		this.BuildUnits();
		base.NeedRefresh = true;
	}

	/// <summary>
	/// Binds the garrison given (the first one of the parameters) the way the panel binds its kind
	/// of garrison (its own Bind taking that kind, if it has one).
	/// </summary>
	public void Bind(params object[] parameters)
	{
		Garrison garrison = (parameters != null) ? parameters.OfType<Garrison>().FirstOrDefault() : null;
		if (garrison == null)
		{
			this.Unbind();
			return;
		}
		MethodInfo bind = base.GetType().GetMethod("Bind", BindingFlags.Instance | BindingFlags.Public, null, new Type[]
		{
			garrison.GetType()
		}, null);
		if (bind != null && bind.GetParameters()[0].ParameterType != typeof(object[]))
		{
			bind.Invoke(this, new object[]
			{
				garrison
			});
			return;
		}
		this.Bind(garrison, null, null);
	}

	public virtual void Unbind()
	{
		if (this.Garrison != null)
		{
			this.Garrison.StandardUnitCollectionChange -= this.Garrison_StandardUnitCollectionChange;
		}
		if (this.Militia != null)
		{
			this.Militia.StandardUnitCollectionChange -= this.Garrison_StandardUnitCollectionChange;
		}
		this.Garrison = null;
		this.Militia = null;
		this.Client = null;
		this.units.Clear();
		this.selectedUnits.Clear();
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		this.BuildUnits();
		// A unit that left the garrison leaves the selection too.
		this.selectedUnits.RemoveAll((Unit unit) => !this.units.Contains(unit));
		if (this.UnitsTable != null && this.UnitPrefab != null)
		{
			this.UnitsTable.ReserveChildren(this.units.Count, this.UnitPrefab, "Item");
			this.UnitsTable.RefreshChildrenIList(this.units, this.SetupUnit, true, false);
		}
		this.RefreshButtons();
	}

	/// <summary>
	/// Selects every unit of the garrison (and of the militia) that the player can select.
	/// </summary>
	public void SelectAll()
	{
		this.selectedUnits.Clear();
		if (!this.IsOtherEmpire)
		{
			for (int index = 0; index < this.units.Count; index++)
			{
				if (this.CanSelect(this.units[index]))
				{
					this.selectedUnits.Add(this.units[index]);
				}
			}
		}
		this.RefreshButtons();
	}

	public void UnselectAll()
	{
		this.selectedUnits.Clear();
		this.RefreshButtons();
	}

	/// <summary>
	/// Adds the unit to the selection, or takes it out if it was in it.
	/// </summary>
	public void ToggleUnitSelection(Unit unit)
	{
		if (unit == null || this.IsOtherEmpire)
		{
			return;
		}
		if (!this.selectedUnits.Remove(unit) && this.CanSelect(unit))
		{
			this.selectedUnits.Add(unit);
		}
		this.RefreshButtons();
	}

	/// <summary>
	/// The buttons follow the selection; the panels enable theirs here.
	/// </summary>
	protected virtual void RefreshButtons()
	{
	}

	/// <summary>
	/// Whether the costs of retrofitting the units are shown: only to their owner.
	/// </summary>
	protected virtual bool CanDisplayRetrofitCost()
	{
		return !this.IsOtherEmpire;
	}

	/// <summary>
	/// Whether the unit is shown with its leader's ability: the panels say which units have one.
	/// </summary>
	protected virtual bool CheckLeaderAbility(Unit unit)
	{
		return false;
	}

	/// <summary>
	/// Whether the selected units can be transferred: units of the player's own garrison, out of a
	/// battle, at least one selected, each with movement left.
	/// </summary>
	protected bool CanTransferUnitsAndExplain()
	{
		if (this.IsOtherEmpire || this.Garrison == null || this.Garrison.IsInEncounter || !this.interactionsAllowed)
		{
			return false;
		}
		if (this.selectedUnits.Count == 0)
		{
			return false;
		}
		for (int index = 0; index < this.selectedUnits.Count; index++)
		{
			if (this.selectedUnits[index].GetPropertyValue(SimulationProperties.Movement) <= 0f)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// The answer to an order the panel posted: the panel, disabled while the order ran, is
	/// enabled again and refreshed.
	/// </summary>
	protected void OnOrderResponse(object sender, TicketRaisedEventArgs args)
	{
		base.AgeTransform.Enable = true;
		base.NeedRefresh = true;
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		base.UseRefreshLoop = true;
	}

	protected override void OnUnloadGame(IGame game)
	{
		this.Unbind();
		base.OnUnloadGame(game);
	}

	private bool CanSelect(Unit unit)
	{
		return unit != null && (this.Garrison == null || !this.Garrison.IsInEncounter);
	}

	private void BuildUnits()
	{
		this.units.Clear();
		if (this.Garrison != null)
		{
			this.units.AddRange(this.Garrison.Units);
		}
		if (this.Militia != null)
		{
			this.units.AddRange(this.Militia.Units);
		}
	}

	private void SetupUnit(AgeTransform tableItem, Unit unit, int index)
	{
		AgeControlToggle toggle = tableItem.GetComponent<AgeControlToggle>();
		if (toggle != null)
		{
			toggle.State = this.selectedUnits.Contains(unit);
			toggle.OnSwitchObject = base.gameObject;
			toggle.OnSwitchMethod = "OnUnitToggleCB";
			toggle.OnSwitchDataObject = unit;
		}
	}

	private void OnUnitToggleCB(GameObject obj)
	{
		AgeControlToggle toggle = (obj != null) ? obj.GetComponent<AgeControlToggle>() : null;
		if (toggle != null)
		{
			this.ToggleUnitSelection(toggle.OnSwitchDataObject as Unit);
		}
	}

	private void Garrison_StandardUnitCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		base.NeedRefresh = true;
	}
}
