/*
 * Holds the data for a diplomatic term read from XML, where repeated PriceModifierCategory
 * elements fill an array that is turned into a StaticString list the first time it is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Gui;

public class DiplomaticTermGuiElement : ExtendedGuiElement
{
	public class PriceModifierCategory
	{
		#region Public Properties

		[XmlText]
		public string XmlSerializableCategory { get; set; }

		#endregion 

	}

	/// <summary>
	/// Filled on the first read of PriceModifierCategories and never rebuilt, so later changes to
	/// the array are not reflected.
	/// </summary>
	private List<StaticString> priceModifierCategories;

	[XmlIgnore]
	public List<StaticString> PriceModifierCategories
	{
		get
		{
			if (this.priceModifierCategories == null)
			{
				// With no PriceModifierCategory elements the list is empty, not null.
				if (this.XmlSerializablePriceModifierCategories != null)
				{
					this.priceModifierCategories = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(this.XmlSerializablePriceModifierCategories, (PriceModifierCategory priceModifierCategory) => { return new StaticString(priceModifierCategory.XmlSerializableCategory); }));
				}
				else
				{
					this.priceModifierCategories = new List<StaticString>();
				}
			}

			return this.priceModifierCategories;
		}
	}

	[XmlElement(ElementName = "PriceModifierCategory", Type = typeof(PriceModifierCategory))]
	public PriceModifierCategory[] XmlSerializablePriceModifierCategories
	{
		get;
		set;
	}
}
