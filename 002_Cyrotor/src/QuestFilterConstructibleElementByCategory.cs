/*
 * Filters constructible elements by category, which is read from the XML Category attribute into a
 * StaticString. Check passes every element when Category is null or empty, and otherwise only
 * elements whose category matches.
 */
using System;
using System.Xml.Serialization;


using Cyrotor;


public class QuestFilterConstructibleElementByCategory
{
	#region Serializable properties

	[XmlIgnore]
	public StaticString Category { get; protected set; }

	[XmlAttribute("Category")]
	public string XmlSerializableCategory
	{
		get { return this.Category; }
		set { this.Category = value; }
	}

	#endregion

	#region Methods

	public bool Check(ConstructibleElement constructibleElement)
	{
		if (!StaticString.IsNullOrEmpty(this.Category) && constructibleElement.Category != this.Category)
		{
			return false;
		}

		return true;
	}

	#endregion
}
