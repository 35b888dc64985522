using Cyrotor.Unity.Framework;

/// <summary>
/// Container class used to store settings relative to the Unit move FX.
/// </summary>
public class UnitMoveFxSettings : Behaviour
{
	/// <summary>
	/// Emitter count and play frequency read by the unit move fx, with no range checks here.
	/// </summary>
	public int EmiterCount;

	public float PlayFrequence;
}
