using System;
using UnityEngine;

public static class WorldOrientationExtension
{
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
		int num = (int)other - (int)worldOrientation;
		if (Math.Abs(num) == 3)
		{
			return (WorldOrientation)(((int)worldOrientation + 3) % 6);
		}
		if (num > 3)
		{
			return (WorldOrientation)(((int)worldOrientation + 5) % 6);
		}
		if (num < -3 || num > 0)
		{
			return (WorldOrientation)(((int)worldOrientation + 1) % 6);
		}
		return (WorldOrientation)(((int)worldOrientation + 5) % 6);
	}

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
		int num = (int)other - (int)worldOrientation;
		if (Math.Abs(num) == 3)
		{
			return 3;
		}
		if (num > 3)
		{
			return num - 6;
		}
		if (num < -3 || num > 0)
		{
			return (6 + num) % 6;
		}
		return num;
	}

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
		angle = angle % 6 + 6;
		return (WorldOrientation)(((int)orientation + angle) % 6);
	}
}
