// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's UnityEngine.Plane.
using System;

namespace UnityEngine
{
	public struct Plane
	{
		private Vector3 m_Normal;
		private float m_Distance;

		public Plane(Vector3 inNormal, Vector3 inPoint)
		{
			this.m_Normal = inNormal.normalized;
			this.m_Distance = -Vector3.Dot(this.m_Normal, inPoint);
		}

		public Plane(Vector3 inNormal, float d)
		{
			this.m_Normal = inNormal.normalized;
			this.m_Distance = d;
		}

		public Plane(Vector3 a, Vector3 b, Vector3 c)
		{
			this.m_Normal = Vector3.Normalize(Vector3.Cross(b - a, c - a));
			this.m_Distance = -Vector3.Dot(this.m_Normal, a);
		}

		public Vector3 normal { get { return this.m_Normal; } set { this.m_Normal = value; } }
		public float distance { get { return this.m_Distance; } set { this.m_Distance = value; } }

		public void SetNormalAndPosition(Vector3 inNormal, Vector3 inPoint)
		{
			this.m_Normal = inNormal.normalized;
			this.m_Distance = -Vector3.Dot(this.m_Normal, inPoint);
		}

		public float GetDistanceToPoint(Vector3 point)
		{
			return Vector3.Dot(this.m_Normal, point) + this.m_Distance;
		}

		public bool GetSide(Vector3 point)
		{
			return this.GetDistanceToPoint(point) > 0f;
		}

		public Vector3 ClosestPointOnPlane(Vector3 point)
		{
			return point - this.m_Normal * this.GetDistanceToPoint(point);
		}

		/// <summary>Where the ray meets the plane; false (with the distance at which it would, or 0) if it never does ahead.</summary>
		public bool Raycast(Ray ray, out float enter)
		{
			float denominator = Vector3.Dot(ray.direction, this.m_Normal);
			float numerator = -Vector3.Dot(ray.origin, this.m_Normal) - this.m_Distance;
			if (Math.Abs(denominator) < Mathf.Epsilon)
			{
				enter = 0f;
				return false;
			}

			enter = numerator / denominator;
			return enter > 0f;
		}

		public override string ToString()
		{
			return string.Format("(normal:{0}, distance:{1:F1})", this.m_Normal, this.m_Distance);
		}
	}
}
