/// <summary>
/// Turns new battle events and pawn interruption back on, then queues an Idle flag event with no
/// delay on every living pawn; the attack, defense and move states post a change to this state when
/// they finish.
/// </summary>
public class WorldBattleUnitState_Idle : WorldBattleUnitState
{
	public WorldBattleUnitState_Idle(WorldBattleUnit battleUnit) : base(battleUnit)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.BattleUnit.CheckNewBattleEvents = true;
		this.BattleUnit.PawnsCanBeInterrupted = true;
		for (int i = 0; i < this.BattleUnit.WorldPawns.Length; i++)
		{
			WorldBattlePawn worldBattlePawn = this.BattleUnit.WorldPawns[i];
			if (worldBattlePawn.IsAlive)
			{
				WorldBattleEventPawnFlags battleEvent = new WorldBattleEventPawnFlags(worldBattlePawn, WorldPawnAnimatorConstraint.PawnFlags.Idle, 0f);
				worldBattlePawn.Enqueue(battleEvent);
			}
		}
	}
}
