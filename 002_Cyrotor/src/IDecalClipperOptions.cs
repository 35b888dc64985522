/*
 * Holds two decal clipping option values, 1 and 2, each a separate bit.
 */
using UnityEngine;

public static class IDecalClipperOptions
{
  public static readonly int OptionAddCustomColor = 1;
  public static readonly int OptionAddColorFromCollidableMesh = 2;
  
}
