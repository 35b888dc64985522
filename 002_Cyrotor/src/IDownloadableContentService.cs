/*
 * Service that enumerates DownloadableContent and looks it up by StaticString name. It reports
 * whether content is installed, shared or subscribed, adds or removes accessibility flags, and
 * checks content ids against restriction categories.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;


public interface IDownloadableContentService : IService, System.Collections.IEnumerable, System.Collections.Generic.IEnumerable<DownloadableContent>
{
	DownloadableContentAccessibility AddAccessibility(StaticString name, DownloadableContentAccessibility flags);

	bool IsInstalled(StaticString name);

	bool IsShared(StaticString name);

	bool IsSubscribed(StaticString name);

	DownloadableContentAccessibility RemoveAccessibility(StaticString name, DownloadableContentAccessibility flags);

	DownloadableContentAccessibility GetAccessibility(StaticString name);

	bool TryCheckAgainstRestrictions(DownloadableContentRestrictionCategory category, string contentId, out bool result);


	/// <summary>
	/// This overload also yields a replacement string; in both overloads the bool return and the
	/// out result are separate outputs.
	/// </summary>
	bool TryCheckAgainstRestrictions(DownloadableContentRestrictionCategory category, string contentId, out bool result, out string replacement);

	bool TryGetValue(StaticString name, out DownloadableContent downloadableContent);
}
