// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's UnityEngine.Bounds.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Bounds : IEquatable<Bounds>
	{
		private Vector3 m_Center;
		private Vector3 m_Extents;

		public Bounds(Vector3 center, Vector3 size)
		{
			this.m_Center = center;
			this.m_Extents = size * 0.5f;
		}

		public Vector3 center { get { return this.m_Center; } set { this.m_Center = value; } }
		public Vector3 size { get { return this.m_Extents * 2f; } set { this.m_Extents = value * 0.5f; } }
		public Vector3 extents { get { return this.m_Extents; } set { this.m_Extents = value; } }
		public Vector3 min { get { return this.m_Center - this.m_Extents; } set { this.SetMinMax(value, this.max); } }
		public Vector3 max { get { return this.m_Center + this.m_Extents; } set { this.SetMinMax(this.min, value); } }

		public void SetMinMax(Vector3 min, Vector3 max)
		{
			this.m_Extents = (max - min) * 0.5f;
			this.m_Center = min + this.m_Extents;
		}

		public void Encapsulate(Vector3 point)
		{
			this.SetMinMax(Vector3.Min(this.min, point), Vector3.Max(this.max, point));
		}

		public void Encapsulate(Bounds bounds)
		{
			this.Encapsulate(bounds.center - bounds.extents);
			this.Encapsulate(bounds.center + bounds.extents);
		}

		public void Expand(float amount)
		{
			amount *= 0.5f;
			this.m_Extents += new Vector3(amount, amount, amount);
		}

		public void Expand(Vector3 amount)
		{
			this.m_Extents += amount * 0.5f;
		}

		public bool Contains(Vector3 point)
		{
			Vector3 min = this.min;
			Vector3 max = this.max;
			return point.x >= min.x && point.x <= max.x && point.y >= min.y && point.y <= max.y && point.z >= min.z && point.z <= max.z;
		}

		public bool Intersects(Bounds bounds)
		{
			Vector3 min = this.min;
			Vector3 max = this.max;
			Vector3 otherMin = bounds.min;
			Vector3 otherMax = bounds.max;
			return min.x <= otherMax.x && max.x >= otherMin.x && min.y <= otherMax.y && max.y >= otherMin.y && min.z <= otherMax.z && max.z >= otherMin.z;
		}

		public bool IntersectRay(Ray ray)
		{
			float distance;
			return this.IntersectRay(ray, out distance);
		}

		public bool IntersectRay(Ray ray, out float distance)
		{
			Vector3 min = this.min;
			Vector3 max = this.max;
			float near = float.NegativeInfinity;
			float far = float.PositiveInfinity;
			for (int axis = 0; axis < 3; axis++)
			{
				float origin = ray.origin[axis];
				float direction = ray.direction[axis];
				if (Math.Abs(direction) < 1E-12f)
				{
					if (origin < min[axis] || origin > max[axis])
					{
						distance = 0f;
						return false;
					}

					continue;
				}

				float t1 = (min[axis] - origin) / direction;
				float t2 = (max[axis] - origin) / direction;
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
			}

			if (far < Math.Max(near, 0f))
			{
				distance = 0f;
				return false;
			}

			distance = Math.Max(near, 0f);
			return true;
		}

		public Vector3 ClosestPoint(Vector3 point)
		{
			return Vector3.Max(this.min, Vector3.Min(this.max, point));
		}

		public float SqrDistance(Vector3 point)
		{
			return (this.ClosestPoint(point) - point).sqrMagnitude;
		}

		public static bool operator ==(Bounds lhs, Bounds rhs)
		{
			return lhs.center == rhs.center && lhs.extents == rhs.extents;
		}

		public static bool operator !=(Bounds lhs, Bounds rhs)
		{
			return !(lhs == rhs);
		}

		public override bool Equals(object other)
		{
			return other is Bounds && this.Equals((Bounds)other);
		}

		public bool Equals(Bounds other)
		{
			return this.m_Center.Equals(other.m_Center) && this.m_Extents.Equals(other.m_Extents);
		}

		public override int GetHashCode()
		{
			return this.m_Center.GetHashCode() ^ (this.m_Extents.GetHashCode() << 2);
		}

		public override string ToString()
		{
			return string.Format("Center: {0}, Extents: {1}", this.m_Center, this.m_Extents);
		}
	}
}
