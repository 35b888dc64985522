// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: one registered callback, which
// is unregistered when disposed.
namespace Cyrotor.Interop.Steamworks
{
	using System;

	/// <summary>
	/// Owns the registration of one callback delegate (a handle from SteamAPI.SteamAPI_Register*).
	/// </summary>
	public class Callback : IDisposable
	{
		public Callback(IntPtr handle)
		{
			this.Handle = handle;
		}

		public IntPtr Handle { get; private set; }

		public void Dispose()
		{
			if (this.Handle != IntPtr.Zero)
			{
				SteamAPI.Unregister(this.Handle);
				this.Handle = IntPtr.Zero;
			}
		}
	}
}
