namespace Hx.Geometry
{
	/// <summary>
	/// Intersections and distances of the world geometry.
	/// </summary>
	public static class MathHelper
	{
		/// <summary>
		/// Tells whether the ray (start, direction) meets the box (min, max corners).
		/// </summary>
		public static bool IntersectBBox3d(Vector3 start, Vector3 direction, Vector3 min, Vector3 max)
		{
			float near = float.NegativeInfinity;
			float far = float.PositiveInfinity;
			if (!MathHelper.Slab(start.X, direction.X, min.X, max.X, ref near, ref far)
				|| !MathHelper.Slab(start.Y, direction.Y, min.Y, max.Y, ref near, ref far)
				|| !MathHelper.Slab(start.Z, direction.Z, min.Z, max.Z, ref near, ref far))
			{
				return false;
			}

			return far >= 0f;
		}

		/// <summary>
		/// Moller-Trumbore: tells whether the ray meets the triangle (v0, v1, v2) in front of its
		/// start; gives the barycentric (u, v) in uv.X, uv.Y and the distance along the ray in t.
		/// </summary>
		public static bool IntersectTriangle(Vector3 start, Vector3 direction, Vector3 v0, Vector3 v1, Vector3 v2, ref Vector3 uv, ref float t)
		{
			const float Epsilon = 1e-7f;
			Vector3 edge1 = v1 - v0;
			Vector3 edge2 = v2 - v0;
			Vector3 p = Vector3.Cross(direction, edge2);
			float determinant = Vector3.Dot(edge1, p);
			if (determinant > -Epsilon && determinant < Epsilon)
			{
				return false;
			}

			float inverse = 1f / determinant;
			Vector3 s = start - v0;
			float u = Vector3.Dot(s, p) * inverse;
			if (u < 0f || u > 1f)
			{
				return false;
			}

			Vector3 q = Vector3.Cross(s, edge1);
			float v = Vector3.Dot(direction, q) * inverse;
			if (v < 0f || u + v > 1f)
			{
				return false;
			}

			float distance = Vector3.Dot(edge2, q) * inverse;
			if (distance < 0f)
			{
				return false;
			}

			uv = new Vector3(u, v, 0f);
			t = distance;
			return true;
		}

		/// <summary>
		/// The distance from the point to the segment (a, b).
		/// </summary>
		public static float DistancePointSegment(Vector2 point, Vector2 a, Vector2 b)
		{
			Vector2 ab = b - a;
			float lengthSquared = Vector2.Dot(ab, ab);
			float t = (lengthSquared > 0f) ? Vector2.Dot(point - a, ab) / lengthSquared : 0f;
			t = (t < 0f) ? 0f : ((t > 1f) ? 1f : t);
			return (point - (a + ab * t)).Length;
		}

		private static bool Slab(float start, float direction, float min, float max, ref float near, ref float far)
		{
			if (direction == 0f)
			{
				return start >= min && start <= max;
			}

			float t1 = (min - start) / direction;
			float t2 = (max - start) / direction;
			if (t1 > t2)
			{
				float swap = t1;
				t1 = t2;
				t2 = swap;
			}

			near = (t1 > near) ? t1 : near;
			far = (t2 < far) ? t2 : far;
			return near <= far;
		}
	}
}
