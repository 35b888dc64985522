/*
 * Helpers for a six-step orientation: moving one step toward another orientation, giving the
 * signed step count, and turning an orientation into a rotation about an axis at 60 degrees per
 * step. Undefined propagates through Lerp and Rotate.
 */
using System;
using UnityEngine;

public static class WorldOrientationExtension
{
	/// <summary>
	/// Steps one notch toward other by the shorter way, or returns other directly when it is
	/// opposite (delta ±3). For example, 0 to 5 gives 5, 5 to 0 gives 0, and 3 to 1 gives 2.
	/// </summary>
	public static WorldOrientation Lerp(this WorldOrientation worldOrientation, WorldOrientation other)
	{
		if (worldOrientation == other)
		{
			return worldOrientation;
		}
		if (worldOrientation == WorldOrientation.Undefined || other == WorldOrientation.Undefined)
		{
			return WorldOrientation.Undefined;
		}
		int orientationDelta = (int)other - (int)worldOrientation;
		if (Math.Abs(orientationDelta) == 3)
		{
			return (WorldOrientation)(((int)worldOrientation + 3) % 6);
		}
		if (orientationDelta > 3)
		{
			return (WorldOrientation)(((int)worldOrientation + 5) % 6);
		}
		if (orientationDelta < -3 || orientationDelta > 0)
		{
			return (WorldOrientation)(((int)worldOrientation + 1) % 6);
		}
		return (WorldOrientation)(((int)worldOrientation + 5) % 6);
	}

	/// <summary>
	/// Gives the signed shorter step count in the range -2 to 3. For example, delta 5 gives -1,
	/// delta -5 gives 1, and an opposite orientation gives 3.
	/// </summary>
	public static int LerpDirection(this WorldOrientation worldOrientation, WorldOrientation other)
	{
		if (worldOrientation == other)
		{
			return 0;
		}
		if (worldOrientation == WorldOrientation.Undefined || other == WorldOrientation.Undefined)
		{
			return 0;
		}
		int orientationDelta = (int)other - (int)worldOrientation;
		if (Math.Abs(orientationDelta) == 3)
		{
			return 3;
		}
		if (orientationDelta > 3)
		{
			return orientationDelta - 6;
		}
		if (orientationDelta < -3 || orientationDelta > 0)
		{
			return (6 + orientationDelta) % 6;
		}
		return orientationDelta;
	}

	/// <summary>
	/// Orientation 0 maps to 90 degrees and each step subtracts 60, so 1 maps to 30; the offset is
	/// added in degrees before the subtraction.
	/// </summary>
	public static Quaternion ToQuaternion(this WorldOrientation worldOrientation)
	{
		return Quaternion.AngleAxis(90f - (int)worldOrientation * 60f, Vector3.up);
	}

	public static Quaternion ToQuaternion(this WorldOrientation worldOrientation, int offset)
	{
		return Quaternion.AngleAxis(90f - (offset + (int)worldOrientation * 60f), Vector3.up);
	}

	public static Quaternion ToQuaternion(this WorldOrientation worldOrientation, Vector3 axis)
	{
		return Quaternion.AngleAxis(90f - (int)worldOrientation * 60f, axis);
	}

	public static WorldOrientation Rotate(this WorldOrientation orientation, int angle)
	{
		if (orientation == WorldOrientation.Undefined)
		{
			return WorldOrientation.Undefined;
		}
		// This keeps the sum non-negative before the modulo: orientation 1 with angle -7 gives -1
		// + 6 = 5, and (1 + 5) % 6 = 0.
		angle = angle % 6 + 6;
		return (WorldOrientation)(((int)orientation + angle) % 6);
	}
}
