/*
 * XML-bound datatable entry naming a group of trade-route income values. Each value is stored as a
 * StaticString but read and written through a string Value attribute.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Xml.Serialization;

public class GuiTradeRouteIncomesDefinition : IDatatableElement
{
	public class TradeRouteIncomeDescription
	{
		[XmlIgnore]
		public StaticString Value
		{
			get;
			set;
		}

		[XmlAttribute("Value")]
		public string XmlSerializableValue
		{
			get
			{
				return this.Value;
			}
			set
			{
				this.Value = (StaticString)value;
			}
		}
	}

	[XmlIgnore]
	public StaticString Name
	{
		get;
		set;
	}

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return this.Name;
		}
		set
		{
			this.Name = (StaticString)value;
		}
	}

	/// <summary>
	/// Each TradeRouteIncome child element of the entry becomes one item of this array, in document
	/// order.
	/// </summary>
	[XmlElement(ElementName = "TradeRouteIncome", Type = typeof(GuiTradeRouteIncomesDefinition.TradeRouteIncomeDescription))]
	public GuiTradeRouteIncomesDefinition.TradeRouteIncomeDescription[] TradeRouteIncomes
	{
		get;
		set;
	}
}
