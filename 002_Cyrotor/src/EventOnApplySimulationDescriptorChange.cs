/*
 * Game event recording a simulation descriptor change applied to a world battle unit; the event's
 * empire is taken from that unit's garrison.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventOnApplySimulationDescriptorChange : GameEvent
{
	/// <summary>
	/// The base call reads target.Unit.Garrison.Empire, so target, its unit and that garrison must
	/// all be non-null.
	/// </summary>
	public EventOnApplySimulationDescriptorChange(WorldBattleUnit target, SimulationDescriptorChangeInstruction simulationDescriptorChangeInstruction) : base(target.Unit.Garrison.Empire, EventOnApplySimulationDescriptorChange.Name, new object[0])
	{
		this.Target = target;
		this.SimulationDescriptorChangeInstruction = simulationDescriptorChangeInstruction;
	}

	public static new StaticString Name = "EventOnApplySimulationDescriptorChange";

	public WorldBattleUnit Target { get; private set; }

	public SimulationDescriptorChangeInstruction SimulationDescriptorChangeInstruction { get; private set; }
}
