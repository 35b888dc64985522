using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// An army action that the army may not take again for a number of turns once taken. The order
/// the action posts carries the duration (ComputeCooldownDuration); the cooldown then runs in the
/// game's cooldown service, keyed by the army, from the turn it started.
/// </summary>
public class ArmyActionWithCooldown : ArmyAction
{
	public static readonly StaticString NoCanDoWhileCooldownInProgress = "ArmyActionCooldownInProgress";

	/// <summary>
	/// The number of turns the army waits after taking the action (0: no cooldown).
	/// </summary>
	[XmlElement]
	public float CooldownDuration { get; set; }

	/// <summary>
	/// The turns the army waits once it takes the action (the action's duration, never below 0).
	/// </summary>
	public float ComputeCooldownDuration(Army army)
	{
		return Math.Max(0f, this.CooldownDuration);
	}

	/// <summary>
	/// The turns left before the army may take the action again (0 when it has no cooldown
	/// running). A cooldown started on turn 3 for 2 turns leaves 1 turn on turn 4 and ends on
	/// turn 5.
	/// </summary>
	public float ComputeRemainingCooldownDuration(Army army)
	{
		if (army == null)
		{
			return 0f;
		}
		IGameService gameService = Services.GetService<IGameService>();
		Game game = (gameService == null) ? null : (gameService.Game as Game);
		if (game == null)
		{
			return 0f;
		}
		ICooldownManagementService cooldownManagementService = game.Services.GetService<ICooldownManagementService>();
		Cooldown cooldown;
		if (cooldownManagementService == null || !cooldownManagementService.TryGetCooldown(army.GUID, out cooldown))
		{
			return 0f;
		}
		return Math.Max(0f, cooldown.TurnWhenStarted + cooldown.Duration - game.Turn);
	}

	protected bool CheckCooldownPrerequisites(Army army)
	{
		if (army == null)
		{
			throw new ArgumentNullException("army");
		}
		return this.ComputeRemainingCooldownDuration(army) <= 0f;
	}
}
