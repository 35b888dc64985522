// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's UnityEngine.Random, one
// seeded generator shared by all its callers.
using System;

namespace UnityEngine
{
	public static class Random
	{
		private static int currentSeed = Environment.TickCount;
		private static System.Random generator = new System.Random(currentSeed);

		[Obsolete("Deprecated. Use InitState() function or Random.state property instead.")]
		public static int seed
		{
			get
			{
				return currentSeed;
			}

			set
			{
				InitState(value);
			}
		}

		public static float value { get { return (float)generator.NextDouble(); } }

		public static Vector3 insideUnitSphere
		{
			get
			{
				Vector3 point;
				do
				{
					point = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
				}
				while (point.sqrMagnitude > 1f);
				return point;
			}
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				Vector2 point;
				do
				{
					point = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
				}
				while (point.sqrMagnitude > 1f);
				return point;
			}
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				Vector3 point;
				do
				{
					point = insideUnitSphere;
				}
				while (point.sqrMagnitude < 1E-6f);
				return point.normalized;
			}
		}

		public static Quaternion rotation
		{
			get { return Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f)); }
		}

		public static void InitState(int seed)
		{
			currentSeed = seed;
			generator = new System.Random(seed);
		}

		/// <summary>A float between min and max, both included.</summary>
		public static float Range(float min, float max)
		{
			return min + (float)generator.NextDouble() * (max - min);
		}

		/// <summary>An int between min (included) and max (excluded); min if max is not above it.</summary>
		public static int Range(int min, int max)
		{
			if (max <= min)
			{
				return min;
			}

			return generator.Next(min, max);
		}

		public static Color ColorHSV()
		{
			return Color.HSVToRGB(value, value, value);
		}
	}
}
