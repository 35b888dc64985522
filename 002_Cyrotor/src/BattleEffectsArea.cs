using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Battle effects that hit an area around the target position instead of the targets alone: a
/// circle, a cone or a line of tiles facing the orientation, or a rectangle in front of it. Its
/// size is a number or the name of a property of the unit that casts it (as the probability of the
/// effects is). An area whose target position lies outside the battle zone hits nothing.
/// </summary>
public class BattleEffectsArea : BattleEffects
{
	/// <summary>
	/// What SimulationHelpers.Evaluate returned for the size: a float, or the StaticString name of
	/// a property of the initiator.
	/// </summary>
	private object precomputedSize;

	public BattleEffectsArea()
	{
		this.AreaType = BattleEffectsArea.AreaTypes.Circle;
		this.precomputedSize = 0f;
	}

	public enum AreaTypes
	{
		Circle,
		Cone,
		Line,
		Rect
	}

	[XmlAttribute("AreaType")]
	public BattleEffectsArea.AreaTypes AreaType { get; set; }

	/// <summary>
	/// The radius of a circle or a cone, the length of a line, the depth and half width of a
	/// rectangle.
	/// </summary>
	[XmlAttribute("AreaSize")]
	public string AreaSize
	{
		get
		{
			return this.precomputedSize.ToString();
		}

		set
		{
			this.precomputedSize = SimulationHelpers.Evaluate(value);
		}
	}

	/// <summary>
	/// The tiles the effects hit when aimed at the target position with this orientation; null when
	/// the target position is invalid or outside the battle zone.
	/// </summary>
	public IPathfindingArea GetArea(WorldPosition targetPosition, WorldOrientation orientation, BattleSimulationUnit initiator, WorldParameters worldParameters, IBattleZone battleZone, BattleSimulationUnit activator)
	{
		if (!targetPosition.IsValid)
		{
			return null;
		}

		if (battleZone != null && !battleZone.Contains(targetPosition))
		{
			return null;
		}

		int size = Math.Max(0, (int)Math.Round(this.GetSize(initiator ?? activator)));
		if (orientation == WorldOrientation.Undefined && this.AreaType != BattleEffectsArea.AreaTypes.Circle)
		{
			// Without a direction, only a disc can be drawn.
			return new WorldCircle(targetPosition, size);
		}

		switch (this.AreaType)
		{
		case BattleEffectsArea.AreaTypes.Cone:
			return new WorldCone(targetPosition, size, orientation);
		case BattleEffectsArea.AreaTypes.Line:
			return new WorldLine(targetPosition, size, orientation);
		case BattleEffectsArea.AreaTypes.Rect:
			return new WorldRect(targetPosition, orientation, 0, (short)size, (short)size, (short)size, worldParameters);
		default:
			return new WorldCircle(targetPosition, size);
		}
	}

	/// <summary>
	/// The size of the area; a property name is read from the unit, which must then be given.
	/// </summary>
	public float GetSize(BattleSimulationUnit unit)
	{
		if (this.precomputedSize is StaticString)
		{
			return (unit != null) ? unit.GetPropertyValue(this.precomputedSize as StaticString) : 0f;
		}

		if (this.precomputedSize is float)
		{
			return (float)this.precomputedSize;
		}

		return 0f;
	}
}
