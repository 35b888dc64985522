using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// One line of a term options list: the title, icon and cost of a diplomatic term the player may
/// put in a contract. Clicking it, or the mouse entering or leaving it, is told to the list panel
/// it is bound to; Bind must run before RefreshContent.
/// </summary>
public class TermOptionLine : MonoBehaviour
{
	public AgeTransform NameGroup;

	public AgePrimitiveImage IconImage;

	public AgePrimitiveLabel TitleLabel;

	public AgeTransform CostGroup;

	public AgePrimitiveLabel CostLabel;

	private TermOptionsListPanel parent;

	public GuiDiplomaticTerm GuiDiplomaticTerm { get; private set; }

	public AgeTransform AgeTransform
	{
		get
		{
			return this.GetComponent<AgeTransform>();
		}
	}

	public virtual void Bind(GuiDiplomaticTerm guiDiplomaticTerm, TermOptionsListPanel parent)
	{
		this.GuiDiplomaticTerm = guiDiplomaticTerm;
		this.parent = parent;
		if (this.CostGroup != null && this.CostGroup.AgeTooltip != null)
		{
			this.CostGroup.AgeTooltip.Class = "DiplomaticTermPriceModifiers";
			this.CostGroup.AgeTooltip.Content = "%NegotiationTermCostDescription";
			this.CostGroup.AgeTooltip.ClientData = this.GuiDiplomaticTerm;
		}
	}

	public virtual void Unbind()
	{
		if (this.CostGroup != null && this.CostGroup.AgeTooltip != null)
		{
			this.CostGroup.AgeTooltip.ClientData = null;
		}

		this.GuiDiplomaticTerm = null;
		this.parent = null;
	}

	public virtual void RefreshContent()
	{
		if (this.GuiDiplomaticTerm == null)
		{
			Diagnostics.LogError("No GuiDiplomaticTerm bound to the TermOptionLine");
			return;
		}

		this.TitleLabel.Text = this.GuiDiplomaticTerm.Title;
		if (this.NameGroup != null && this.NameGroup.AgeTooltip != null)
		{
			this.GuiDiplomaticTerm.GenerateTooltip(this.NameGroup.AgeTooltip);
		}

		this.IconImage.Image = this.GuiDiplomaticTerm.IconTexture;
		this.IconImage.TintColor = this.GuiDiplomaticTerm.IconColor;
		this.GuiDiplomaticTerm.DisplayCost(this.CostLabel);
	}

	private void OnClickLineCB(GameObject obj)
	{
		if (this.parent != null)
		{
			this.parent.OnClickTermOptionLine(this);
		}
	}

	private void OnMouseEnterLineCB(GameObject obj)
	{
		if (this.parent != null)
		{
			this.parent.OnEnterTermOptionLine(this);
		}
	}

	private void OnMouseLeaveLineCB(GameObject obj)
	{
		if (this.parent != null)
		{
			this.parent.OnLeaveTermOptionLine(this);
		}
	}
}
