/*
 * Leader panel for a city's governor. It binds only when the garrison is a City, shows the
 * automation group to the owner, and forwards bind, refresh and unbind to an optional AI drop
 * list. A chosen hero is assigned by posting an OrderChangeHeroAssignment through the active
 * player controller.
 */
using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class CityGovernorPanel : LeaderBasePanel
{
	public AgeTransform AutomateGroup;

	public AIDropList AIDropList;

	public City City { get; private set; }

	public override void Bind(IGarrison garrison)
	{
		base.Bind(garrison);
		// A garrison that is not a City leaves City null and skips the setup below.
		this.City = (garrison as City);
		if (this.City == null)
		{
			return;
		}
		this.AutomateGroup.Visible = !base.IsOtherEmpire;
		if (this.AIDropList != null)
		{
			this.AIDropList.Bind(this.City, base.gameObject);
		}
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		if (this.AIDropList != null)
		{
			this.AIDropList.RefreshContent();
		}
	}

	public override void Unbind()
	{
		if (this.AIDropList != null)
		{
			this.AIDropList.Unbind();
		}
		if (this.City != null)
		{
			this.City = null;
		}
		base.Unbind();
	}

	protected override bool CheckLeaderAbility(Unit unit)
	{
		return unit != null;
	}

	protected override void RefreshButtons()
	{
		base.RefreshButtons();
		// The drop list follows interactionsAllowed, like the base panel's buttons.
		this.AIDropList.GetComponent<AgeTransform>().Enable = this.interactionsAllowed;
	}

	protected override void RefreshAssignButton()
	{
		base.RefreshAssignButton();
	}

	private void OnAIGovernorUpdated()
	{
		this.RefreshContent();
	}

	/// <summary>
	/// Posts an order assigning the hero to this city, on behalf of the city's empire.
	/// </summary>
	private void ValidateHeroChoice(Unit hero)
	{
		OrderChangeHeroAssignment order = new OrderChangeHeroAssignment(this.City.Empire.Index, hero.GUID, this.City.GUID);
		IPlayerControllerRepositoryService service = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
		service.ActivePlayerController.PostOrder(order);
	}
}
