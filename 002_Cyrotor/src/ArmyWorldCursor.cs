using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;

/// <summary>
/// The world cursor while an army is selected (given as its world army, or as the army itself):
/// the world screen shows the army's panel. A right click on a tile sends an army of the active
/// empire there (an OrderGoTo). The cursor goes back to the default one when the game ends.
/// </summary>
public class ArmyWorldCursor : WorldCursor
{
	public ArmyWorldCursor()
	{
		// A right click sends the army: it does not go back to the default cursor first.
		this.IsAbleToBackOnRightClick = false;
	}

	public Army Army { get; private set; }

	public WorldArmy WorldArmy { get; private set; }

	[Cyrotor.Unity.Framework.Ancillary]
	protected IPlayerControllerRepositoryService PlayerControllerRepositoryService { get; private set; }

	/// <summary>
	/// Whether the active player can give orders to the selected army: it is the player's own.
	/// </summary>
	public bool CanOrderArmy
	{
		get
		{
			return this.Army != null && this.PlayerControllerRepositoryService != null && this.PlayerControllerRepositoryService.ActivePlayerController != null && this.Army.Empire == this.PlayerControllerRepositoryService.ActivePlayerController.Empire;
		}
	}

	protected override void GameChange(IGame game)
	{
		base.GameChange(game);
		if (game != null)
		{
			this.PlayerControllerRepositoryService = game.Services.GetService<IPlayerControllerRepositoryService>();
		}
		else
		{
			this.PlayerControllerRepositoryService = null;
			this.Army = null;
			this.WorldArmy = null;
		}
	}

	protected override void OnCursorActivate(bool activate, params object[] parameters)
	{
		base.OnCursorActivate(activate, parameters);
		this.Army = null;
		this.WorldArmy = null;
		if (!activate || parameters == null)
		{
			return;
		}
		this.WorldArmy = parameters.OfType<WorldArmy>().FirstOrDefault();
		this.Army = (this.WorldArmy != null) ? this.WorldArmy.Army : parameters.OfType<Army>().FirstOrDefault();
		if (this.Army == null)
		{
			Diagnostics.LogWarning("The army world cursor was given no army.");
			return;
		}
		base.Focus(this.Army, false);
	}

	protected override void OnCursorClick(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		base.OnCursorClick(mouseButton, cursorTargets);
		if (mouseButton != MouseButton.Right || !WorldCursor.HighlightedWorldPosition.IsValid || !this.CanOrderArmy)
		{
			return;
		}
		if (WorldCursor.HighlightedWorldPosition == this.Army.WorldPosition || this.Army.IsInEncounter)
		{
			return;
		}
		OrderGoTo order = new OrderGoTo(this.Army.Empire.Index, this.Army.GUID, WorldCursor.HighlightedWorldPosition);
		this.PlayerControllerRepositoryService.ActivePlayerController.PostOrder(order);
	}
}
