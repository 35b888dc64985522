using System;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Same placement rules and preview as colonization, but posts resettle orders instead and plays no
/// sound.
/// </summary>
public class ArmyActionResettleWorldPlacementCursor : ArmyActionColonizationWorldPlacementCursor
{
	public ArmyActionResettleWorldPlacementCursor()
	{
	}

	protected override void ValidatePath()
	{
		bool flag = false;
		bool flag2 = false;
		bool flag3 = false;
		flag = this.AcceptDistrictTypeCenter(WorldCursor.HighlightedWorldPosition, out flag2, out flag3);
		flag &= flag3;
		flag &= this.departmentOfTheInterior.CanColonizeRegion(WorldCursor.HighlightedWorldPosition, this.ArmyAction, true);
		if (this.TemporaryWorldPath != null)
		{
			// More than one step means the army must travel first; otherwise it resettles where it
			// stands.
			if (this.TemporaryWorldPath.Length > 1 && flag)
			{
				OrderGoToAndResettle order = new OrderGoToAndResettle(this.Army.Empire.Index, this.Army.GUID, this.ArmyAction.Name, this.TemporaryWorldPath);
				this.PlayerControllerRepositoryService.ActivePlayerController.PostOrder(order);
			}
			else if (flag)
			{
				OrderResettle order2 = new OrderResettle(this.Army.Empire.Index, this.Army.GUID, this.ArmyAction.Name);
				this.PlayerControllerRepositoryService.ActivePlayerController.PostOrder(order2);
			}
			this.PathRendererService.RemovePath(this.TemporaryWorldPath);
			this.LastHighlightedWorldPosition = WorldPosition.Invalid;
			return;
		}
		if (flag)
		{
			OrderResettle order3 = new OrderResettle(this.Army.Empire.Index, this.Army.GUID, this.ArmyAction.Name);
			this.PlayerControllerRepositoryService.ActivePlayerController.PostOrder(order3);
		}
	}
}
