namespace Cyrotor.Extensions
{
	using UnityEngine;

	/// <summary>
	/// Extensions of the engine's 2D vectors.
	/// </summary>
	public static class Vector2Extension
	{
		/// <summary>
		/// The angle of the vector from the X axis, counterclockwise, in radians in [0, 2π).
		/// </summary>
		public static float PositiveAngle(this Vector2 vector)
		{
			float angle = Mathf.Atan2(vector.y, vector.x);
			if (angle < 0f)
			{
				angle += 2f * Mathf.PI;
			}

			return angle;
		}
	}
}
