/*
 * XML datatable entry listing From/To pairs of terrain type names. A name maps through the first
 * pair whose From equals it.
 */
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using Cyrotor;

public class TerrainTypeTransformation : DatatableElement
{
	public TerrainTypeTransformation()
	{
		this.Transformations = new TerrainTypeTransformation.Transformation[0];
	}

	[XmlElement("Transformation")]
	public TerrainTypeTransformation.Transformation[] Transformations { get; set; }

	public StaticString Transform(StaticString terrainTypeName)
	{
		// The scan is linear, so with duplicate From entries the earliest pair wins. No match
		// returns StaticString.Empty, which looks the same as a pair whose To is empty.
		for (int i = 0; i < this.Transformations.Length; i++)
		{
			if (this.Transformations[i].From == terrainTypeName)
			{
				return this.Transformations[i].To;
			}
		}
		return StaticString.Empty;
	}

	public bool TryTransform(StaticString terrainTypeName, out StaticString result)
	{
		// Same scan as Transform, but the bool separates "no match" from a match whose To is
		// empty.
		for (int i = 0; i < this.Transformations.Length; i++)
		{
			if (this.Transformations[i].From == terrainTypeName)
			{
				result = this.Transformations[i].To;
				return true;
			}
		}
		result = StaticString.Empty;
		return false;
	}

	[StructLayout(LayoutKind.Sequential, Size = 1)]
	public struct Transformation
	{
		/// <summary>
		/// From and To are StaticString, so XmlSerializer skips them and the string properties
		/// below carry them as attributes.
		/// </summary>
		[XmlIgnore]
		public StaticString From { get; set; }

		[XmlIgnore]
		public StaticString To { get; set; }
		[XmlAttribute("From")]
		public string XmlSerializableFrom
		{
			get { return this.From; }
			set { this.From = value; }
		}
		[XmlAttribute("To")]
		public string XmlSerializableTo
		{
			get { return this.To; }
			set { this.To = value; }
		}
	}
}
