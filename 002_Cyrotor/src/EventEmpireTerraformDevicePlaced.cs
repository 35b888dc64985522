/*
 * Game event recording which empire placed a terraform device and the world position where it was
 * placed.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventEmpireTerraformDevicePlaced : GameEvent
{
	public EventEmpireTerraformDevicePlaced(Cyrotor.Unity.Game.Empire terraformingEmpire, WorldPosition terraformDeviceWorldPosition) : base(terraformingEmpire, EventEmpireTerraformDevicePlaced.Name, new object[0])
	{
		// The empire goes to the base and is also stored here as TerraformingEmpire.
		this.TerraformingEmpire = terraformingEmpire;
		this.TerraformDeviceWorldPosition = terraformDeviceWorldPosition;
	}

	/// <summary>
	/// Unlike most events here, the name is readonly and built with an explicit StaticString
	/// constructor.
	/// </summary>
	public static readonly new StaticString Name = new StaticString("EventEmpireTerraformDevicePlaced");

	public Cyrotor.Unity.Game.Empire TerraformingEmpire { get; private set; }

	public WorldPosition TerraformDeviceWorldPosition { get; private set; }
}
