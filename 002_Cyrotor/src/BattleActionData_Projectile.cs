/*
 * Holds the XML-loaded settings of a projectile: asset path, launch angle, speed and motion
 * distances, trajectory shape, range restriction, origin and target bones with local offsets, and
 * an impact effect name. XmlSerializer builds it through the parameterless constructor, so the
 * constructor's defaults remain for any attribute the XML leaves out. The two offsets are Vector3
 * values that reach XML only through comma-separated string properties. IsValidForRangeType checks
 * the range restriction against a range a caller asks for.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;
using UnityEngine;

public class BattleActionData_Projectile : BattleActionData
{
	public enum RangeRestrictionType
	{
		None,
		CloseRange,
		LongRange
	}

	public enum TrajectoryType
	{
		linear,
		parabolic
	}
	
	/// <summary>
	/// Defaults are a parabolic trajectory at angle 60, speed 5, fade ratio 1 and no range
	/// restriction; the distances and speed reduction stay 0, and the bone names and impact effect
	/// stay null unless the XML sets them.
	/// </summary>
	public BattleActionData_Projectile()
	{
		this.AssetPath = string.Empty;
		this.Trajectory = BattleActionData_Projectile.TrajectoryType.parabolic;
		this.RangeRestriction = BattleActionData_Projectile.RangeRestrictionType.None;
		this.Angle = 60f;
		this.Speed = 5f;
		this.ProgressionRatioBeforeFadeOut = 1f;
	}
	[XmlAttribute]
	public string AssetPath { get; set; }

	[XmlAttribute]
	public float Angle { get; set; }

	[XmlAttribute]
	public float Speed { get; set; }

	[XmlAttribute]
	public float ProgressionRatioBeforeFadeOut { get; set; }

	[XmlAttribute]
	public float AccelerationDistance { get; set; }

	[XmlAttribute]
	public float BrakingDistance { get; set; }

	[XmlAttribute]
	public float SpeedReductionFactorMax { get; set; }
	
	[XmlAttribute]
	public BattleActionData_Projectile.RangeRestrictionType RangeRestriction { get; set; }
	
	[XmlAttribute]
	public BattleActionData_Projectile.TrajectoryType Trajectory { get; set; }
	
	[XmlAttribute]
	public string OriginBoneName { get; set; }
	
	[XmlAttribute]
	public string TargetBoneName { get; set; }
	
	/// <summary>
	/// The private setters mean that outside this class the offsets change only through the string
	/// properties below.
	/// </summary>
	[XmlIgnore]
	public Vector3 LocalOriginOffset { get; private set; }

	[XmlIgnore]
	public Vector3 LocalTargetOffset { get; private set; }

	/// <summary>
	/// Vector3 is stored as "x,y,z" text because it cannot be an XML attribute. Empty text, or a
	/// part count other than three, leaves the offset unchanged. A part that fails to parse becomes
	/// 0. Both the formatting and the parsing use the invariant culture.
	/// </summary>
	[XmlAttribute("LocalOriginOffset")]
	public string XmlSerializableLocalOriginOffset
	{
		get
		{
			// Example: an offset of (1.5, 0, -2) is written as "1.5,0,-2"; the invariant culture
			// keeps a culture's decimal comma out of the text, which would otherwise break the
			// three-part split.
			return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", new object[]
			{
				this.LocalOriginOffset.x,
				this.LocalOriginOffset.y,
				this.LocalOriginOffset.z
			});
		}
		set
		{
			if (!string.IsNullOrEmpty(value))
			{
				string[] array = value.Split(new char[] { ',' });
				if (array.Length == 3)
				{
					float x;
					float.TryParse(array[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out x);
					float y;
					float.TryParse(array[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out y);
					float z;
					float.TryParse(array[2], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out z);
					// Vector3 is a struct returned by value, so the offset is replaced as a whole
					// rather than by setting x, y or z through the property.
					this.LocalOriginOffset = new Vector3(x, y, z);
				}
			}
		}
	}

	/// <summary>
	/// Uses the same text format and parsing rules as the origin offset, applied to the target
	/// offset.
	/// </summary>
	[XmlAttribute("LocalTargetOffset")]
	public string XmlSerializableLocalTargetOffset
	{
		get
		{
			return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", new object[]
			{
				this.LocalTargetOffset.x,
				this.LocalTargetOffset.y,
				this.LocalTargetOffset.z
			});
		}
		set
		{
			if (!string.IsNullOrEmpty(value))
			{
				string[] array = value.Split(new char[] { ',' });
				if (array.Length == 3)
				{
					float x;
					float.TryParse(array[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out x);
					float y;
					float.TryParse(array[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out y);
					float z;
					float.TryParse(array[2], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out z);
					this.LocalTargetOffset = new Vector3(x, y, z);
				}
			}
		}
	}

	/// <summary>
	/// Read from an ImpactFx child element rather than an attribute.
	/// </summary>
	[XmlElement("ImpactFx")]
	public string ImpactFxName { get; set; }
	
	public bool IsValidForRangeType(BattleActionData_Projectile.RangeRestrictionType requestedRange)
	{
		// No restriction accepts every request; otherwise only an exact match passes, so a
		// CloseRange projectile fails both a LongRange and a None request.
		if (this.RangeRestriction == BattleActionData_Projectile.RangeRestrictionType.None)
		{
			return true;
		}
		return this.RangeRestriction == requestedRange;
	}
}
