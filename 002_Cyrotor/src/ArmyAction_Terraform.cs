/*
 * Decides whether an army may place a terraforming device, and posts the order that buys and
 * places one. CanExecute runs the base checks first. It then refuses naval armies and any
 * parameters, then applies the faction and battle checks of ArmyCanTerraform, then action points
 * and resources. Each refusal adds one reason to failureFlags and stops there.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;

[ArmyActionTerraformWorldPlacementCursor]
public class ArmyAction_Terraform : ArmyAction
{
	public static readonly StaticString NoCanDoWhileMinorUnitsOnly = "TerraformArmyActionNeedsMajorUnits";

	public override bool CanExecute(Army army, ref List<StaticString> failureFlags, params object[] parameters)
	{
		if (!base.CanExecute(army, ref failureFlags, parameters))
		{
			return false;
		}
		if (army.IsNaval)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}
		// The action takes no parameters; passing any at all refuses it.
		if (parameters != null && parameters.Length > 0)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}
		if (!ArmyCanTerraform(army, failureFlags))
		{
			return false;
		}
		if (!CheckActionPointsPrerequisites(army))
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileNotEnoughActionPointsLeft);
			return false;
		}
		if (!CheckResourcesPrerequisites(army))
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileNotEnoughResources);
			return false;
		}
		return true;
	}

	public StaticString GetTerraformDeviceDefinitionName()
	{
		IDatabase<TerraformDeviceDefinition> database = Databases.GetDatabase<TerraformDeviceDefinition>(false);
		Cyrotor.Diagnostics.Assert(database != null);
		TerraformDeviceDefinition[] values = database.GetValues();
		// Only the first definition in the database is used; an empty database gives the empty
		// name.
		if (values.Length > 0)
		{
			return values[0].Name;
		}
		return StaticString.Empty;
	}

	public override void Execute(Army army, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
	{
		ticket = null;
		OrderBuyoutAndPlaceTerraformationDevice order = new OrderBuyoutAndPlaceTerraformationDevice(army.Empire.Index, army.GUID, Name, "TerraformDevice1");
		Cyrotor.Diagnostics.Assert(playerController != null);
		playerController.PostOrder(order, out ticket, ticketRaisedEventHandler);
	}

	/// <summary>
	/// failureFlags is optional; without it the same checks run and only the result is returned.
	/// </summary>
	private bool ArmyCanTerraform(Army army, List<StaticString> failureFlags = null)
	{
		if (army.Empire == null || army.Empire.Faction == null)
		{
			if (failureFlags != null)
			{
				failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			}
			return false;
		}
		// Only empires whose simulation object carries this tag may terraform.
		bool hasTerraformTrait = army.Empire.SimulationObject.Tags.Contains("FactionTraitFlames1");
		if (!hasTerraformTrait)
		{
			if (failureFlags != null)
			{
				failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			}
			return false;
		}
		// Checked last, so an empire without the tag reports that reason even while its army is in
		// battle.
		if (army.IsInEncounter)
		{
			if (failureFlags != null)
			{
				failureFlags.Add(ArmyAction.NoCanDoWhileLockedInBattle);
			}
			return false;
		}
		return true;
	}
}
