/// <summary>
/// The developers' world cursor (toggled with G in alpha builds or with the modding tools): it
/// highlights and selects whatever is on the map, through the fog of war and whoever owns it.
/// </summary>
public class GodWorldCursor : WorldCursor
{
	public override bool ValidateHighlight(Cyrotor.Unity.View.CursorTarget cursorTarget)
	{
		return cursorTarget != null && cursorTarget.ValidateHighlight();
	}

	public override bool ValidateSelection(Cyrotor.Unity.View.CursorTarget cursorTarget)
	{
		return base.AllowSelection && cursorTarget != null && cursorTarget.ValidateSelection();
	}
}
