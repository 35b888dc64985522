/*
 * Describes a unit battle action read from XML: whether it can be defended, its range, how terrain
 * is considered, which action kinds it covers and a ShiftingForm number.
 */
using System;
using System.Xml.Serialization;

public class BattleActionUnit : BattleAction
{
	/// <summary>
	/// Each value is a distinct bit, so Type can hold several kinds at once; for example Attack |
	/// Move is 3.
	/// </summary>
	[Flags]
	public enum ActionType
	{
		Attack = 1,
		Move = 2,
		Wait = 4,
		TargetDeath = 8,
		Defense = 16,
		Death = 32,
		Support = 64,
		Hit = 128,
		ContenderAction = 256,
		Activation = 512,
		Deactivation = 1024,
		PrepareHit = 2048,
		PrepareDefense = 4096,
		PrepareAttack = 8192,
		Retreat = 16384
	}

	public enum TerrainConsiderationMethod
	{
		None,
		PassableTransition,
		Range
	}

	/// <summary>
	/// Defaults are defensible, Range at int.MaxValue, no terrain consideration and ShiftingForm
	/// -1, while Type stays 0, which matches no named flag.
	/// </summary>
	public BattleActionUnit()
	{
		this.Defensible = true;
		this.Range = int.MaxValue;
		this.TerrainConsideration = BattleActionUnit.TerrainConsiderationMethod.None;
		this.ShiftingForm = -1;
	}
	[XmlAttribute]
	public bool Defensible { get; set; }

	[XmlAttribute]
	public int Range { get; set; }

	[XmlAttribute]
	public BattleActionUnit.TerrainConsiderationMethod TerrainConsideration { get; set; }

	[XmlAttribute]
	public BattleActionUnit.ActionType Type { get; set; }

	[XmlAttribute]
	public int ShiftingForm { get; set; }
}
