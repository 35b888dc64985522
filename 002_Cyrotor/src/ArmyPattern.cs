/*
 * Describes an army by a power value, an availability time, two flags and a list of unit pattern
 * categories, and saves and loads them as versioned XML. WriteXml always writes version 5, and
 * ReadXml branches on the stored version so older data still loads. The flags are read only from
 * version 4, the categories from version 3 and the per-category tokens from version 5, and a
 * version 2 entry has one extra element that is skipped. Refresh overwrites the settings in one
 * call, and Release empties and drops the category list.
 */
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System.Collections.Generic;
using Cyrotor.Path;

public class ArmyPattern : IXmlSerializable
{
	/// <summary>
	/// One category entry. Category defaults to the empty string, and Tokens stays null when no
	/// tokens were stored.
	/// </summary>
	public class UnitPatternCategory
	{
		public StaticString Category;

		public PathTokens Tokens;

		public UnitPatternCategory()
		{
			Category = string.Empty;
			Tokens = null;
		}
	}

	public List<UnitPatternCategory> UnitPatternCategoryList { get; set; }

	public int AvailabilityTime { get; set; }

	public float Power { get; set; }

	public bool MaxPower { get; set; }

	public bool PerUnitTest { get; set; }

	public ArmyPattern()
	{
		AvailabilityTime = 5;
		Power = 0f;
		MaxPower = false;
		PerUnitTest = false;
		UnitPatternCategoryList = new List<UnitPatternCategory>();
	}

	public void ReadXml(XmlReader reader)
	{
		int version = reader.ReadVersionAttribute();
		Power = reader.GetAttribute<float>("Power");
		AvailabilityTime = reader.GetAttribute<int>("AvailabilityTime");
		if (version >= 4)
		{
			MaxPower = reader.GetAttribute<bool>("MaxPower");
			PerUnitTest = reader.GetAttribute<bool>("PerUnitTest");
		}
		// All attributes are taken before ReadStartElement moves into the child elements.
		reader.ReadStartElement();
		// WriteXml always writes Count 0 here, so its output takes the Skip branch. A positive
		// count reads each UnitPattern in turn to move past them.
		int unitPatternCount = reader.GetAttribute<int>("Count");
		if (unitPatternCount > 0)
		{
			reader.ReadStartElement("UnitPatterns");
			for (int i = 0; i < unitPatternCount; i++)
			{
				UnitPattern unitPattern = new UnitPattern();
				reader.ReadElementSerializable(ref unitPattern);
			}
			reader.ReadEndElement();
		}
		else
		{
			reader.Skip("UnitPatterns");
		}
		if (version == 2)
		{
			reader.Skip();
		}
		if (version >= 3)
		{
			int categoryCount = reader.GetAttribute<int>("Count");
			if (categoryCount > 0)
			{
				reader.ReadStartElement("UnitPatternCategoryList");
				for (int j = 0; j < categoryCount; j++)
				{
					UnitPatternCategory unitPatternCategory = new UnitPatternCategory();
					// An empty Category element leaves the default empty string in place.
					StaticString category = (StaticString)reader.ReadElementString("Category");
					if (!StaticString.IsNullOrEmpty(category))
					{
						unitPatternCategory.Category = category;
					}
					if (version >= 5)
					{
						StaticString tokens = (StaticString)reader.ReadElementString("Tokens");
						// An empty Tokens element leaves Tokens null. WriteXml stores a null
						// Tokens as an empty element, so null survives a save and load.
						if (!StaticString.IsNullOrEmpty(tokens))
						{
							unitPatternCategory.Tokens = new PathTokens();
							unitPatternCategory.Tokens.Parse((string)tokens);
						}
					}
					UnitPatternCategoryList.Add(unitPatternCategory);
				}
				reader.ReadEndElement();
			}
			else
			{
				reader.Skip();
			}
		}
	}

	public void WriteXml(XmlWriter writer)
	{
		int version = writer.WriteVersionAttribute(5);
		writer.WriteAttributeString("Power", Power);
		writer.WriteAttributeString("MaxPower", MaxPower);
		writer.WriteAttributeString("PerUnitTest", PerUnitTest);
		writer.WriteAttributeString("AvailabilityTime", AvailabilityTime);
		writer.WriteStartElement("UnitPatterns");
		writer.WriteAttributeString("Count", 0);
		writer.WriteEndElement();
		if (version >= 3)
		{
			writer.WriteStartElement("UnitPatternCategoryList");
			writer.WriteAttributeString("Count", UnitPatternCategoryList.Count);
			for (int i = 0; i < UnitPatternCategoryList.Count; i++)
			{
				UnitPatternCategory unitPatternCategory = UnitPatternCategoryList[i];
				writer.WriteElementString("Category", unitPatternCategory.Category);
				// A Tokens element is written for every category, empty when null, because a
				// version 5 reader expects one after each Category.
				if (unitPatternCategory.Tokens != null)
				{
					writer.WriteElementString("Tokens", UnitPatternCategoryList[i].Tokens.ToString());
				}
				else
				{
					writer.WriteElementString("Tokens", string.Empty);
				}
			}
			writer.WriteEndElement();
		}
	}

	/// <summary>
	/// With maxPower set, the power argument is ignored. For example, Refresh(10f, true, false, 3)
	/// stores float.MaxValue, not 10.
	/// </summary>
	public void Refresh(float power, bool maxPower, bool perUnitTest, int availabilityTime)
	{
		AvailabilityTime = availabilityTime;
		MaxPower = maxPower;
		PerUnitTest = perUnitTest;
		if (maxPower)
		{
			Power = float.MaxValue;
		}
		else
		{
			Power = power;
		}
	}

	/// <summary>
	/// The list is left null, so WriteXml, which reads its Count, must not run after this.
	/// </summary>
	public void Release()
	{
		if (UnitPatternCategoryList != null)
		{
			UnitPatternCategoryList.Clear();
		}
		UnitPatternCategoryList = null;
	}
}
