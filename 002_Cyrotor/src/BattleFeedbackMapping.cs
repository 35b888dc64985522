/*
 * Holds one battle-feedback entry read from XML: which sides it applies to, two icon indices and
 * two mask names. GetIconeIndex returns the alpha or the color index according to the type asked
 * for; any other type value asserts and returns -1.
 */
using Cyrotor;
using System.Xml.Serialization;

public class BattleFeedbackMapping : DatatableElement
{
	[XmlElement("LeftSide")]
	public bool LeftSide
	{
		get;
		set;
	}

	[XmlElement("UpSide")]
	public bool UpSide
	{
		get;
		set;
	}

	[XmlElement("RightSide")]
	public bool RightSide
	{
		get;
		set;
	}

	[XmlElement("GroundSide")]
	public bool GroundSide
	{
		get;
		set;
	}

	[XmlElement("IconeAlphaIndex")]
	public int IconeAlphaIndex
	{
		get;
		set;
	}

	[XmlElement("IconeColorIndex")]
	public int IconeColorIndex
	{
		get;
		set;
	}

	[XmlElement("AlphaMask")]
	public string AlphaMask
	{
		get;
		set;
	}

	[XmlElement("ColorMask")]
	public string ColorMask
	{
		get;
		set;
	}

	public int GetIconeIndex(BattleFeedbackMapping.IconeIndexType iconeType)
	{
		if (iconeType == BattleFeedbackMapping.IconeIndexType.Alpha)
		{
			return this.IconeAlphaIndex;
		}
		if (iconeType != BattleFeedbackMapping.IconeIndexType.Color)
		{
			Diagnostics.Assert(false);
			return -1;
		}
		return this.IconeColorIndex;
	}

	public enum IconeIndexType
	{
		Alpha,
		Color
	}
}
