/// <summary>
/// Empty subclass of WorldPatchDecal adding no members or behaviour.
/// </summary>
public class WorldPatchDecalDistrict : WorldPatchDecal
{
}
