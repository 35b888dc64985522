using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// The base of the marketplace's rows (a resource, a booster, a unit or a hero on sale): it is bound
/// to the tradable and to the empire that looks at it, keeps the values the rows are sorted on (the
/// name, the price with the sales taxes, and the price level: the price less the reference price of
/// a buyout) and shows the price and its level. Its toggle selects the row in the list panel.
/// </summary>
public abstract class TradableLine : SortedLine
{
	public AgeControlToggle SelectionToggle;

	public AgePrimitiveLabel PriceLabel;

	public AgeTransform PriceLevelGroup;

	public AgePrimitiveLabel PriceLevelLabel;

	protected Empire empire;

	protected IGuiPanelHelper guiPanelHelper;

	protected TradablesListPanel parent;

	public abstract Tradable Tradable { get; }

	public string LocalizedName { get; protected set; }

	public float Price { get; protected set; }

	/// <summary>
	/// The price less the reference price of a buyout: above 0 when the tradable costs more than it
	/// is worth.
	/// </summary>
	public float PriceLevel { get; protected set; }

	public virtual void Bind(ITradable tradable, Empire empire, TradablesListPanel parent)
	{
		this.empire = empire;
		this.parent = parent;
		IGuiService guiService = Services.GetService<IGuiService>();
		this.guiPanelHelper = (guiService != null) ? guiService.GuiPanelHelper : null;
		this.AgeTransform.Visible = true;
	}

	public virtual void Unbind()
	{
		this.empire = null;
		this.parent = null;
		this.LocalizedName = null;
		this.Price = 0f;
		this.PriceLevel = 0f;
	}

	public virtual void RefreshContent()
	{
	}

	/// <summary>
	/// Shows the price in the empire's money, marked when the empire can't afford it.
	/// </summary>
	protected virtual void DisplayPrice()
	{
		if (this.PriceLabel != null)
		{
			this.PriceLabel.Text = GuiFormater.FormatInstantCost(this.empire, this.Price, DepartmentOfTheTreasury.Resources.EmpireMoney, false, 1);
		}
	}

	/// <summary>
	/// Shows the price level with its sign (how far the price is above or below the reference).
	/// </summary>
	protected virtual void DisplayPriceLevel()
	{
		if (this.PriceLevelLabel != null)
		{
			this.PriceLevelLabel.Text = GuiFormater.FormatGui(this.PriceLevel, false, false, true, 1);
		}
	}

	private void OnToggleLineCB(GameObject obj)
	{
		if (this.parent != null)
		{
			this.parent.OnToggleLine(this);
		}
	}
}
