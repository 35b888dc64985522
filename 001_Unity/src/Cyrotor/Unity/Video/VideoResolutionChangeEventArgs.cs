namespace Cyrotor.Unity.Video
{
	using System;
	using UnityEngine;

	/// <summary>
	/// The screen resolution the video settings have just applied.
	/// </summary>
	public class VideoResolutionChangeEventArgs : EventArgs
	{
		public VideoResolutionChangeEventArgs(Resolution resolution, bool fullScreen)
		{
			this.Resolution = resolution;
			this.FullScreen = fullScreen;
		}

		public bool FullScreen { get; private set; }

		public Resolution Resolution { get; private set; }
	}
}
