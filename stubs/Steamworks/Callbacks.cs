// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: a set of registered callbacks
// that an owner keeps alive and unregisters together.
namespace Cyrotor.Interop.Steamworks
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Keeps callback registrations until they are unbound.
	/// </summary>
	public class Callbacks
	{
		private readonly List<Callback> callbacks = new List<Callback>();

		/// <summary>
		/// Keeps the registration of that handle (from SteamAPI.SteamAPI_Register*).
		/// </summary>
		public void Bind(IntPtr handle)
		{
			this.callbacks.Add(new Callback(handle));
		}

		/// <summary>
		/// Unregisters every kept callback.
		/// </summary>
		public void UnbindAll()
		{
			for (int index = 0; index < this.callbacks.Count; index++)
			{
				this.callbacks[index].Dispose();
			}

			this.callbacks.Clear();
		}
	}
}
