/*
 * Lists a city's garrison units through UnitListPanel, bound to the city and its militia, and lets
 * the owner move the selected units into a new army. RefreshContent selects every unit for the
 * owner when the garrison is not in an encounter, and writes a title with unit and militia slot
 * counts. Each RefreshButtons call re-evaluates the Create button through CanCreateAndExplain,
 * which also sets the button's tooltip. OnCreateCB posts OrderTransferGarrisonToNewArmy through
 * the player controller service cached in OnLoadGame. Once that order is processed,
 * OnCreateResponse finds the new army, and a coroutine selects and centers the view on it one
 * frame later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;

public class CityGarrisonPanel : UnitListPanel
{
	public AgeTransform CreateButton;

	private IPlayerControllerRepositoryService playerControllerRepositoryService;

	public City City { get; private set; }

	public void Bind(City city)
	{
		base.Bind(city, city.Militia, null);
		this.City = city;
		// Army creation is offered only for the active player's own city.
		this.CreateButton.Visible = !base.IsOtherEmpire;
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		// Selecting all units makes Create transfer the whole garrison by default.
		if (!base.IsOtherEmpire && !this.Garrison.IsInEncounter)
		{
			this.SelectAll();
		}
		int currentUnitSlot = this.City.CurrentUnitSlot;
		int maximumUnitSlot = this.City.MaximumUnitSlot;
		int currentMilitiaSlot = this.City.Militia.CurrentUnitSlot;
		int maximumMilitiaSlot = this.City.Militia.MaximumUnitSlot;
		// More than one used slot takes the plural format; 0 and 1 take the single one.
		if (currentUnitSlot > 1)
		{
			this.Title.Text = this.GenerateTitle("%GarrisonUnitsFormatPlural", currentUnitSlot, maximumUnitSlot, currentMilitiaSlot, maximumMilitiaSlot);
		}
		else
		{
			this.Title.Text = this.GenerateTitle("%GarrisonUnitsFormatSingle", currentUnitSlot, maximumUnitSlot, currentMilitiaSlot, maximumMilitiaSlot);
		}
		this.Title.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%CityGarrisonHeaderDescription");
		// The militia line is appended only when the city has militia capacity; with 2 of 4 slots,
		// $Value becomes 2 and $MaxValue becomes 4.
		if (maximumMilitiaSlot > 0)
		{
			AgeTooltip ageTooltip = this.Title.AgeTransform.AgeTooltip;
			ageTooltip.Content = ageTooltip.Content + "\n \n" + AgeLocalizer.Instance.LocalizeString("%CityGarrisonHeaderMilitiaFormat").Replace("$Value", currentMilitiaSlot.ToString()).Replace("$MaxValue", maximumMilitiaSlot.ToString());
		}
	}

	public override void Unbind()
	{
		base.Unbind();
		if (this.City != null)
		{
			this.City = null;
		}
	}

	protected override bool CanDisplayRetrofitCost()
	{
		return false;
	}

	protected override bool CheckLeaderAbility(Unit unit)
	{
		return unit != null;
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		Diagnostics.Assert(base.Game != null);
		// Cached for OnCreateCB and cleared again in OnUnloadGame.
		this.playerControllerRepositoryService = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
		Diagnostics.Assert(this.playerControllerRepositoryService != null);
		yield break;
	}

	protected override void OnUnloadGame(IGame game)
	{
		this.playerControllerRepositoryService = null;
		base.OnUnloadGame(game);
	}

	protected override void RefreshButtons()
	{
		base.RefreshButtons();
		if (this.CreateButton != null)
		{
			// CanCreateAndExplain is evaluated first, so the tooltip text is updated even when
			// interactions are not allowed.
			this.CreateButton.Enable = (this.CanCreateAndExplain() && this.interactionsAllowed);
		}
	}

	/// <summary>
	/// Runs the base order handling first; an army is focused only for a processed transfer whose
	/// army GUID is valid and resolves to an Army.
	/// </summary>
	protected void OnCreateResponse(object sender, TicketRaisedEventArgs args)
	{
		this.OnOrderResponse(sender, args);
		if (args.Result == PostOrderResponse.Processed)
		{
			OrderTransferGarrisonToNewArmy orderTransferGarrisonToNewArmy = args.Order as OrderTransferGarrisonToNewArmy;
			if (orderTransferGarrisonToNewArmy != null && orderTransferGarrisonToNewArmy.ArmyGuid.IsValid)
			{
				IGameEntityRepositoryService service = base.Game.Services.GetService<IGameEntityRepositoryService>();
				if (service != null)
				{
					IGameEntity gameEntity;
					if (service.TryGetValue(orderTransferGarrisonToNewArmy.ArmyGuid, out gameEntity))
					{
						Army army = gameEntity as Army;
						if (army != null)
						{
							base.StartCoroutine("DeferredCreateArmy", army);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// The checks run in a fixed order and stop at the first failure, whose tooltip key explains
	/// it: foreign city, battle lock, empty selection, any selected unit with no movement left,
	/// then no free tile next to the city.
	/// </summary>
	private bool CanCreateAndExplain()
	{
		if (base.IsOtherEmpire)
		{
			this.CreateButton.AgeTooltip.Content = "%CreateTabEnemyUnitsDescription";
			return false;
		}
		if (this.Garrison.IsInEncounter)
		{
			this.CreateButton.AgeTooltip.Content = "%CityLockedInBattleDescription";
			return false;
		}
		if (this.selectedUnits.Count == 0)
		{
			this.CreateButton.AgeTooltip.Content = "%ArmyEmptySelectionDescription";
			return false;
		}
		for (int i = 0; i < this.selectedUnits.Count; i++)
		{
			if (this.selectedUnits[i].GetPropertyValue(SimulationProperties.Movement) <= 0f)
			{
				this.CreateButton.AgeTooltip.Content = "%ArmyActionNotEnoughMovementToTransferDescription";
				return false;
			}
		}
		if (DepartmentOfDefense.GetAvailablePositionsForArmyCreation(this.City).Count == 0)
		{
			this.CreateButton.AgeTooltip.Content = "%NoPositionAvailableToCreateNewArmy";
			return false;
		}
		this.CreateButton.AgeTooltip.Content = "%CreateTabOKDescription";
		return true;
	}

	private void OnCreateCB(GameObject obj)
	{
		// Positions are recomputed at click time, and the first one is used for the new army.
		List<WorldPosition> availablePositionsForArmyCreation = DepartmentOfDefense.GetAvailablePositionsForArmyCreation(this.City);
		if (availablePositionsForArmyCreation != null && availablePositionsForArmyCreation.Count > 0)
		{
			// Disables the panel's input while the order is in flight.
			base.AgeTransform.Enable = false;
			OrderTransferGarrisonToNewArmy order = new OrderTransferGarrisonToNewArmy(this.City.Empire.Index, this.City.GUID, this.selectedUnits.ConvertAll<GameEntityGUID>((Unit unit) => unit.GUID).ToArray(), availablePositionsForArmyCreation[0], StaticString.Empty, false);
			Ticket ticket;
			this.playerControllerRepositoryService.ActivePlayerController.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnCreateResponse));
		}
		// The selection is cleared whether or not an order was posted.
		this.UnselectAll();
	}

	private IEnumerator DeferredCreateArmy(Army army)
	{
		// Waits one frame before selecting and centering the new army.
		yield return null;
		if (army != null)
		{
			IViewService service = Services.GetService<IViewService>();
			if (service != null)
			{
				service.SelectAndCenter(army, true);
			}
		}
		yield break;
	}

	/// <summary>
	/// Fills the localized template's placeholders; for a template "$Number/$Max" with 3 and 5, the
	/// result is "3/5".
	/// </summary>
	private string GenerateTitle(string localizationString, int unitNumber, int unitNumberMax, int militiaNumber, int militiaNumberMax)
	{
		string title = AgeLocalizer.Instance.LocalizeString(localizationString).Replace("$Number", unitNumber.ToString()).Replace("$Max", unitNumberMax.ToString());
		return title.Replace("$MilitiaNumber", militiaNumber.ToString()).Replace("$MilitiaMax", militiaNumberMax.ToString());
	}
}
