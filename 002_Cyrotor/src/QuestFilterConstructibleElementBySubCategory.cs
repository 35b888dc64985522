/*
 * Filters constructible elements by subcategory, which is read from the XML SubCategory attribute
 * into a StaticString. Check passes every element when SubCategory is null or empty, and otherwise
 * only elements whose subcategory matches.
 */
using System;
using System.Xml.Serialization;


using Cyrotor;


public class QuestFilterConstructibleElementBySubCategory
{
	#region Serializable properties

	[XmlIgnore]
	public StaticString SubCategory { get; protected set; }

	[XmlAttribute("SubCategory")]
	public string XmlSerializableSubCategory
	{
		get { return this.SubCategory; }
		set { this.SubCategory = value; }
	}

	#endregion


	#region Methods

	public bool Check(ConstructibleElement constructibleElement)
	{
		if (!StaticString.IsNullOrEmpty(this.SubCategory) && constructibleElement.SubCategory != this.SubCategory)
		{
			return false;
		}

		return true;
	}

	#endregion
}
