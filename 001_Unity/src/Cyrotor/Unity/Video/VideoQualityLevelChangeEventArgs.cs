namespace Cyrotor.Unity.Video
{
	using System;

	/// <summary>
	/// The engine's global quality level the video settings have just applied (an index in the
	/// engine's quality names).
	/// </summary>
	public class VideoQualityLevelChangeEventArgs : EventArgs
	{
		public VideoQualityLevelChangeEventArgs(int qualityLevelIndex, string qualityLevel)
		{
			this.QualityLevelIndex = qualityLevelIndex;
			this.QualityLevel = qualityLevel;
		}

		public string QualityLevel { get; private set; }

		public int QualityLevelIndex { get; private set; }
	}
}
