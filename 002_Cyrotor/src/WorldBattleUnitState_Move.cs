/*
 * Moves a battle unit along a path over a scaled time. Begin starts pawn tracking toward the end
 * of the path and tells the alteration controller that a move has started; End tells it the move
 * has stopped, whether aborted or not. Run returns to Idle once no pawn is tracking. For
 * submersible units, Run also notifies each pawn's alteration controller whenever the pawn
 * barycenter reaches a new position on the path.
 */
using Cyrotor;
using System;
using System.Linq;
using UnityEngine;

public class WorldBattleUnitState_Move : WorldBattleUnitState
{
	public WorldBattleUnitState_Move(WorldBattleUnit battleUnit) : base(battleUnit)
	{
	}

	public WorldOrientation FinalOrientation { get; set; }

	public WorldPosition[] Path { get; private set; }

	public float Duration { get; private set; }

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		// parameters[0] is the path, parameters[1] a boxed int orientation (the unboxing needs
		// exactly an int), and parameters[2] a boxed float duration.
		Diagnostics.Assert(parameters.Length >= 3);
		this.Path = (WorldPosition[])parameters[0];
		this.FinalOrientation = (WorldOrientation)((int)parameters[1]);
		this.Duration = (float)parameters[2];
		if (this.BattleUnit.SpeedScaleFactor > 0f)
		{
			this.Duration /= this.BattleUnit.SpeedScaleFactor;
		}
		this.BattleUnit.CheckNewBattleEvents = false;
		this.BattleUnit.PawnsCanBeInterrupted = true;
		this.enableSubmersibleHack = this.BattleUnit.EncounterUnit.UnitDuplicatedSimulationObject.Tags.Contains(DownloadableContent16.UnitAbilitySubmersible);
		if (this.enableSubmersibleHack)
		{
			this.lastSubmersiblePositionIndex = -1;
		}
		// Tracking must finish by Game.Time plus the scaled duration; the path must be non-empty,
		// since its last entry becomes the destination.
		this.BattleUnit.StartPawnTracking(this.Path, Game.Time + (double)this.Duration, false, this.FinalOrientation, PathfindingFlags.IgnoreSieges | PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreOtherEmpireDistrict | PathfindingFlags.IgnoreDiplomacy | PathfindingFlags.IgnoreEncounterAreas | PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnorePOI, false, this.BattleUnit.SpeedScaleFactor);
		this.BattleUnit.MoveTo(this.Path[this.Path.Length - 1], this.FinalOrientation);
		if (this.BattleUnit.AlterationController != null)
		{
			this.BattleUnit.AlterationController.NotifyEvent(Alteration.Events.AlterationUnitMove, new object[]
			{
				Alteration_UnitMove.Action.Start
			});
		}
	}

	public override void End(bool abort)
	{
		base.End(abort);
		if (this.BattleUnit.AlterationController != null)
		{
			this.BattleUnit.AlterationController.NotifyEvent(Alteration.Events.AlterationUnitMove, new object[]
			{
				Alteration_UnitMove.Action.Stop
			});
		}
	}

	public override void Run()
	{
		base.Run();
		bool allPawnsStopped = true;
		for (int i = 0; i < this.BattleUnit.WorldPawns.Length; i++)
		{
			if (this.BattleUnit.WorldPawns[i].IsTracking)
			{
				allPawnsStopped = false;
				break;
			}
		}
		if (allPawnsStopped)
		{
			this.BattleUnit.PostStateChange(typeof(WorldBattleUnitState_Idle), new object[0]);
		}
		else if (this.enableSubmersibleHack && this.BattleUnit.PawnBarycenterDummy != null)
		{
			WorldPosition worldPosition = this.BattleUnit.GlobalPositionningService.GetWorldPosition(this.BattleUnit.PawnBarycenterDummy.transform.position);
			int pathIndex = Array.IndexOf<WorldPosition>(this.Path, worldPosition);
			WorldPosition[] path = this.Path;
			// Only positions on the path count, and the same index never notifies twice in a row;
			// lastSubmersiblePositionIndex starts at -1, so the first match fires.
			if (pathIndex != -1 && pathIndex != this.lastSubmersiblePositionIndex)
			{
				this.lastSubmersiblePositionIndex = pathIndex;
				for (int j = 0; j < this.BattleUnit.WorldPawns.Length; j++)
				{
					this.BattleUnit.WorldPawns[j].AlterationController.NotifyEvent(Alteration.Events.UnitPositionChanged, new object[]
					{
						path[pathIndex]
					});
				}
			}
		}
	}

	private bool enableSubmersibleHack;

	private int lastSubmersiblePositionIndex;
}
