namespace Cyrotor.Unity.Video
{
	using System;
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// The state of the graphics device and of the operating system: the renderers skip their work
	/// while the device is lost or the system is suspended, and report a lost device they detect.
	/// </summary>
	public interface IVideoStateService : IService
	{
		event EventHandler<EventArgs> OnDeviceLost;

		event EventHandler<EventArgs> OnDeviceNoLongerLost;

		bool DeviceLost { get; }

		bool OsIsSuspended { get; }

		void OnDeviceLostDetected();
	}
}
