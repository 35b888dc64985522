// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's UnityEngine.Rect.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Rect : IEquatable<Rect>
	{
		private float m_XMin;
		private float m_YMin;
		private float m_Width;
		private float m_Height;

		public Rect(float x, float y, float width, float height)
		{
			this.m_XMin = x;
			this.m_YMin = y;
			this.m_Width = width;
			this.m_Height = height;
		}

		public Rect(Vector2 position, Vector2 size)
		{
			this.m_XMin = position.x;
			this.m_YMin = position.y;
			this.m_Width = size.x;
			this.m_Height = size.y;
		}

		public Rect(Rect source)
		{
			this = source;
		}

		public static Rect zero { get { return new Rect(0f, 0f, 0f, 0f); } }

		public float x { get { return this.m_XMin; } set { this.m_XMin = value; } }
		public float y { get { return this.m_YMin; } set { this.m_YMin = value; } }
		public float width { get { return this.m_Width; } set { this.m_Width = value; } }
		public float height { get { return this.m_Height; } set { this.m_Height = value; } }

		public Vector2 position
		{
			get { return new Vector2(this.m_XMin, this.m_YMin); }
			set { this.m_XMin = value.x; this.m_YMin = value.y; }
		}

		public Vector2 size
		{
			get { return new Vector2(this.m_Width, this.m_Height); }
			set { this.m_Width = value.x; this.m_Height = value.y; }
		}

		public Vector2 center
		{
			get { return new Vector2(this.m_XMin + this.m_Width / 2f, this.m_YMin + this.m_Height / 2f); }
			set { this.m_XMin = value.x - this.m_Width / 2f; this.m_YMin = value.y - this.m_Height / 2f; }
		}

		public Vector2 min
		{
			get { return new Vector2(this.xMin, this.yMin); }
			set { this.xMin = value.x; this.yMin = value.y; }
		}

		public Vector2 max
		{
			get { return new Vector2(this.xMax, this.yMax); }
			set { this.xMax = value.x; this.yMax = value.y; }
		}

		public float xMin
		{
			get { return this.m_XMin; }
			set { float oldMax = this.xMax; this.m_XMin = value; this.m_Width = oldMax - this.m_XMin; }
		}

		public float yMin
		{
			get { return this.m_YMin; }
			set { float oldMax = this.yMax; this.m_YMin = value; this.m_Height = oldMax - this.m_YMin; }
		}

		public float xMax
		{
			get { return this.m_Width + this.m_XMin; }
			set { this.m_Width = value - this.m_XMin; }
		}

		public float yMax
		{
			get { return this.m_Height + this.m_YMin; }
			set { this.m_Height = value - this.m_YMin; }
		}

		public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax)
		{
			return new Rect(xmin, ymin, xmax - xmin, ymax - ymin);
		}

		public void Set(float x, float y, float width, float height)
		{
			this.m_XMin = x;
			this.m_YMin = y;
			this.m_Width = width;
			this.m_Height = height;
		}

		public bool Contains(Vector2 point)
		{
			return point.x >= this.xMin && point.x < this.xMax && point.y >= this.yMin && point.y < this.yMax;
		}

		public bool Contains(Vector3 point)
		{
			return this.Contains(new Vector2(point.x, point.y));
		}

		public bool Contains(Vector3 point, bool allowInverse)
		{
			if (!allowInverse)
			{
				return this.Contains(point);
			}

			bool xAxis = (this.width < 0f && point.x <= this.xMin && point.x > this.xMax) || (this.width >= 0f && point.x >= this.xMin && point.x < this.xMax);
			bool yAxis = (this.height < 0f && point.y <= this.yMin && point.y > this.yMax) || (this.height >= 0f && point.y >= this.yMin && point.y < this.yMax);
			return xAxis && yAxis;
		}

		public bool Overlaps(Rect other)
		{
			return other.xMax > this.xMin && other.xMin < this.xMax && other.yMax > this.yMin && other.yMin < this.yMax;
		}

		public bool Overlaps(Rect other, bool allowInverse)
		{
			Rect self = this;
			if (allowInverse)
			{
				self = OrderMinMax(self);
				other = OrderMinMax(other);
			}

			return self.Overlaps(other);
		}

		private static Rect OrderMinMax(Rect rect)
		{
			if (rect.xMin > rect.xMax)
			{
				float swap = rect.xMin;
				rect.xMin = rect.xMax;
				rect.xMax = swap;
			}

			if (rect.yMin > rect.yMax)
			{
				float swap = rect.yMin;
				rect.yMin = rect.yMax;
				rect.yMax = swap;
			}

			return rect;
		}

		public static bool operator ==(Rect lhs, Rect rhs)
		{
			return lhs.x == rhs.x && lhs.y == rhs.y && lhs.width == rhs.width && lhs.height == rhs.height;
		}

		public static bool operator !=(Rect lhs, Rect rhs)
		{
			return !(lhs == rhs);
		}

		public override bool Equals(object other)
		{
			return other is Rect && this.Equals((Rect)other);
		}

		public bool Equals(Rect other)
		{
			return this.x.Equals(other.x) && this.y.Equals(other.y) && this.width.Equals(other.width) && this.height.Equals(other.height);
		}

		public override int GetHashCode()
		{
			return this.x.GetHashCode() ^ (this.width.GetHashCode() << 2) ^ (this.y.GetHashCode() >> 2) ^ (this.height.GetHashCode() >> 1);
		}

		public override string ToString()
		{
			return string.Format("(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", this.x, this.y, this.width, this.height);
		}
	}
}
