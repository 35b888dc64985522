using System;

/// <summary>
/// What a downloadable content pack restricts: one content (a faction, a trait, a mapping...) of
/// a category, usable only with the pack at the accessibility given (for instance shared in the
/// game, or activated by the local player). A mapping may name the content that replaces it where
/// the pack is not accessible. An inverted restriction holds where the pack is not accessible.
/// </summary>
public class DownloadableContentRestriction
{
	public DownloadableContentRestriction(DownloadableContentRestrictionCategory category, string contentId, DownloadableContentAccessibility requiredAccessibility = DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, bool inverted = false) : this(category, contentId, null, requiredAccessibility, inverted)
	{
	}

	public DownloadableContentRestriction(DownloadableContentRestrictionCategory category, string contentId, string replacement, DownloadableContentAccessibility requiredAccessibility = DownloadableContentAccessibility.Shared | DownloadableContentAccessibility.Activated, bool inverted = false)
	{
		if (string.IsNullOrEmpty(contentId))
		{
			throw new ArgumentNullException("contentId");
		}
		this.Category = category;
		this.ContentId = contentId;
		this.Replacement = replacement;
		this.RequiredAccessibility = requiredAccessibility;
		this.Inverted = inverted;
	}

	public DownloadableContentRestrictionCategory Category { get; private set; }

	public string ContentId { get; private set; }

	public bool Inverted { get; private set; }

	/// <summary>
	/// The content used instead where the pack is not accessible; null when there is none.
	/// </summary>
	public string Replacement { get; private set; }

	public DownloadableContentAccessibility RequiredAccessibility { get; private set; }
}
