namespace Cyrotor.Unity.Video
{
	using System;
	using System.Collections;
	using System.Globalization;
	using Cyrotor.Unity.Framework;
	using UnityEngine;

	/// <summary>
	/// Keeps the display settings (resolution, screen mode, quality level, cutscenes) in the
	/// application's registry and applies them to the screen and the engine's quality settings. The game
	/// derives from it to add its own settings and to size the window to its frame.
	/// </summary>
	[Diagnostics.Tag("Video")]
	public class VideoManager : Manager, IVideoSettingsService, IService
	{
		private string resolution;

		private bool fullScreen = true;

		private bool enableCutscenes = true;

		public VideoManager()
		{
		}

		public event EventHandler<VideoResolutionChangeEventArgs> ResolutionChange;

		public event EventHandler<VideoQualityLevelChangeEventArgs> QualityChange;

		/// <summary>
		/// The resolution to apply, written "width x height" ("1920x1080").
		/// </summary>
		public string Resolution
		{
			get
			{
				return this.resolution;
			}

			set
			{
				int width;
				int height;
				if (!VideoManager.TryParseResolution(value, out width, out height))
				{
					Diagnostics.LogWarning("Unable to parse value '{0}' into a screen resolution.", value);
					return;
				}

				this.resolution = VideoManager.FormatResolution(width, height);
				Cyrotor.Unity.Framework.Application.Registry.SetValue(VideoManager.Registers.Resolution, this.resolution);
			}
		}

		public bool FullScreen
		{
			get
			{
				return this.fullScreen;
			}

			set
			{
				this.fullScreen = value;
				Cyrotor.Unity.Framework.Application.Registry.SetValue(VideoManager.Registers.FullScreen, value);
			}
		}

		public string QualityLevel
		{
			get
			{
				int index = this.QualityLevelIndex;
				string[] names = QualitySettings.names;
				return (index >= 0 && index < names.Length) ? names[index] : index.ToString(CultureInfo.InvariantCulture);
			}

			set
			{
				int index = Array.IndexOf(QualitySettings.names, value);
				if (index < 0)
				{
					Diagnostics.LogWarning("Unable to find the quality level '{0}'.", value);
					return;
				}

				Cyrotor.Unity.Framework.Application.Registry.SetValue(VideoManager.Registers.QualityLevel, value);
				if (index != this.QualityLevelIndex)
				{
					this.ApplyQualityLevel(index);
				}
			}
		}

		public int QualityLevelIndex
		{
			get
			{
				return QualitySettings.GetQualityLevel();
			}
		}

		public bool EnableCutscenes
		{
			get
			{
				return this.enableCutscenes;
			}

			set
			{
				this.enableCutscenes = value;
				Cyrotor.Unity.Framework.Application.Registry.SetValue(VideoManager.Registers.EnableCutscenes, value);
			}
		}

		public static string FormatResolution(int width, int height)
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}x{1}", width, height);
		}

		public static bool TryParseResolution(string value, out int width, out int height)
		{
			width = 0;
			height = 0;
			if (string.IsNullOrEmpty(value))
			{
				return false;
			}

			string[] parts = value.Split(new char[] { 'x', 'X' });
			return parts.Length == 2
				&& int.TryParse(parts[0].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out width)
				&& int.TryParse(parts[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out height)
				&& width > 0 && height > 0;
		}

		public override IEnumerator BindServices()
		{
			yield return base.BindServices();
			yield return this.BindVideoSettingsService();
		}

		/// <summary>
		/// Sets the screen to the resolution and mode that are set, once the window is sized to them, and
		/// tells the listeners.
		/// </summary>
		public void ChangeDisplaySettings()
		{
			int width;
			int height;
			if (!VideoManager.TryParseResolution(this.resolution, out width, out height))
			{
				width = Screen.currentResolution.width;
				height = Screen.currentResolution.height;
			}

			if (!this.fullScreen)
			{
				this.AdjustWindowRect(ref width, ref height);
			}

			Diagnostics.Log("Changing the display settings to {0}x{1} ({2}).", width, height, this.fullScreen ? "full screen" : "windowed");
			Screen.SetResolution(width, height, this.fullScreen);
			if (this.ResolutionChange != null)
			{
				UnityEngine.Resolution resolution = new UnityEngine.Resolution();
				resolution.width = width;
				resolution.height = height;
				resolution.refreshRate = Screen.currentResolution.refreshRate;
				this.ResolutionChange(this, new VideoResolutionChangeEventArgs(resolution, this.fullScreen));
			}
		}

		/// <summary>
		/// Lets the game shrink a window of the given size so that it fits the screen with its frame.
		/// </summary>
		protected virtual void AdjustWindowRect(ref int width, ref int height)
		{
		}

		/// <summary>
		/// Reads the settings from the registry (the screen's own state by default), applies the quality
		/// level and registers the service.
		/// </summary>
		protected virtual IEnumerator BindVideoSettingsService()
		{
			Registry registry = Cyrotor.Unity.Framework.Application.Registry;
			this.resolution = registry.GetValue<string>(VideoManager.Registers.Resolution, VideoManager.FormatResolution(Screen.width, Screen.height));
			this.fullScreen = registry.GetValue<bool>(VideoManager.Registers.FullScreen, Screen.fullScreen);
			this.enableCutscenes = registry.GetValue<bool>(VideoManager.Registers.EnableCutscenes, true);

			int index = Array.IndexOf(QualitySettings.names, registry.GetValue<string>(VideoManager.Registers.QualityLevel, null));
			if (index >= 0 && index != this.QualityLevelIndex)
			{
				this.ApplyQualityLevel(index);
			}

			Services.AddService<IVideoSettingsService>(this);
			yield return null;
		}

		private void ApplyQualityLevel(int index)
		{
			QualitySettings.SetQualityLevel(index, true);
			Diagnostics.Log("Quality level set to '{0}'.", this.QualityLevel);
			if (this.QualityChange != null)
			{
				this.QualityChange(this, new VideoQualityLevelChangeEventArgs(index, this.QualityLevel));
			}
		}

		public static class Registers
		{
			public static readonly StaticString EnableCutscenes = new StaticString("Settings/Video/EnableCutscenes");

			public static readonly StaticString FullScreen = new StaticString("Settings/Video/FullScreen");

			public static readonly StaticString QualityLevel = new StaticString("Settings/Video/QualityLevel");

			public static readonly StaticString Resolution = new StaticString("Settings/Video/Resolution");
		}
	}
}
