using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Game;

/// <summary>
/// The world cursor while a village is selected (the world screen shows the village's panel):
/// only a village that the empire has converted can be selected.
/// </summary>
public class VillageWorldCursor : WorldCursor
{
	public Village Village { get; private set; }

	[Cyrotor.Unity.Framework.Ancillary]
	protected IPlayerControllerRepositoryService PlayerControllerRepositoryService { get; private set; }

	/// <summary>
	/// True only when both are given and the village is converted by the empire.
	/// </summary>
	public static bool CheckWhetherCanSelectVillage(Empire empire, Village village)
	{
		return empire != null && village != null && village.HasBeenConverted && village.Converter != null && village.Converter.Index == empire.Index;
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
			this.Village = null;
		}
	}

	protected override void OnCursorActivate(bool activate, params object[] parameters)
	{
		base.OnCursorActivate(activate, parameters);
		this.Village = null;
		if (!activate || parameters == null)
		{
			return;
		}
		Village village = parameters.OfType<Village>().FirstOrDefault();
		Empire empire = (this.PlayerControllerRepositoryService != null && this.PlayerControllerRepositoryService.ActivePlayerController != null) ? (this.PlayerControllerRepositoryService.ActivePlayerController.Empire as Empire) : null;
		if (!VillageWorldCursor.CheckWhetherCanSelectVillage(empire, village))
		{
			Diagnostics.LogWarning("Cannot select this village...");
			return;
		}
		this.Village = village;
		base.Focus(this.Village, false);
	}
}
