using System.Collections;
using UnityEngine;

/// <summary>
/// The design of a unit: the inspection of a unit body, a design or a unit (see
/// UnitInspectionModalPanel) with the design's name and description (UnitInfoPanel). Shown with a
/// unit body, it creates a new design (the create mode: the player names it, a name no other
/// design of the empire has); shown with a design, it edits that design. Apply sends the design
/// (OrderCreateUnitDesign or OrderEditUnitDesign); it is enabled while the name is valid and, when
/// editing, once the design was altered.
/// </summary>
public class UnitDesignModalPanel : UnitInspectionModalPanel
{
	public Transform UnitInfoPanelPrefab;

	private UnitInfoPanel unitInfoPanel;

	public bool IsNameValid { get; private set; }

	/// <summary>
	/// Whether Apply may send the design now.
	/// </summary>
	public bool CanApply
	{
		get
		{
			return !this.readOnly && this.interactionsAllowed && this.IsNameValid && base.EditableUnitDesign != null && (base.CreateMode || base.DesignAltered);
		}
	}

	public override void Bind(Empire empire)
	{
		base.Bind(empire);
		if (this.unitInfoPanel != null)
		{
			this.unitInfoPanel.Bind(this, empire);
		}
	}

	public override void Unbind()
	{
		if (this.unitInfoPanel != null)
		{
			this.unitInfoPanel.Unbind();
		}
		base.Unbind();
	}

	/// <summary>
	/// Told by the info panel whether the name it holds may be given to the design.
	/// </summary>
	public void SetNameValid(bool valid)
	{
		this.IsNameValid = valid;
		this.RefreshButtons();
	}

	/// <summary>
	/// Told by the info panel that the design was renamed.
	/// </summary>
	public void OnChangeDesignName()
	{
		base.DesignAltered = true;
		this.RefreshButtons();
	}

	protected override void RefreshButtons()
	{
		base.RefreshButtons();
		if (this.ApplyButton != null)
		{
			this.ApplyButton.Enable = this.CanApply;
		}
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.unitInfoPanel = GuiPanel.Instanciate<UnitInfoPanel>(this.DockingPanel, this.UnitInfoPanelPrefab, "2UnitInfoPanel");
		if (this.unitInfoPanel != null)
		{
			this.unitInfoPanel.Load();
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		base.CreateMode = (parameters != null && parameters.Length > 0 && parameters[0] is UnitBodyDefinition);
		base.DesignAltered = false;
		this.IsNameValid = !base.CreateMode;
		yield return base.OnShow(parameters);
		if (base.IsVisible && this.unitInfoPanel != null && base.EditableUnitDesign != null)
		{
			this.unitInfoPanel.Show(new object[]
			{
				base.EditableUnitDesign
			});
		}
		this.RefreshButtons();
	}

	protected override IEnumerator OnHide(bool instant = false)
	{
		if (this.unitInfoPanel != null)
		{
			this.unitInfoPanel.Hide(instant);
		}
		yield return base.OnHide(instant);
	}

	protected override void OnUnload()
	{
		if (this.unitInfoPanel != null)
		{
			this.unitInfoPanel.Unload();
			Object.Destroy(this.unitInfoPanel);
			this.unitInfoPanel = null;
		}
		base.OnUnload();
	}

	private void OnApplyCB(GameObject obj)
	{
		if (!this.CanApply || base.PlayerController == null || base.Empire == null)
		{
			return;
		}
		OrderEditUnitDesign order = base.CreateMode ? new OrderCreateUnitDesign(base.Empire.Index, base.EditableUnitDesign) : new OrderEditUnitDesign(base.Empire.Index, base.EditableUnitDesign);
		base.PlayerController.PostOrder(order);
		this.Hide(false);
	}
}
