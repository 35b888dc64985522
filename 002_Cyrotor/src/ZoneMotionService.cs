/// <summary>
/// The settings of the pawns' motion along their splines through the world's zones.
/// </summary>
public static class ZoneMotionService
{
	/// <summary>
	/// How far ahead (in world units, a tile being one unit wide) on its spline a moving pawn
	/// samples the ground, so that it climbs before it reaches higher ground: half a tile.
	/// </summary>
	public const float LookaheadDistance = 0.5f;
}
