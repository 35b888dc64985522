using System.Collections;
using Cyrotor;
using UnityEngine;

/// <summary>
/// The base of the modal panels that rename a region (the region of a city, the oceanic region of
/// a fortress): shown with what lies in the region, it offers the region's name to edit; a valid
/// name (not empty, another than the one it has) is sent with OrderChangeRegionUserDefinedName.
/// </summary>
public abstract class RegionNameModalPanel : GuiPlayerControllerModalPanel
{
	public AgePrimitiveLabel NameLabel;

	public AgeControlButton ValidateButton;

	public Region Region { get; private set; }

	/// <summary>
	/// The name as edited (the region's own at first).
	/// </summary>
	public string EditedName { get; set; }

	/// <summary>
	/// Whether the edited name may be given to the region.
	/// </summary>
	public bool IsValidName
	{
		get
		{
			return this.Region != null && !string.IsNullOrEmpty(this.EditedName) && this.EditedName.Trim().Length > 0 && this.EditedName.Trim() != this.Region.LocalizedName;
		}
	}

	/// <summary>
	/// The region of the object the panel is shown with.
	/// </summary>
	protected abstract Region GetRegion(object[] parameters);

	/// <summary>
	/// Sends the edited name and closes; does nothing while the name is not valid.
	/// </summary>
	public void ValidateName()
	{
		if (this.NameLabel != null)
		{
			this.EditedName = this.NameLabel.Text;
		}
		if (!this.IsValidName || base.PlayerController == null || base.Empire == null)
		{
			return;
		}
		OrderChangeRegionUserDefinedName order = new OrderChangeRegionUserDefinedName(base.Empire.Index, this.Region.Index, this.EditedName.Trim());
		base.PlayerController.PostOrder(order);
		this.Hide(false);
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		if (this.ValidateButton != null)
		{
			this.ValidateButton.AgeTransform.Enable = this.IsValidName;
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.Region = this.GetRegion(parameters);
		this.EditedName = (this.Region != null) ? this.Region.LocalizedName : string.Empty;
		if (this.NameLabel != null)
		{
			this.NameLabel.Text = this.EditedName;
		}
		this.RefreshContent();
	}

	protected override IEnumerator OnHide(bool instant)
	{
		this.Region = null;
		yield return base.OnHide(instant);
	}

	private void OnChangeNameCB(GameObject obj)
	{
		if (this.NameLabel != null)
		{
			this.EditedName = this.NameLabel.Text;
		}
		this.RefreshContent();
	}

	private void OnValidateNameCB(GameObject obj)
	{
		this.ValidateName();
	}

	private void OnCancelCB(GameObject obj)
	{
		this.Hide(false);
	}
}
