/*
 * Resettlement variant of the colonisation cursor. It keeps all of the preview, path and highlight
 * behaviour and changes only the order posted on a valid click.
 */
using System;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

public class ArmyActionResettleWorldPlacementCursor : ArmyActionColonizationWorldPlacementCursor
{
	public ArmyActionResettleWorldPlacementCursor()
	{
	}

	/// <summary>
	/// Uses the same checks as the colonisation version, including CanColonizeRegion. With a
	/// preview path of more than one entry, it posts OrderGoToAndResettle carrying the path;
	/// otherwise it posts OrderResettle. No sound is played, and without a preview path only the
	/// in-place order is possible.
	/// </summary>
	protected override void ValidatePath()
	{
		bool canResettle = false;
		bool isConstructible = false;
		bool hasBeenExplored = false;
		canResettle = this.AcceptDistrictTypeCenter(WorldCursor.HighlightedWorldPosition, out isConstructible, out hasBeenExplored);
		canResettle &= hasBeenExplored;
		canResettle &= this.departmentOfTheInterior.CanColonizeRegion(WorldCursor.HighlightedWorldPosition, this.ArmyAction, true);
		if (this.TemporaryWorldPath != null)
		{
			if (this.TemporaryWorldPath.Length > 1 && canResettle)
			{
				OrderGoToAndResettle order = new OrderGoToAndResettle(this.Army.Empire.Index, this.Army.GUID, this.ArmyAction.Name, this.TemporaryWorldPath);
				this.PlayerControllerRepositoryService.ActivePlayerController.PostOrder(order);
			}
			else if (canResettle)
			{
				OrderResettle order = new OrderResettle(this.Army.Empire.Index, this.Army.GUID, this.ArmyAction.Name);
				this.PlayerControllerRepositoryService.ActivePlayerController.PostOrder(order);
			}
			this.PathRendererService.RemovePath(this.TemporaryWorldPath);
			this.LastHighlightedWorldPosition = WorldPosition.Invalid;
			return;
		}
		if (canResettle)
		{
			OrderResettle order = new OrderResettle(this.Army.Empire.Index, this.Army.GUID, this.ArmyAction.Name);
			this.PlayerControllerRepositoryService.ActivePlayerController.PostOrder(order);
		}
	}
}
