namespace Cyrotor.Utilities
{
	using System;

	/// <summary>
	/// A seeded pseudo-random generator: the same seed gives the same draws on every machine, so
	/// that simulations built on it (battles) replay alike.
	/// </summary>
	public class Random : System.Random
	{
		public Random() : this(Environment.TickCount)
		{
		}

		public Random(int seed) : base(seed)
		{
			this.Seed = seed;
		}

		public int Seed { get; private set; }

		/// <summary>
		/// A float in [min, max).
		/// </summary>
		public float NextFloat(float min, float max)
		{
			return min + (float)this.NextDouble() * (max - min);
		}
	}
}
