/*
 * Shows a row of trade-route income figures, one label per property name taken from a
 * GuiTradeRouteIncomesDefinition chosen by a key. Each Show method rebuilds the name list and a
 * values array of the same length. It fills the values from all the empire's cities, a given list
 * of routes, one city or one route, then lays out the labels. For routes, dust and science income
 * are reduced by the outbound city's leeched percentages. Instances compare by the sum of their
 * values, which lets a set of them be ordered by total income.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;

public class TradeRoutesIncomeEnumerator : MonoBehaviour, IComparable, IComparable<TradeRoutesIncomeEnumerator>
{
	public Transform TradeRouteIncomePrefab;

	public AgeTransform AgeTransform;

	public AgeTransform TradeRouteIncomesTable;

	private List<StaticString> tradeRouteIncomePropertyNames;

	private float[] tradeRouteIncomePropertyValues;

	private float tradeRouteIncomeWidth;

	private IDatabase<GuiTradeRouteIncomesDefinition> tradeRouteIncomesDefinitionDatatable;

	private AgeTransform.RefreshTableItem<StaticString> setupTradeRoutesIncomeDelegate;

	private Empire Empire { get; set; }

	private DepartmentOfPlanificationAndDevelopment DepartmentOfPlanificationAndDevelopment { get; set; }

	private float OverallIncome
	{
		get
		{
			// Sums every shown value and is zero before any Show call.
			float total = 0f;
			if (this.tradeRouteIncomePropertyValues != null)
			{
				for (int i = 0; i < this.tradeRouteIncomePropertyValues.Length; i++)
				{
					total += this.tradeRouteIncomePropertyValues[i];
				}
			}
			return total;
		}
	}

	public void Bind(Empire empire)
	{
		this.Empire = empire;
		this.DepartmentOfPlanificationAndDevelopment = this.Empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
	}

	public void Unbind()
	{
		this.DepartmentOfPlanificationAndDevelopment = null;
		this.Empire = null;
	}

	public void ShowAllTradeRoutesIncome()
	{
		this.BuildTradeRouteIncomePropertyNames("AllTradeRoutes");
		// Index i lines up with both arrays that BuildTradeRouteIncomePropertyNames has just
		// sized.
		for (int i = 0; i < this.tradeRouteIncomePropertyNames.Count; i++)
		{
			this.tradeRouteIncomePropertyValues[i] = this.GetAllCityTradeRoutesIncome(this.tradeRouteIncomePropertyNames[i]);
		}
		this.InternalRefreshContent();
	}

	public void ShowAllIntermediateTradeRoutesIncome()
	{
		// The empire-wide Show methods read Empire, so Bind must come first.
		this.BuildTradeRouteIncomePropertyNames("AllIntermediateTradeRoutes");
		for (int i = 0; i < this.tradeRouteIncomePropertyNames.Count; i++)
		{
			this.tradeRouteIncomePropertyValues[i] = this.GetAllCityTradeRoutesIncome(this.tradeRouteIncomePropertyNames[i]);
		}
		this.InternalRefreshContent();
	}

	public void ShowOtherEmpireTradeRoutesIncome(List<GuiTradeRoute> guiTradeRoutesWithOtherEmpire)
	{
		this.BuildTradeRouteIncomePropertyNames("OtherEmpireTradeRoutes");
		for (int i = 0; i < this.tradeRouteIncomePropertyNames.Count; i++)
		{
			this.tradeRouteIncomePropertyValues[i] = this.GetListedTradeRoutesIncome(guiTradeRoutesWithOtherEmpire, this.tradeRouteIncomePropertyNames[i]);
		}
		this.InternalRefreshContent();
	}

	public void ShowCityTradeRoutesIncome(City city)
	{
		this.BuildTradeRouteIncomePropertyNames("CityTradeRoutes");
		for (int i = 0; i < this.tradeRouteIncomePropertyNames.Count; i++)
		{
			this.tradeRouteIncomePropertyValues[i] = this.GetOneCityTradeRoutesIncome(city, this.tradeRouteIncomePropertyNames[i]);
		}
		this.InternalRefreshContent();
	}

	public void ShowOneTradeRouteIncome(GuiTradeRoute guiTradeRoute)
	{
		this.BuildTradeRouteIncomePropertyNames("OneTradeRoute");
		for (int i = 0; i < this.tradeRouteIncomePropertyNames.Count; i++)
		{
			this.tradeRouteIncomePropertyValues[i] = this.GetOneTradeRouteIncome(guiTradeRoute, this.tradeRouteIncomePropertyNames[i]);
		}
		this.InternalRefreshContent();
	}

	public int CompareTo(TradeRoutesIncomeEnumerator other)
	{
		// Orders ascending by total income, so lower totals sort first.
		return this.OverallIncome.CompareTo(other.OverallIncome);
	}

	public int CompareTo(object obj)
	{
		return this.CompareTo((TradeRoutesIncomeEnumerator)obj);
	}

	private void InternalRefreshContent()
	{
		// Arrangement is off while the labels are reserved and filled, and it is turned back on
		// once each one has its text and width.
		this.TradeRouteIncomesTable.TableArrangement = false;
		this.TradeRouteIncomesTable.ReserveChildren(this.tradeRouteIncomePropertyNames.Count, this.TradeRouteIncomePrefab, "TradeRouteIncome");
		this.TradeRouteIncomesTable.RefreshChildrenIList(this.tradeRouteIncomePropertyNames, this.setupTradeRoutesIncomeDelegate, true, false);
		this.TradeRouteIncomesTable.TableArrangement = true;
	}

	private void Awake()
	{
		// Created before any Show call can use it in InternalRefreshContent.
		this.setupTradeRoutesIncomeDelegate = new AgeTransform.RefreshTableItem<StaticString>(this.SetupTradeRoutesIncome);
	}

	private void OnDestroy()
	{
		this.Unbind();
		this.setupTradeRoutesIncomeDelegate = null;
	}

	private void BuildTradeRouteIncomePropertyNames(StaticString incomeType)
	{
		// If the key has no definition, the previous name list is kept, and the values array and
		// width are rebuilt for it.
		this.tradeRouteIncomesDefinitionDatatable = Databases.GetDatabase<GuiTradeRouteIncomesDefinition>(false);
		Diagnostics.Assert(this.tradeRouteIncomesDefinitionDatatable != null);
		GuiTradeRouteIncomesDefinition incomesDefinition = this.tradeRouteIncomesDefinitionDatatable.GetValue(incomeType);
		if (incomesDefinition != null)
		{
			this.tradeRouteIncomePropertyNames = ((from tradeRouteIncome in incomesDefinition.TradeRouteIncomes
			select tradeRouteIncome.Value).ToList<StaticString>());
		}
		this.tradeRouteIncomePropertyValues = new float[this.tradeRouteIncomePropertyNames.Count];
		int count = this.tradeRouteIncomePropertyNames.Count;
		// Splits the inner width evenly and rounds down. For example, a width of 400 with margin
		// 10, spacing 5 and 4 labels gives (400 - 20 - 15) / 4 = 91.25, floored to 91.
		this.tradeRouteIncomeWidth = Mathf.Floor((this.TradeRouteIncomesTable.Width - this.TradeRouteIncomesTable.HorizontalMargin * 2f - this.TradeRouteIncomesTable.HorizontalSpacing * (count - 1)) / count);
	}

	private float GetAllCityTradeRoutesIncome(StaticString propertyName)
	{
		float income = 0f;
		DepartmentOfTheInterior departmentOfTheInterior = this.Empire.GetAgency<DepartmentOfTheInterior>();
		// Cities without the property add nothing to the sum.
		foreach (City city in departmentOfTheInterior.Cities)
		{
			if (city.HasProperty(propertyName))
			{
				income += city.GetPropertyValue(propertyName);
			}
		}
		return income;
	}

	private float GetListedTradeRoutesIncome(List<GuiTradeRoute> guiTradeRoutes, StaticString propertyName)
	{
		float totalIncome = 0f;
		for (int i = 0; i < guiTradeRoutes.Count; i++)
		{
			// Each route's dust or science income loses the outbound city's leeched fraction. For
			// example, an income of 20 with a value of 0.25 gives 15. Other properties are summed
			// unchanged.
			float routeIncome = guiTradeRoutes[i].GetPropertyValue(propertyName);
			float leechedDustPercent = guiTradeRoutes[i].OutboundCity.SimulationObject.GetPropertyValue("PercentOfLeechedTradeRouteCityDust");
			float leechedSciencePercent = guiTradeRoutes[i].OutboundCity.SimulationObject.GetPropertyValue("PercentOfLeechedTradeRouteCityScience");
			if (propertyName == "TradeRouteCityDustIncome")
			{
				routeIncome -= routeIncome * leechedDustPercent;
			}
			if (propertyName == "TradeRouteCityScienceIncome")
			{
				routeIncome -= routeIncome * leechedSciencePercent;
			}
			totalIncome += routeIncome;
		}
		return totalIncome;
	}

	private float GetOneCityTradeRoutesIncome(City city, StaticString propertyName)
	{
		// A city without the property shows zero.
		if (!city.HasProperty(propertyName))
		{
			return 0f;
		}
		return city.GetPropertyValue(propertyName);
	}

	private float GetOneTradeRouteIncome(GuiTradeRoute guiTradeRoute, StaticString propertyName)
	{
		// A null route shows zero; otherwise the same leech reduction as in
		// GetListedTradeRoutesIncome applies.
		if (guiTradeRoute == null)
		{
			return 0f;
		}
		float income = guiTradeRoute.GetPropertyValue(propertyName);
		float leechedDustPercent = guiTradeRoute.OutboundCity.SimulationObject.GetPropertyValue("PercentOfLeechedTradeRouteCityDust");
		float leechedSciencePercent = guiTradeRoute.OutboundCity.SimulationObject.GetPropertyValue("PercentOfLeechedTradeRouteCityScience");
		if (propertyName == "TradeRouteCityDustIncome")
		{
			income -= income * leechedDustPercent;
		}
		if (propertyName == "TradeRouteCityScienceIncome")
		{
			income -= income * leechedSciencePercent;
		}
		return income;
	}

	private void SetupTradeRoutesIncome(AgeTransform tableItem, StaticString tradeRouteIncomePropertyName, int index)
	{
		AgePrimitiveLabel component = tableItem.GetComponent<AgePrimitiveLabel>();
		// The index matches the values array filled by the Show method that triggered this
		// refresh.
		component.Text = GuiFormater.FormatQuantity(this.tradeRouteIncomePropertyValues[index], tradeRouteIncomePropertyName, 1);
		tableItem.Width = this.tradeRouteIncomeWidth;
	}
}
