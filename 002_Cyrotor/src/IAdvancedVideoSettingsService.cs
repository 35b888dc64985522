/*
 * Service behind the advanced video options; each attributed property is exposed as a toggle or
 * drop-list option with a key, a Latent flag and a priority.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Options;

public interface IAdvancedVideoSettingsService : IService
{
	[OptionTypeToggle("ActivateDepthOfField", Latent = true, Priority = 20)]
	bool ActivateDepthOfField { get; set; }

	[OptionTypeToggle("ActivateEnhancedAnimation", Latent = false, Priority = 30)]
	bool ActivateEnhancedAnimation { get; set; }

	[OptionTypePostProcessingQualityLevelDropList("PostProcessingQualityLevel", Latent = false, Priority = 13)]
	string PostProcessingQualityLevel { get; set; }

	/// <summary>
	/// Read-only numeric counterpart of PostProcessingQualityLevel, carrying no option attribute.
	/// </summary>
	int PostProcessingQualityLevelIndex { get; }

	[OptionTypeWorldGeometryTypeDefinitionDropList("WorldGeometryType", Latent = false, Priority = 14)]
	string WorldGeometryType { get; set; }
}
