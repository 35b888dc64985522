using System.Linq;
using Cyrotor;

/// <summary>
/// Cursor of the battle that casts a spell: activated with the encounter's cursor target, the
/// world encounter and the spell definition, it casts the spell on the tile of the battle zone
/// the player left-clicks (buying it out for the player's contender) and goes back to the previous
/// cursor; a right click goes back without casting.
/// </summary>
public class EncounterSpellCursor : EncounterWorldCursor
{
	public EncounterSpellCursor()
	{
		this.IsAbleToBackOnRightClick = true;
	}

	public SpellDefinition SpellDefinition { get; private set; }

	protected override void OnCursorActivate(params object[] parameters)
	{
		base.OnCursorActivate(parameters);
		this.SpellDefinition = (parameters != null) ? parameters.OfType<SpellDefinition>().FirstOrDefault() : null;
		if (this.SpellDefinition == null)
		{
			Diagnostics.LogError("The spell cursor was activated without a spell definition.");
			this.Back();
		}
	}

	protected override void OnCursorDeactivate()
	{
		this.SpellDefinition = null;
		base.OnCursorDeactivate();
	}

	protected override void OnCursorClick(Cyrotor.Unity.View.MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		base.OnCursorClick(mouseButton, cursorTargets);
		switch (mouseButton)
		{
		case Cyrotor.Unity.View.MouseButton.Left:
			{
				WorldPosition targetPosition = WorldCursor.HighlightedWorldPosition;
				if (this.SpellDefinition == null || this.Encounter == null || this.Contenders == null || this.Contenders.Length == 0 || !targetPosition.IsValid)
				{
					return;
				}

				if (this.Encounter.BattleZone != null && !this.Encounter.BattleZone.Contains(targetPosition))
				{
					return;
				}

				OrderBuyoutSpellAndPlayBattleAction order = new OrderBuyoutSpellAndPlayBattleAction(this.Encounter.GUID, this.Contenders[0].GUID, targetPosition, this.SpellDefinition);
				this.PlayerControllerRepositoryService.ActivePlayerController.PostOrder(order);
				this.Back();
				break;
			}
		}
	}
}
