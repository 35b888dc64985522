namespace Cyrotor.Unity.Networking
{
	using System.Collections;
	using System.Diagnostics;
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// Keeps the shared clock: the local monotonic clock plus the offset to the host's clock. The
	/// offset of each measure assumes the answer travelled half the round trip; the measure with
	/// the shortest round trip so far is kept, since it is the least disturbed.
	/// </summary>
	public class TimeSynchronizationManager : Manager, IService, ITimeSynchronizationService
	{
		private readonly Stopwatch stopwatch = Stopwatch.StartNew();

		private double offset;

		private double bestRoundTripTime = double.MaxValue;

		private int measureCount;

		public bool IsHost { get; set; }

		public bool PartiallySynchronized
		{
			get
			{
				return this.IsHost || this.measureCount > 0;
			}
		}

		public double LocalTime
		{
			get
			{
				return this.stopwatch.Elapsed.TotalSeconds;
			}
		}

		public double Time
		{
			get
			{
				return this.LocalTime + this.offset;
			}
		}

		public override IEnumerator BindServices()
		{
			yield return base.BindServices();
			Services.AddService<ITimeSynchronizationService>(this);
		}

		public void Reset(bool isHost)
		{
			this.IsHost = isHost;
			this.offset = 0.0;
			this.bestRoundTripTime = double.MaxValue;
			this.measureCount = 0;
		}

		public void Synchronize(double hostTime, double roundTripTime)
		{
			if (this.IsHost || roundTripTime < 0.0)
			{
				return;
			}

			this.measureCount++;
			if (roundTripTime <= this.bestRoundTripTime)
			{
				this.bestRoundTripTime = roundTripTime;
				this.offset = hostTime + (roundTripTime / 2.0) - this.LocalTime;
			}
		}
	}
}
