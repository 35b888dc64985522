/*
 * A queued pawn event that moves a pawn in a straight line from its current local position to a
 * waypoint, ending at a given orientation. Execute runs once and hands a two-point path to the
 * pawn's tracking. The event counts as finished once it has executed and the pawn has stopped
 * tracking.
 */
using UnityEngine;


public class WorldBattleEventWarMove : WorldBattleEvent<WorldBattlePawn>
{
	public static float DefaultDuration = 0.75f;

	public Vector3 DestinationWaypoint { get; private set; }
	public float Duration { get; private set; }
	public float RotationSpeedScaleFactor { get; private set; }
	public WorldOrientation FinalOrientation { get; set; }


	public WorldBattleEventWarMove(WorldBattlePawn context,
								Vector3 destinationWaypoint,
								WorldOrientation finalOrientation,
								float duration,
								float rotationSpeedScaleFactor)
	: base(context)
	{
		DestinationWaypoint = destinationWaypoint;
		Duration = duration;
		FinalOrientation = finalOrientation;
		RotationSpeedScaleFactor = rotationSpeedScaleFactor;
	}

	public override bool IsFinished
	{
		get
		{
			return !NeedExecution && !Context.IsTracking;
		}
	}

	public override void Execute()
	{
		NeedExecution = false;
		// When the pawn is already in place and oriented, no tracking starts.
		if (Context.transform.localPosition == DestinationWaypoint
						&& Context.FinalWorldOrientation == FinalOrientation && Context.OrientationOffset == 0)
		{
			return;
		}

		Vector3[] path = { Context.transform.localPosition, DestinationWaypoint };
		// Track takes an end time rather than a length, e.g. Game.Time 10.0 plus 0.75 gives 10.75.
		double duration = Game.Time + Duration;
		float sensitivity = 0.0f;
        Context.Track(path, duration, sensitivity, FinalOrientation, RotationSpeedScaleFactor);
	}
}
