using UnityEngine;

/// <summary>
/// Small computations shared by the world's geometry.
/// </summary>
public static class Helper
{
	/// <summary>
	/// The same angle brought into [0, 2π), in radians; Mathf.Atan2 for instance gives (-π, π].
	/// </summary>
	public static float GetPositiveAngle(float angle)
	{
		angle %= 2f * Mathf.PI;
		if (angle < 0f)
		{
			angle += 2f * Mathf.PI;
		}

		return angle;
	}
}
