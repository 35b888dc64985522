// Stand-in for Windows' system events (Microsoft.Win32.SystemEvents), which the NuGet package only
// serves on Windows. Here the operating system tells the program of no power change: handlers are
// kept, and none is called.
namespace Microsoft.Win32
{
	using System;

	/// <summary>
	/// A change of the machine's power state.
	/// </summary>
	public enum PowerModes
	{
		Resume = 1,
		StatusChange = 2,
		Suspend = 3,
	}

	public delegate void PowerModeChangedEventHandler(object sender, PowerModeChangedEventArgs e);

	/// <summary>
	/// Tells which power change happened.
	/// </summary>
	public class PowerModeChangedEventArgs : EventArgs
	{
		public PowerModeChangedEventArgs(PowerModes mode)
		{
			this.Mode = mode;
		}

		public PowerModes Mode { get; private set; }
	}

	/// <summary>
	/// The operating system's events.
	/// </summary>
	public static class SystemEvents
	{
		/// <summary>
		/// Raised when the machine suspends, resumes or changes its power status; never, here.
		/// </summary>
		public static event PowerModeChangedEventHandler PowerModeChanged;
	}
}
