namespace Cyrotor.Unity.Video
{
	using System.Linq;
	using Cyrotor.Unity.Options;
	using UnityEngine;

	/// <summary>
	/// A drop list of the screen's resolutions, written "width x height" (as VideoManager reads them).
	/// </summary>
	public class OptionTypeVideoResolutionDropListAttribute : OptionTypeDropListAttribute
	{
		public OptionTypeVideoResolutionDropListAttribute(string title)
			: base(title, null)
		{
		}

		public override string[] Items
		{
			get
			{
				return Screen.resolutions.Select(resolution => VideoManager.FormatResolution(resolution.width, resolution.height)).Distinct().ToArray();
			}

			set
			{
			}
		}
	}
}
