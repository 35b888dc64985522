namespace Cyrotor.Unity.Networking
{
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// A clock shared by the members of a session, in seconds: the host's clock, which the other
	/// members follow once they have measured their offset to it.
	/// </summary>
	public interface ITimeSynchronizationService : IService
	{
		/// <summary>
		/// Whether at least one measure of the offset to the host's clock has been taken (always
		/// true on the host).
		/// </summary>
		bool PartiallySynchronized { get; }

		double Time { get; }

		/// <summary>
		/// Starts over for a new session: the host keeps its own clock, a member measures anew.
		/// </summary>
		void Reset(bool isHost);

		/// <summary>
		/// Takes a measure: the host's time as it answered, and the round trip of the exchange.
		/// </summary>
		void Synchronize(double hostTime, double roundTripTime);
	}
}
