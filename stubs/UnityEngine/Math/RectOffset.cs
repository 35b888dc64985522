// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's UnityEngine.RectOffset.
using System;

namespace UnityEngine
{
	[Serializable]
	public class RectOffset
	{
		public RectOffset()
		{
		}

		public RectOffset(int left, int right, int top, int bottom)
		{
			this.left = left;
			this.right = right;
			this.top = top;
			this.bottom = bottom;
		}

		public int left { get; set; }
		public int right { get; set; }
		public int top { get; set; }
		public int bottom { get; set; }
		public int horizontal { get { return this.left + this.right; } }
		public int vertical { get { return this.top + this.bottom; } }

		public Rect Add(Rect rect)
		{
			return Rect.MinMaxRect(rect.xMin - this.left, rect.yMin - this.top, rect.xMax + this.right, rect.yMax + this.bottom);
		}

		public Rect Remove(Rect rect)
		{
			return Rect.MinMaxRect(rect.xMin + this.left, rect.yMin + this.top, rect.xMax - this.right, rect.yMax - this.bottom);
		}

		public override string ToString()
		{
			return string.Format("RectOffset (l:{0} r:{1} t:{2} b:{3})", this.left, this.right, this.top, this.bottom);
		}
	}
}
