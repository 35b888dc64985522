/*
 * Lists a description row for each downloadable content in an array context. OnLoad builds the row
 * delegate and OnUnload clears it. OnShow runs the base show first, then acts only when the
 * context is a DownloadableContent array. In that case it reserves one row per entry, has
 * SetupDlcIconDescription fill each, arranges them, and sizes the panel from the table's height
 * and margins. Any other context leaves the table and DownloadableContents as they were.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System.Collections;
using UnityEngine;

public class PanelFeatureDlcIconExtra : GuiPanelFeature
{
	public override StaticString InternalName
	{
		get
		{
			return "DlcIconExtra";
		}
		protected set
		{
		}
	}

	public DownloadableContent[] DownloadableContents { get; private set; }

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.setupDlcIconDescriptionDelegate = new AgeTransform.RefreshTableItem<DownloadableContent>(this.SetupDlcIconDescription);
		yield break;
	}

	protected override void OnUnload()
	{
		this.setupDlcIconDescriptionDelegate = null;
		base.OnUnload();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);

		if (this.context is DownloadableContent[])
		{
			this.DownloadableContents = this.context as DownloadableContent[];
			// Reset before the rows are laid out; the panel height below is computed from the
			// table height afterwards.
			this.DlcIconDescriptionsTable.Height = 0f;
			this.DlcIconDescriptionsTable.ReserveChildren(this.DownloadableContents.Length, this.DlcIconDescriptionPrefab, "DlcIconDescription");
			this.DlcIconDescriptionsTable.RefreshChildrenIList(this.DownloadableContents, this.setupDlcIconDescriptionDelegate, true, false);
			this.DlcIconDescriptionsTable.ArrangeChildren();
			base.AgeTransform.Height = this.DlcIconDescriptionsTable.PixelMarginTop + this.DlcIconDescriptionsTable.Height + this.DlcIconDescriptionsTable.PixelMarginBottom;
		}

		yield break;
	}

	private void SetupDlcIconDescription(AgeTransform tableItem, DownloadableContent downloadableContent, int index)
	{
		FeatureItemDlcIconDescription component = tableItem.GetComponent<FeatureItemDlcIconDescription>();
		// A row without the description component is logged and left unfilled.
		if (component == null)
		{
			Diagnostics.LogError("In the PanelFeatureDlcIconExtra, trying to refresh a table item that is not a DlcIconDescription");
			return;
		}
		// Rows 0, 20, 40 and so on are flagged to start a new mesh.
		if (index % 20 == 0)
		{
			tableItem.StartNewMesh = true;
		}
		component.SetContent(downloadableContent);
		return;
	}

	public Transform DlcIconDescriptionPrefab;
	public AgeTransform DlcIconDescriptionsTable;

	private AgeTransform.RefreshTableItem<DownloadableContent> setupDlcIconDescriptionDelegate;
}
