/*
 * Shows one trade route as a sortable row, with its status icon, both city names, the other
 * empire, the route length and its income. SetContent must run first, because the helpers and
 * property getters read the stored Empire and GuiTradeRoute. The getters fall back to an empty
 * string or -1 when no route is set, or when the route has no inbound city. Status is derived from
 * the route's simulation tags, and its name selects the GuiElement for the icon, tooltip and tint.
 * UnsetContent unbinds the income enumerator and clears the stored references.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System;
using UnityEngine;

public class TradeRouteLine : SortedLine
{
	/// <summary>
	/// The value names double as GuiElement name suffixes in ShowStatus.
	/// </summary>
	public enum TradeRouteStatus
	{
		Normal,
		SiegeBlocked,
		SwapBlocked,
		RelationBlocked,
		Broken
	}

	public AgeControlToggle SelectionToggle;

	public AgePrimitiveImage StatusIcon;

	public AgePrimitiveLabel OutboundCityLabel;

	public AgePrimitiveLabel InboundCityLabel;

	public AgePrimitiveLabel OtherEmpireLabel;

	public AgePrimitiveLabel RouteLengthLabel;

	public TradeRoutesIncomeEnumerator TradeRoutesIncomeEnumerator;

	public Empire Empire { get; private set; }

	public GuiTradeRoute GuiTradeRoute { get; private set; }

	public TradeRouteLine.TradeRouteStatus Status { get; private set; }

	public string OutboundCityName
	{
		get
		{
			if (this.GuiTradeRoute != null)
			{
				return this.GuiTradeRoute.OutboundCity.LocalizedName;
			}
			return string.Empty;
		}
	}

	public string InboundCityName
	{
		get
		{
			if (this.GuiTradeRoute != null && this.GuiTradeRoute.InboundCity != null)
			{
				return this.GuiTradeRoute.InboundCity.LocalizedName;
			}
			return string.Empty;
		}
	}

	/// <summary>
	/// This is -1 when there is no inbound city; otherwise it is the index of the inbound city's
	/// empire, which may be the viewing empire's own index.
	/// </summary>
	public int OtherEmpireIndex
	{
		get
		{
			if (this.GuiTradeRoute != null && this.GuiTradeRoute.InboundCity != null)
			{
				return this.GuiTradeRoute.InboundCity.Empire.Index;
			}
			return -1;
		}
	}

	public int RouteLength
	{
		get
		{
			if (this.GuiTradeRoute != null)
			{
				return this.GuiTradeRoute.TradeRoute.Distance;
			}
			return -1;
		}
	}

	/// <summary>
	/// Exposes the same enumerator as the public field.
	/// </summary>
	public TradeRoutesIncomeEnumerator Income
	{
		get
		{
			return this.TradeRoutesIncomeEnumerator;
		}
	}

	public void SetContent(Empire empire, GuiTradeRoute guiTradeRoute)
	{
		// Empire and GuiTradeRoute are stored before drawing, because ShowStatus, ShowOtherEmpire
		// and the name and length getters read them.
		this.Empire = empire;
		this.GuiTradeRoute = guiTradeRoute;
		this.ShowStatus();
		this.OutboundCityLabel.Text = this.OutboundCityName;
		this.InboundCityLabel.Text = this.InboundCityName;
		this.ShowOtherEmpire();
		this.RouteLengthLabel.Text = GuiFormater.FormatGui(this.RouteLength);
		// The enumerator is bound to the empire before it is asked for this route's income;
		// UnsetContent undoes the binding.
		this.TradeRoutesIncomeEnumerator.Bind(empire);
		this.TradeRoutesIncomeEnumerator.ShowOneTradeRouteIncome(this.GuiTradeRoute);
	}

	public void UnsetContent()
	{
		// The enumerator is unbound before the references it was shown with are cleared.
		this.TradeRoutesIncomeEnumerator.Unbind();
		this.GuiTradeRoute = null;
		this.Empire = null;
	}

	private void OnToggleLineCB(UnityEngine.GameObject gameObject)
	{
	}

	private void ShowStatus()
	{
		IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
		Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");
		// The tags are tested in a fixed priority, and the first match wins. A route tagged both
		// SiegeBlocked and Broken therefore shows SiegeBlocked, and RelationBlocked outranks every
		// other tag.
		if (this.GuiTradeRoute.TradeRoute.SimulationObject.Tags.Contains(TradeRoute.TradeRouteStatusRelationBlocked))
		{
			this.Status = TradeRouteLine.TradeRouteStatus.RelationBlocked;
		}
		else if (this.GuiTradeRoute.TradeRoute.SimulationObject.Tags.Contains(TradeRoute.TradeRouteStatusSwapBlocked))
		{
			this.Status = TradeRouteLine.TradeRouteStatus.SwapBlocked;
		}
		else if (this.GuiTradeRoute.TradeRoute.SimulationObject.Tags.Contains(TradeRoute.TradeRouteStatusSiegeBlocked))
		{
			this.Status = TradeRouteLine.TradeRouteStatus.SiegeBlocked;
		}
		else if (this.GuiTradeRoute.TradeRoute.SimulationObject.Tags.Contains(TradeRoute.TradeRouteStatusBroken))
		{
			this.Status = TradeRouteLine.TradeRouteStatus.Broken;
		}
		else
		{
			this.Status = TradeRouteLine.TradeRouteStatus.Normal;
		}
		GuiElement guiElement;
		// The element name is the prefix plus the enum name, for example
		// "TradeRouteStatusSwapBlocked".
		if (guiPanelHelper.TryGetGuiElement("TradeRouteStatus" + this.Status.ToString(), out guiElement))
		{
			Texture2D image;
			if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out image))
			{
				this.StatusIcon.Image = image;
			}
			string content;
			if (this.StatusIcon.AgeTransform.AgeTooltip != null)
			{
				// The tooltip is cleared first, so a status with no description, or one that
				// localizes to an empty string, does not keep the previous status's text.
				this.StatusIcon.AgeTransform.AgeTooltip.Content = null;
				if (!string.IsNullOrEmpty(guiElement.Description) && AgeLocalizer.Instance != null)
				{
					content = AgeLocalizer.Instance.LocalizeString(guiElement.Description);
					if (!string.IsNullOrEmpty(content))
					{
						this.StatusIcon.AgeTransform.AgeTooltip.Content = content;
					}
				}
			}
			ExtendedGuiElement extendedGuiElement = guiElement as ExtendedGuiElement;
			if (extendedGuiElement != null)
			{
				// Only an ExtendedGuiElement carries a color; otherwise the icon keeps its current
				// tint.
				this.StatusIcon.TintColor = extendedGuiElement.Color;
			}
		}
		else
		{
			// Without a matching element, the icon and its tooltip are cleared rather than left
			// showing an older status.
			this.StatusIcon.Image = null;
			if (this.StatusIcon.AgeTransform.AgeTooltip != null)
			{
				this.StatusIcon.AgeTransform.AgeTooltip.Content = null;
			}
		}
	}

	private void ShowOtherEmpire()
	{
		if (this.GuiTradeRoute.InboundCity == null)
		{
			this.OtherEmpireLabel.Text = string.Empty;
			return;
		}
		// A route into one of the empire's own cities shows the localized "%NegotiationYouTitle".
		// A foreign city shows "EmpireName - FactionName".
		if (this.GuiTradeRoute.InboundCity.Empire.Index == this.Empire.Index)
		{
			this.OtherEmpireLabel.Text = AgeLocalizer.Instance.LocalizeString("%NegotiationYouTitle");
		}
		else
		{
			this.OtherEmpireLabel.Text = this.GuiTradeRoute.InboundCity.Empire.LocalizedName + " - " + this.GuiTradeRoute.InboundCity.Empire.Faction.LocalizedName;
		}
		// The label is tinted with the inbound city's empire color in both cases.
		this.OtherEmpireLabel.TintColor = this.GuiTradeRoute.InboundCity.Empire.Color;
	}
}
