/// <summary>
/// Masks of the layers of a world patch to invalidate (one bit a layer, as the patch renderers'
/// DependentLayerMask): Invalidated names them all, so that every renderer of the patch rebuilds.
/// </summary>
public static class CombineFlag
{
	public const ulong Invalidated = ulong.MaxValue;
}
