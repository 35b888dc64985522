/// <summary>
/// Four decal usages, numbered 0 to 3 starting from Default.
/// </summary>
public enum WorldPatchDecalUsage
{
	Default,
	District,
	Road,
	Fortress
}
