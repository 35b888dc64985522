/*
 * Datatable entry of named integer sort keys read from XML. It also serves as an
 * IComparer<StaticString>, so names order by their configured value, and names with no entry sort
 * last as int.MaxValue.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public class GuiSorting : IDatatableElement, IComparer<StaticString>
{
	public class SortValue
	{
		[XmlAttribute]
		public string Name
		{
			get;
			set;
		}

		[XmlIgnore]
		public int Value
		{
			get;
			set;
		}

		[XmlText]
		public string XmlSerializableValue
		{
			get
			{
				return this.Value.ToString();
			}
			// Text that is not a valid Int32, e.g. "abc" or empty text, becomes 0, so that entry
			// sorts before every positive key.
			set
			{
				int parsedValue;
				if (Int32.TryParse(value, out parsedValue))
				{
					this.Value = parsedValue;
				}
				else
				{
					this.Value = 0;
				}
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

	[XmlElement(ElementName = "SortValue", Type = typeof(GuiSorting.SortValue))]
	public GuiSorting.SortValue[] SortValues
	{
		get;
		set;
	}

	public int GetSortValue(StaticString name)
	{
		// Returns the first entry whose name matches.
		for (int i = 0; i < this.SortValues.Length; i++)
		{
			if ((StaticString)this.SortValues[i].Name == name)
			{
				return this.SortValues[i].Value;
			}
		}
		return int.MaxValue;
	}

	public int Compare(StaticString left, StaticString right)
	{
		if (left == right)
		{
			return 0;
		}
		int leftValue = int.MaxValue;
		int rightValue = int.MaxValue;
		// Unlike GetSortValue, this scan keeps the last match if a name is listed twice. Two
		// unlisted names both get int.MaxValue and compare as equal.
		for (int i = 0; i < this.SortValues.Length; i++)
		{
			if ((StaticString)this.SortValues[i].Name == left)
			{
				leftValue = this.SortValues[i].Value;
			}
			if ((StaticString)this.SortValues[i].Name == right)
			{
				rightValue = this.SortValues[i].Value;
			}
		}
		// Example: values 2 and 5 give a negative result, so the left name sorts first.
		return leftValue.CompareTo(rightValue);
	}
}
