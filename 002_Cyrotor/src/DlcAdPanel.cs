/*
 * Builds a collapsible panel that advertises exclusive downloadable content which is shared but
 * neither installed nor subscribed. Bind filters the service's list and hides the panel when
 * nothing remains. Otherwise it sets the title, fills a table of line items through BindDlcAdLine
 * and sizes the panel around them. When a PositionModifier is set, the panel starts collapsed to
 * the title's height and OnCollapse animates between the two heights.
 */
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class DlcAdPanel : GuiCollapsingPanel
{
	public Transform DlcAdLinePrefab;

	public AgePrimitiveLabel TitleLabel;

	public AgeTransform DlcAdLinesTable;

	private List<DownloadableContent> filteredDownloadableContents = new List<DownloadableContent>();

	public void Bind(bool isBeforeTheGame)
	{
		IDownloadableContentService service = Services.GetService<IDownloadableContentService>();
		// Undefined content is dropped here, and the loop below keeps only Exclusive entries.
		DownloadableContent[] downloadableContents = (from downloadableContent in service
		where downloadableContent.Type != DownloadableContentType.Undefined
		select downloadableContent).ToArray<DownloadableContent>();
		this.filteredDownloadableContents.Clear();
		for (int i = 0; i < downloadableContents.Length; i++)
		{
			DownloadableContent content = downloadableContents[i];
			if (content.Type == DownloadableContentType.Exclusive)
			{
				// An entry is advertised only if the service reports it as shared and the player
				// has neither installed nor subscribed to it.
				if (service.IsShared(content.Name) && !content.IsInstalled && !content.IsSubscribed)
				{
					this.filteredDownloadableContents.Add(downloadableContents[i]);
				}
			}
		}
		if (this.filteredDownloadableContents.Count > 0)
		{
			base.AgeTransform.Visible = true;
			this.TitleLabel.Text = AgeLocalizer.Instance.LocalizeString((!isBeforeTheGame) ? "%DlcAdPanelScoresTitle" : "%DlcAdPanelLoadingTitle");
			// The title height is its line count times the font's line height, so 2 lines at 20
			// give 40.
			this.TitleLabel.AgeTransform.Height = (float)this.TitleLabel.TextLines.Count * this.TitleLabel.Font.LineHeight;
			// The table is placed directly below the title, plus the table's top margin.
			this.DlcAdLinesTable.Y = this.TitleLabel.AgeTransform.Y + this.TitleLabel.AgeTransform.Height + this.DlcAdLinesTable.PixelMarginTop;
			this.DlcAdLinesTable.Height = 0f;
			this.DlcAdLinesTable.ReserveChildren(this.filteredDownloadableContents.Count, this.DlcAdLinePrefab, "DlcAdLine");
			this.DlcAdLinesTable.RefreshChildrenIList(this.filteredDownloadableContents, new AgeTransform.RefreshTableItem<DownloadableContent>(this.BindDlcAdLine), true, false);
			this.DlcAdLinesTable.ArrangeChildren();
			// The panel's height reaches the table's bottom margin; a table at Y 50, height 120
			// and margin 10 gives 180.
			base.AgeTransform.Height = this.DlcAdLinesTable.Y + this.DlcAdLinesTable.Height + this.DlcAdLinesTable.PixelMarginBottom;
		}
		else
		{
			base.AgeTransform.Visible = false;
			return;
		}
		// With a PositionModifier, the height set above is replaced by the collapsed title-only
		// height, and the full height becomes the animation's end height.
		if (this.PositionModifier != null)
		{
			base.AgeTransform.Height = this.TitleLabel.AgeTransform.Height + this.TitleLabel.AgeTransform.PixelMarginTop;
			this.PositionModifier.StartHeight = base.AgeTransform.Height;
			this.PositionModifier.EndHeight = this.DlcAdLinesTable.Y + this.DlcAdLinesTable.Height + this.DlcAdLinesTable.PixelMarginBottom;
		}
	}
	protected override void OnCollapse(GameObject obj)
	{
		// A toggle state of true plays the height animation forward, and false plays it in
		// reverse.
		if (obj.GetComponent<AgeControlToggle>().State)
		{
			this.PositionModifier.StartAnimation();
		}
		else
		{
			this.PositionModifier.StartAnimationReverse();
		}
	}
	/// <summary>
	/// Each row receives its content entry and this panel's GameObject.
	/// </summary>
	private void BindDlcAdLine(AgeTransform tableItem, DownloadableContent downloadableContent, int index)
	{
		DlcAdLine dlcAdLine = tableItem.GetComponent<DlcAdLine>();
		dlcAdLine.Bind(downloadableContent, base.gameObject);
	}
	/// <summary>
	/// Builds the store page address from the app id and opens it in the game overlay's web page.
	/// </summary>
	private void OnOpenStore(uint steamAppId)
	{
		Cyrotor.Interop.Steamworks.SteamAPI.SteamFriends.ActivateGameOverlayToWebPage("http://store.steampowered.com/app/" + steamAppId);
	}
}
