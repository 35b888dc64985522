/*
 * At service binding, one instance is made of every concrete DownloadableContent class in the
 * assembly, and each is stored under its Name. The accessibility flags live on those shared
 * instances. AddAccessibility and RemoveAccessibility change them, and the Is* queries,
 * GetAccessibility and the restriction check read them. An empty or unknown name gives None or
 * false rather than an exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// Provides the downloadable content service: one instance of every content class of the game, keyed
/// by name. At ignition each content's accessibility is read from Steam (installed, subscribed; both
/// together activate it); where Steam does not run, nothing is installed or subscribed. The session
/// adds and removes the other flags (shared, granted) as the players of a game share their content.
/// </summary>
public class DownloadableContentManager : Manager, IService, IDownloadableContentService
{
	private readonly Dictionary<StaticString, DownloadableContent> downloadableContents = new Dictionary<StaticString, DownloadableContent>();

	public DownloadableContentManager()
	{
	}

	public override IEnumerator BindServices()
	{
		yield return base.BindServices();
		// GetTypes throws ReflectionTypeLoadException when some types of the assembly cannot load;
		// the catch keeps the ones that did load, whose slots in exception.Types are not null.
		Type[] types;
		try
		{
			types = typeof(DownloadableContent).Assembly.GetTypes();
		}
		catch (System.Reflection.ReflectionTypeLoadException exception)
		{
			types = exception.Types.Where(type => type != null).ToArray();
		}

		// Only classes that can be built with Activator.CreateInstance pass: non-abstract and with
		// a public parameterless constructor. The ordinal sort by full name fixes the creation
		// order, so when two classes share a Name, the one sorting last is the one kept.
		foreach (Type type in types.Where(type => typeof(DownloadableContent).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null).OrderBy(type => type.FullName, StringComparer.Ordinal))
		{
			DownloadableContent downloadableContent = (DownloadableContent)Activator.CreateInstance(type);
			DownloadableContentAccessibility accessibility = DownloadableContentAccessibility.None;
			if (downloadableContent.IsInstalled)
			{
				accessibility |= DownloadableContentAccessibility.Installed;
			}

			if (downloadableContent.IsSubscribed)
			{
				accessibility |= DownloadableContentAccessibility.Subscribed;
			}

			// Activated needs both Installed and Subscribed plus IsSupported. For example, a
			// supported pack that is Subscribed but not Installed stays at Subscribed alone; an
			// unsupported pack with both flags never becomes Activated.
			if (downloadableContent.IsSupported && (accessibility & (DownloadableContentAccessibility.Installed | DownloadableContentAccessibility.Subscribed)) == (DownloadableContentAccessibility.Installed | DownloadableContentAccessibility.Subscribed))
			{
				accessibility |= DownloadableContentAccessibility.Activated;
			}

			downloadableContent.Accessibility = accessibility;
			// The indexer overwrites any earlier entry of the same Name instead of throwing.
			this.downloadableContents[downloadableContent.Name] = downloadableContent;
		}

		Diagnostics.Log("[DownloadableContent] {0} downloadable content(s), {1} activated.", this.downloadableContents.Count, this.downloadableContents.Values.Count(item => (item.Accessibility & DownloadableContentAccessibility.Activated) != 0));
		// The service is registered only after the loop, so any consumer reaching it through
		// Services finds the table already filled.
		Services.AddService<IDownloadableContentService>(this);
	}

	public DownloadableContentAccessibility AddAccessibility(StaticString name, DownloadableContentAccessibility flags)
	{
		DownloadableContent downloadableContent;
		if (!this.TryGetValue(name, out downloadableContent))
		{
			return DownloadableContentAccessibility.None;
		}

		// Flags are OR-ed in and the new total is returned. For example,
		// Installed|Subscribed|Activated plus Shared gives all four.
		downloadableContent.Accessibility |= flags;
		return downloadableContent.Accessibility;
	}

	public DownloadableContentAccessibility GetAccessibility(StaticString name)
	{
		DownloadableContent downloadableContent;
		return this.TryGetValue(name, out downloadableContent) ? downloadableContent.Accessibility : DownloadableContentAccessibility.None;
	}

	public IEnumerator<DownloadableContent> GetEnumerator()
	{
		return this.downloadableContents.Values.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.GetEnumerator();
	}

	public bool IsInstalled(StaticString name)
	{
		return (this.GetAccessibility(name) & DownloadableContentAccessibility.Installed) != 0;
	}

	public bool IsShared(StaticString name)
	{
		return (this.GetAccessibility(name) & DownloadableContentAccessibility.Shared) != 0;
	}

	public bool IsSubscribed(StaticString name)
	{
		return (this.GetAccessibility(name) & DownloadableContentAccessibility.Subscribed) != 0;
	}

	public DownloadableContentAccessibility RemoveAccessibility(StaticString name, DownloadableContentAccessibility flags)
	{
		DownloadableContent downloadableContent;
		if (!this.TryGetValue(name, out downloadableContent))
		{
			return DownloadableContentAccessibility.None;
		}

		// Only the given bits are cleared; the others stay as they were.
		downloadableContent.Accessibility &= ~flags;
		return downloadableContent.Accessibility;
	}

	public bool TryCheckAgainstRestrictions(DownloadableContentRestrictionCategory category, string contentId, out bool result)
	{
		string replacement;
		return this.TryCheckAgainstRestrictions(category, contentId, out result, out replacement);
	}

	/// <summary>
	/// Finds the restriction of a content that names <paramref name="contentId"/> in the category: the
	/// content is allowed when its owner has every accessibility flag the restriction requires (or, for
	/// an inverted restriction, lacks one); false when no content restricts it.
	/// </summary>
	public bool TryCheckAgainstRestrictions(DownloadableContentRestrictionCategory category, string contentId, out bool result, out string replacement)
	{
		// The outputs are set before any early return: allowed, with no replacement, for an empty
		// id or one that no pack restricts.
		result = true;
		replacement = null;
		if (string.IsNullOrEmpty(contentId))
		{
			return false;
		}

		// The first restriction found across all packs decides. The packs are walked in the
		// dictionary's enumeration order.
		foreach (DownloadableContent downloadableContent in this.downloadableContents.Values)
		{
			foreach (DownloadableContentRestriction restriction in downloadableContent.Restrictions)
			{
				if (restriction.Category != category || !string.Equals(restriction.ContentId, contentId, StringComparison.Ordinal))
				{
					continue;
				}

				// Every required bit must be present. For example, with RequiredAccessibility
				// Shared|Activated and a pack that is only Installed|Subscribed|Activated, granted
				// is false. The result is then false, or true if the restriction is inverted.
				bool granted = (downloadableContent.Accessibility & restriction.RequiredAccessibility) == restriction.RequiredAccessibility;
				result = granted != restriction.Inverted;
				replacement = restriction.Replacement;
				return true;
			}
		}

		return false;
	}

	public bool TryGetValue(StaticString name, out DownloadableContent downloadableContent)
	{
		downloadableContent = null;
		// An empty name returns false without a lookup, leaving the out value null.
		return !StaticString.IsNullOrEmpty(name) && this.downloadableContents.TryGetValue(name, out downloadableContent);
	}
}
