/*
 * Checks Bezier path building: an interpolated path through three waypoints with a right-angle
 * corner, and a straight four-unit path whose slowed ends lengthen its timing. BuildCurve must run
 * before arcs, length or time coefficient are read.
 */
using Cyrotor.Math;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	public class WorldBezierTests
	{
		[Fact]
		public void InterpolatedPathGoesThroughItsWaypoints()
		{
			Vector3[] waypoints = new Vector3[] { Vector3.zero, new Vector3(2f, 0f, 0f), new Vector3(2f, 0f, 2f) };
			BezierPathDetailedInterpolation path = new BezierPathDetailedInterpolation(waypoints, 0.1f, 0f, 0f, 0f, 0f, 0.3f);
			path.BuildCurve();
			Vector3 position = Vector3.zero;
			Quaternion rotation = Quaternion.identity;
			BezierPathDetailed.ArcData arc = null;
			Assert.True(path.GetCurvePositionAndRotation(0f, ref arc, ref position, ref rotation));
			Assert.Equal(0f, position.magnitude, 3);
			Assert.Equal(1f, path.RequestedTimeCoef, 3);
			// The first segment runs along +x and the last along +z, so their arc directions
			// differ by about 90 degrees.
			Assert.InRange(Vector3.Angle(path.GetArcByIndex(0).Direction, path.GetArcByIndex(path.GetArcsCount() - 1).Direction), 85f, 95f);
			// A time past the end returns false, yet still leaves the position at the last
			// waypoint and the arc on the last arc.
			Assert.False(path.GetCurvePositionAndRotation(path.CurveLength + 1f, ref arc, ref position, ref rotation));
			Assert.Equal(0f, (position - waypoints[2]).magnitude, 3);
			Assert.Same(path.GetArcByIndex(path.GetArcsCount() - 1), arc);
			bool throughCorner = false;
			for (int index = 0; index < path.GetArcsCount(); index++)
			{
				throughCorner |= (path.GetArcByIndex(index).Position - waypoints[1]).magnitude < 0.001f;
			}

			Assert.True(throughCorner);
		}

		[Fact]
		public void SlowedEndsMakeTheCurveLonger()
		{
			BezierPathDetailed path = new BezierPathDetailed(new Vector3[] { Vector3.zero, new Vector3(4f, 0f, 0f) }, 0.05f, 0f, 0.5f, 1f, 1f);
			path.BuildCurve();
			Assert.Equal(4f, path.CurveLength, 3);
			Assert.True(path.GetArcByIndex(0).SpeedCoef < 0.6f);
			Assert.Equal(1f, path.GetArcByIndex(path.GetArcsCount() / 2).SpeedCoef, 3);
			Assert.True(path.RequestedTimeCoef > 1.1f);
			// An index equal to the arc count is one past the end and gives null.
			Assert.Null(path.GetArcByIndex(path.GetArcsCount()));
		}
	}
}
