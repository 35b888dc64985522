using System;
using System.Globalization;
using System.Text;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

/// <summary>
/// How the panels write numbers: values with a fixed number of decimals (trailing zeros dropped),
/// percentages, signs, and costs, stocks and quantities followed by their resource's symbol.
/// </summary>
public static class GuiFormater
{
	/// <summary>
	/// The infinite sign, shown for counts of turns that never end.
	/// </summary>
	public const char Infinite = '\u221E';

	/// <summary>
	/// The colour tag that marks a cost the empire cannot pay.
	/// </summary>
	public const string ColorFormatUnaffordable = "#FF0000#";

	public static readonly Color ColorDarkRed = new Color(0.6f, 0.1f, 0.1f, 1f);

	public static readonly Color ColorGold = new Color(0.95f, 0.8f, 0.45f, 1f);

	/// <summary>
	/// The value with at most decimals digits after the point (trailing zeros dropped); asPercent
	/// shows value * 100 followed by '%'; asCeiled rounds up at that precision instead of to the
	/// nearest; withSign puts a '+' before values of zero or more.
	/// </summary>
	public static string FormatGui(float value, bool asPercent = false, bool asCeiled = false, bool withSign = false, int decimals = 1)
	{
		if (float.IsInfinity(value))
		{
			return GuiFormater.Infinite.ToString();
		}
		if (float.IsNaN(value))
		{
			return "-";
		}
		double shown = asPercent ? (double)value * 100.0 : (double)value;
		decimals = Mathf.Clamp(decimals, 0, 6);
		double scale = Math.Pow(10.0, decimals);
		if (asCeiled)
		{
			// The epsilon keeps float noise (0.35 * 100 = 35.0000038) from rounding up a whole
			// step.
			shown = Math.Ceiling(shown * scale - 0.001) / scale;
		}
		else
		{
			shown = Math.Round(shown * scale, MidpointRounding.AwayFromZero) / scale;
		}
		if (shown == 0.0)
		{
			shown = 0.0;
		}
		string formatted = shown.ToString((decimals > 0) ? ("0." + new string('#', decimals)) : "0", CultureInfo.InvariantCulture);
		if (withSign && shown >= 0.0)
		{
			formatted = "+" + formatted;
		}
		if (asPercent)
		{
			formatted += "%";
		}
		return formatted;
	}

	public static string FormatGui(float value, bool asPercent, bool asCeiled, bool withSign, DecimalPrecision precision)
	{
		return GuiFormater.FormatGui(value, asPercent, asCeiled, withSign, (int)precision);
	}

	/// <summary>
	/// The quantity followed by the resource's symbol, e.g. "12.5" and the symbol of the dust.
	/// </summary>
	public static string FormatQuantity(float quantity, StaticString resourceName, int decimals)
	{
		return GuiFormater.FormatGui(quantity, false, false, false, decimals) + GuiFormater.FormatSymbol(resourceName);
	}

	/// <summary>
	/// The stock followed by the resource's symbol; useFloor shows the whole units only.
	/// </summary>
	public static string FormatStock(float stock, StaticString resourceName, int decimals, bool useFloor)
	{
		if (useFloor)
		{
			stock = Mathf.Floor(stock);
		}
		return GuiFormater.FormatQuantity(stock, resourceName, decimals);
	}

	/// <summary>
	/// The stock and its symbol, then the net gain per turn with its sign in brackets, e.g.
	/// "120 (+5)"; useFloor shows whole units only.
	/// </summary>
	public static string FormatStockAndNet(float stock, float net, StaticString resourceName, bool useFloor)
	{
		int decimals = 1;
		if (useFloor)
		{
			stock = Mathf.Floor(stock);
			net = Mathf.Floor(net);
			decimals = 0;
		}
		return GuiFormater.FormatStock(stock, resourceName, decimals, false) + " (" + GuiFormater.FormatGui(net, false, false, true, decimals) + ")";
	}

	/// <summary>
	/// A cost paid at once: the amount (rounded up) and the resource's symbol, marked red when the
	/// empire cannot pay it, unless ignoreAffordability.
	/// </summary>
	public static string FormatInstantCost(Cyrotor.Unity.Game.Empire empire, float cost, StaticString resourceName, bool ignoreAffordability = false, int decimals = 1)
	{
		string formattedCost = GuiFormater.FormatGui(cost, false, true, false, decimals) + GuiFormater.FormatSymbol(resourceName);
		if (!ignoreAffordability && !GuiFormater.CanAfford(empire, cost, resourceName))
		{
			formattedCost = GuiFormater.ColorFormatUnaffordable + formattedCost + AgeUtils.ColorFormatRevert;
		}
		return formattedCost;
	}

	/// <summary>
	/// The costs (as valued in the context, the empire's by default) each shown as by
	/// FormatInstantCost, separated by spaces; a cost of nothing shows "-".
	/// </summary>
	public static string FormatCost(Cyrotor.Unity.Game.Empire empire, IConstructionCost[] costs, bool ignoreAffordability, int decimals, SimulationObject context)
	{
		if (costs == null || costs.Length == 0)
		{
			return "-";
		}
		if (context == null && empire != null)
		{
			context = empire.SimulationObject;
		}
		StringBuilder costText = new StringBuilder();
		for (int index = 0; index < costs.Length; index++)
		{
			IConstructionCost cost = costs[index];
			if (cost == null)
			{
				continue;
			}
			if (costText.Length > 0)
			{
				costText.Append(" ");
			}
			float value = (context != null) ? cost.GetValue(context) : cost.GetValue();
			costText.Append(GuiFormater.FormatInstantCost(empire, value, cost.ResourceName, ignoreAffordability, decimals));
		}
		return (costText.Length > 0) ? costText.ToString() : "-";
	}

	/// <summary>
	/// One cost, shown as by FormatCost.
	/// </summary>
	public static string FormatCost(Cyrotor.Unity.Game.Empire empire, IConstructionCost cost, bool ignoreAffordability, int decimals, SimulationObject context)
	{
		return GuiFormater.FormatCost(empire, (cost != null) ? new IConstructionCost[]
		{
			cost
		} : null, ignoreAffordability, decimals, context);
	}

	private static bool CanAfford(Cyrotor.Unity.Game.Empire empire, float cost, StaticString resourceName)
	{
		if (empire == null)
		{
			return true;
		}
		DepartmentOfTheTreasury agency = empire.GetAgency<DepartmentOfTheTreasury>();
		return agency == null || agency.CanAfford(cost, resourceName);
	}

	private static string FormatSymbol(StaticString resourceName)
	{
		Cyrotor.Unity.Gui.IGuiService guiService = Services.GetService<Cyrotor.Unity.Gui.IGuiService>();
		if (guiService != null)
		{
			return guiService.FormatSymbol(resourceName);
		}
		return (resourceName != null) ? resourceName.ToString() : string.Empty;
	}
}
