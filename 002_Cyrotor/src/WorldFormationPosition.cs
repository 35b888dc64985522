using UnityEngine;

/// <summary>
/// One slot of a world formation: a point on the unit's tile given in polar form around the tile's
/// centre (radius in Unity units, angle in degrees, counted like the world orientations: 0 is East,
/// growing counterclockwise). It converts to the pawn's local position.
/// </summary>
public struct WorldFormationPosition
{
	public WorldFormationPosition(float radius, float angle, bool clockwise)
		: this(radius, angle, clockwise, false)
	{
	}

	public WorldFormationPosition(float radius, float angle, bool clockwise, bool isFront)
	{
		this.Radius = radius;
		this.AngleInDegrees = clockwise ? -angle : angle;
		this.IsFront = isFront;
	}

	/// <summary>
	/// Gets the counterclockwise angle of the slot, in degrees.
	/// </summary>
	public float AngleInDegrees { get; private set; }

	/// <summary>
	/// Gets a value indicating whether the slot lies in the front rank of its formation.
	/// </summary>
	public bool IsFront { get; private set; }

	public float Radius { get; private set; }

	public static implicit operator Vector3(WorldFormationPosition position)
	{
		float angle = position.AngleInDegrees * Mathf.Deg2Rad;
		return new Vector3(position.Radius * Mathf.Cos(angle), 0f, position.Radius * Mathf.Sin(angle));
	}

	/// <summary>
	/// The offset from one slot to another.
	/// </summary>
	public static Vector3 operator -(WorldFormationPosition left, WorldFormationPosition right)
	{
		return (Vector3)left - (Vector3)right;
	}

	/// <summary>
	/// Gets the same slot turned by the given angle (counterclockwise, in degrees).
	/// </summary>
	public WorldFormationPosition Rotate(float angle)
	{
		return new WorldFormationPosition(this.Radius, this.AngleInDegrees + angle, false, this.IsFront);
	}

	public override string ToString()
	{
		return string.Format("{0:0.00}@{1:0.0}{2}", this.Radius, this.AngleInDegrees, this.IsFront ? " (front)" : string.Empty);
	}
}
