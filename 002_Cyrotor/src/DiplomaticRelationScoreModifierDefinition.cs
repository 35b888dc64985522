/*
 * Holds the settings of one diplomatic score modifier loaded from XML: category, curve reference,
 * score-axis bounds, cumulative limits and minimum turn duration. Curve looks the referenced
 * AnimationCurve up in the database on first read and keeps it in a private field. The second
 * constructor builds a definition in code instead, wrapping a Unity curve so no database lookup is
 * needed.
 */
using System.Xml.Serialization;
using UnityEngine;
using Cyrotor.Unity.Framework;
using Cyrotor;
using Cyrotor.Unity.Xml;
using AnimationCurve = Cyrotor.Unity.Framework.AnimationCurve;

[XmlRootAttribute("DiplomaticRelationScoreModifier"), XmlTypeAttribute("DiplomaticRelationScoreModifier")]
public class DiplomaticRelationScoreModifierDefinition : DatatableElement
{
	[XmlIgnoreAttribute]
	public virtual StaticString Category
	{
		get;
		protected set;
	}

	/// <summary>
	/// String surrogate for XML that converts to and from the StaticString Category.
	/// </summary>
	[XmlAttributeAttribute("Category")]
	public string XmlSerializableCategory
	{
		get
		{
			return this.Category;
		}
		set
		{
			this.Category = value;
		}
	}

	[XmlElementAttribute]
	public XmlNamedReference CurveReference
	{
		get;
		set;
	}

	/// <summary>
	/// Returns the stored curve when set; otherwise looks CurveReference up by name, so a lookup
	/// that leaves the field null is repeated on each read.
	/// </summary>
	[XmlIgnoreAttribute]
	public AnimationCurve Curve
	{
		get
		{
			if (this.animationCurve != null)
			{
				return this.animationCurve;
			}
			IDatabase<AnimationCurve> database = Databases.GetDatabase<AnimationCurve>(false);
			Diagnostics.Assert(database != null);
			database.TryGetValue((StaticString)this.CurveReference, out this.animationCurve);
			return this.animationCurve;
		}
	}
	
	[XmlElementAttribute]
	public float MaximumCumulativeTrendValue
	{
		get;
		set;
	}
	
	[XmlElementAttribute]
	public float MaximumCumulativeValue
	{
		get;
		set;
	}
	
	[XmlElementAttribute]
	public float MinimumCumulativeTrendValue
	{
		get;
		set;
	}
	
	[XmlElementAttribute]
	public float MinimumCumulativeValue
	{
		get;
		set;
	}

	[XmlElementAttribute]
	public int MinimumTurnDuration
	{
		get;
		set;
	}
	
	[XmlElementAttribute]
	public float ScoreAxisMaximumValue
	{
		get;
		set;
	}

	[XmlElementAttribute]
	public float ScoreAxisMinimumValue
	{
		get;
		set;
	}
	
	private AnimationCurve animationCurve;

	public DiplomaticRelationScoreModifierDefinition()
	{
	}

	/// <summary>
	/// The parameter order puts minimumCumulativeTrendValue before maximumCumulativeTrendValue.
	/// CurveReference stays unset, and the curve keys are copied into a framework curve named
	/// MyCurve.
	/// </summary>
	public DiplomaticRelationScoreModifierDefinition(StaticString name, StaticString category, UnityEngine.AnimationCurve curve, float maximumCumulativeValue, float minimumCumulativeValue, float minimumCumulativeTrendValue, float maximumCumulativeTrendValue, int minimumTurnDuration, float scoreAxisMinimumValue, float scoreAxisMaximumValue)
	{
		this.Name = name;
		this.Category = category;
		this.animationCurve = new AnimationCurve("MyCurve", curve.keys);
		this.MaximumCumulativeValue = maximumCumulativeValue;
		this.MinimumCumulativeValue = minimumCumulativeValue;
		this.MaximumCumulativeTrendValue = maximumCumulativeTrendValue;
		this.MinimumCumulativeTrendValue = minimumCumulativeTrendValue;
		this.ScoreAxisMaximumValue = scoreAxisMaximumValue;
		this.ScoreAxisMinimumValue = scoreAxisMinimumValue;
		this.MinimumTurnDuration = minimumTurnDuration;
	}
}
