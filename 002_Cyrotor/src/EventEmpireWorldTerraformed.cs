/*
 * Game event listing the tiles an empire terraformed, with the terraforming empire kept as its own
 * property.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventEmpireWorldTerraformed : GameEvent
{
	public EventEmpireWorldTerraformed(Cyrotor.Unity.Game.Empire terraformingEmpire, WorldPosition[] terraformedTiles) : base(terraformingEmpire, EventEmpireWorldTerraformed.Name, new object[0])
	{
		this.TerraformingEmpire = terraformingEmpire;
		// Only the array reference is stored, so later changes the caller makes to the array show
		// through TerraformedTiles.
		this.TerraformedTiles = terraformedTiles;
	}

	public static readonly new StaticString Name = new StaticString("EventEmpireWorldTerraformed");

	public Cyrotor.Unity.Game.Empire TerraformingEmpire { get; private set; }

	public WorldPosition[] TerraformedTiles { get; private set; }
}
