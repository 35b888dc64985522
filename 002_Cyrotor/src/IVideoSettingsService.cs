/*
 * Adds an EnableTrailers toggle option to the framework video settings, on by default.
 */
using Cyrotor.Unity.Options;

public interface IVideoSettingsService : Cyrotor.Unity.Framework.IService, Cyrotor.Unity.Video.IVideoSettingsService
{
	[OptionTypeConstrained]
	[OptionTypeToggle("EnableTrailers", Default = true, Priority = 40)]
	bool EnableTrailers { get; set; }
}
