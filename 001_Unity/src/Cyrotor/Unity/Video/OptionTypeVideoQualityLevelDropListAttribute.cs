namespace Cyrotor.Unity.Video
{
	using Cyrotor.Unity.Options;
	using UnityEngine;

	/// <summary>
	/// A drop list of the engine's quality level names.
	/// </summary>
	public class OptionTypeVideoQualityLevelDropListAttribute : OptionTypeDropListAttribute
	{
		public OptionTypeVideoQualityLevelDropListAttribute(string title)
			: base(title, null)
		{
		}

		public override string[] Items
		{
			get
			{
				return QualitySettings.names;
			}

			set
			{
			}
		}
	}
}
