/*
 * Applies a simulation property change instruction to a target battle unit in one Execute call,
 * finishing at once. The context unit is only kept by the base class and is not used here.
 */
using Cyrotor;

public class WorldBattleEventSimulationPropertyChange : WorldBattleEvent<WorldBattleUnit>
{
    public SimulationPropertyChangeInstruction Instruction { get; set; }
    public WorldBattleUnit Target { get; set; }

    public WorldBattleEventSimulationPropertyChange(WorldBattleUnit context, SimulationPropertyChangeInstruction instruction, WorldBattleUnit target)
        : base(context)
    {
        this.Instruction = instruction;
        this.Target = target;
        // Target is asserted at construction because Execute calls into it without its own check.
        Diagnostics.Assert(this.Target != null);
    }

    public override bool IsFinished
    {
        get
        {
            if (this.NeedExecution)
            {
                return false;
            }

            return true;
        }
    }

    public override void Execute()
    {
        this.NeedExecution = false;
        this.Target.ApplySimulationPropertyChangeInstruction(this.Instruction);
    }
}
