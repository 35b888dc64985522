/*
 * Shows a row of downloadable-content icons, either for content known to the local service or for
 * content recorded in a saved game's lobby data. Load fills the source list once, sorted by
 * release date; RefreshContent filters that list through the Show flags and rebuilds the icon
 * table, and RefreshContentSaveLine instead builds the list from a bitmask in the save descriptor.
 * Both refresh paths write the shared filteredDownloadableContents list before the table callbacks
 * run, and SetupDownloadableContentIconSaveLine reads it again to group overflow icons into the
 * last slot.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DlcIconEnumerator : MonoBehaviour
{
	public const int MaxIconCount = 6;

	public AgeTransform AgeTransform;

	public AgeTransform DlcIconTable;

	public Transform DlcIconPrefab;

	/// <summary>
	/// Flags tested by SetupDownloadableContentIcon: an icon counts as accessible when the
	/// content's Accessibility, masked by this value, differs from Unsubscribed.
	/// </summary>
	public DownloadableContentAccessibility AccessibilityMask = DownloadableContentAccessibility.Activated;

	/// <summary>
	/// Same test as AccessibilityMask, but its result is passed to the icon as the subscription
	/// state.
	/// </summary>
	public DownloadableContentAccessibility SubscriptionMask = DownloadableContentAccessibility.Subscribed;

	public bool ShowActivated;

	public bool ShowNotActivated;

	public bool ShowNotSubscribed;

	public bool ShowServerShared;

	/// <summary>
	/// Filled only by Load; RefreshContent shows nothing until Load has run with a service
	/// available.
	/// </summary>
	private List<DownloadableContent> downloadableContents = new List<DownloadableContent>();

	/// <summary>
	/// Rebuilt by each refresh path and still read by the save-line item callback after the table
	/// refresh.
	/// </summary>
	private List<DownloadableContent> filteredDownloadableContents = new List<DownloadableContent>();

	/// <summary>
	/// When no service is registered, the previous list (initially empty) is kept unchanged.
	/// </summary>
	public void Load()
	{
		IDownloadableContentService service = Services.GetService<IDownloadableContentService>();
		if (service != null)
		{
			this.downloadableContents = service.Where((DownloadableContent downloadableContent) => downloadableContent.Type == DownloadableContentType.Exclusive).ToList();
			// Ascending release date, so the oldest content gets the first icon.
			this.downloadableContents.Sort(delegate(DownloadableContent left, DownloadableContent right)
			{
				return left.ReleaseDate.CompareTo(right.ReleaseDate);
			});
		}
	}

	public void RefreshContent()
	{
		this.DlcIconTable.Width = 0f;
		this.filteredDownloadableContents.Clear();
		foreach (DownloadableContent downloadableContent in this.downloadableContents)
		{
			// Load keeps only Exclusive content, so with that source this check excludes nothing.
			if (downloadableContent.Type != DownloadableContentType.Addon)
			{
				// Branches are tried in order and the first match wins; the final else takes
				// everything the earlier branches did not add, so with ShowNotSubscribed on, an
				// activated subscribed item is still listed even when ShowActivated is off.
				if ((downloadableContent.Accessibility & DownloadableContentAccessibility.Shared) == DownloadableContentAccessibility.Shared && downloadableContent.Sharing == DownloadableContentSharing.SharedByServer && this.ShowServerShared)
				{
					this.filteredDownloadableContents.Add(downloadableContent);
				}
				else if ((downloadableContent.Accessibility & DownloadableContentAccessibility.Activated) == DownloadableContentAccessibility.Activated && (downloadableContent.Accessibility & DownloadableContentAccessibility.Subscribed) == DownloadableContentAccessibility.Subscribed && this.ShowActivated)
				{
					this.filteredDownloadableContents.Add(downloadableContent);
				}
				else if ((downloadableContent.Accessibility & DownloadableContentAccessibility.Activated) != DownloadableContentAccessibility.Activated && (downloadableContent.Accessibility & DownloadableContentAccessibility.Subscribed) == DownloadableContentAccessibility.Subscribed && this.ShowNotActivated)
				{
					this.filteredDownloadableContents.Add(downloadableContent);
				}
				else if (this.ShowNotSubscribed)
				{
					this.filteredDownloadableContents.Add(downloadableContent);
				}
			}
		}
		// Reserves one child per filtered item before the table binds each one to
		// SetupDownloadableContentIcon.
		this.DlcIconTable.ReserveChildren(this.filteredDownloadableContents.Count, this.DlcIconPrefab, "Item");
		this.DlcIconTable.RefreshChildrenIList(this.filteredDownloadableContents, new AgeTransform.RefreshTableItem<DownloadableContent>(this.SetupDownloadableContentIcon), true);
	}

	/// <summary>
	/// Does nothing, and leaves the table as it was, when the save records no shared content; the
	/// out string is still reset to empty first.
	/// </summary>
	public void RefreshContentSaveLine(IDownloadableContentService downloadableContentService, GameSaveSessionDescriptor gameSaveSessionDescriptor, out string downloadablecontentSharedByServer)
	{
		downloadablecontentSharedByServer = string.Empty;
		// Read as a bitmask with one bit per content Number, defaulting to 0 when the entry is
		// absent.
		uint lobbyData = gameSaveSessionDescriptor.GetLobbyData<uint>("sbs", 0u);
		if (lobbyData != 0u)
		{
			this.filteredDownloadableContents.Clear();
			// Each match clears its bit, and the loop stops once none remain; for a mask of 0b101,
			// Number 0 leaves 0b100, then Number 2 leaves 0 and ends the scan.
			foreach (DownloadableContent downloadableContent in downloadableContentService.OrderBy((DownloadableContent selector) => selector.ReleaseDate))
			{
				uint contentBit = 1u << (int)downloadableContent.Number;
				if ((lobbyData & contentBit) != 0u)
				{
					// Only Exclusive or Personal content is listed, but the bit is cleared for any
					// matched type so the early exit still happens.
					if (downloadableContent.Type == DownloadableContentType.Exclusive || downloadableContent.Type == DownloadableContentType.Personal)
					{
						this.filteredDownloadableContents.Add(downloadableContent);
						IDatabase<GuiElement> database = Databases.GetDatabase<GuiElement>(true);
						ExtendedGuiElement extendedGuiElement = database.GetValue(downloadableContent.Name) as ExtendedGuiElement;
						// Symbols are joined with single spaces, and content without a symbol
						// string adds nothing to the text.
						if (extendedGuiElement != null && !string.IsNullOrEmpty(extendedGuiElement.SymbolString))
						{
							if (!string.IsNullOrEmpty(downloadablecontentSharedByServer))
							{
								downloadablecontentSharedByServer += " ";
							}
							downloadablecontentSharedByServer += extendedGuiElement.SymbolString;
						}
					}
					lobbyData &= ~contentBit;
					if (lobbyData == 0u)
					{
						break;
					}
				}
			}
			List<DownloadableContent> downloadableContents = new List<DownloadableContent>();
			// At most six icons are laid out; with eight matches, the first six are bound and the
			// sixth icon later stands for items five to seven.
			if (this.filteredDownloadableContents.Count > 6)
			{
				downloadableContents = this.filteredDownloadableContents.Take(6).ToList<DownloadableContent>();
			}
			else
			{
				downloadableContents = this.filteredDownloadableContents;
			}
			this.DlcIconTable.ReserveChildren(downloadableContents.Count, this.DlcIconPrefab, "Item");
			this.DlcIconTable.RefreshChildrenIList(downloadableContents, new AgeTransform.RefreshTableItem<DownloadableContent>(this.SetupDownloadableContentIconSaveLine), true);
		}
	}

	private void SetupDownloadableContentIcon(AgeTransform tableitem, DownloadableContent downloadableContent, int index)
	{
		DlcIcon dlcIcon = tableitem.GetComponent<DlcIcon>();
		if (dlcIcon != null)
		{
			// Both flags come from masking the content's Accessibility with the configurable masks
			// rather than from the filter branch that admitted it.
			bool accessibility = (downloadableContent.Accessibility & this.AccessibilityMask) != DownloadableContentAccessibility.Unsubscribed;
			bool subscription = (downloadableContent.Accessibility & this.SubscriptionMask) != DownloadableContentAccessibility.Unsubscribed;
			dlcIcon.RefreshContent(downloadableContent, accessibility, subscription);
		}
	}

	private void SetupDownloadableContentIconSaveLine(AgeTransform tableitem, DownloadableContent downloadableContent, int index)
	{
		DlcIcon dlcIcon = tableitem.GetComponent<DlcIcon>();
		if (dlcIcon != null)
		{
			// Only when the list overflowed does the last slot receive every remaining item as an
			// array instead of its single item.
			if (this.filteredDownloadableContents.Count > 6 && index == 5)
			{
				dlcIcon.RefreshContent((from selector in this.filteredDownloadableContents.Skip(5)
				select selector).ToArray<DownloadableContent>());
			}
			else
			{
				// Save-line icons are always shown as accessible and subscribed.
				dlcIcon.RefreshContent(downloadableContent, true, true);
			}
		}
	}
}
