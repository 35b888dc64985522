using UnityEngine;

/// <summary>
/// A movie shown in the transform's rectangle. No movie player is part of the engine here, so
/// nothing is drawn.
/// </summary>
[ExecuteInEditMode]
public class AgePrimitiveBinkMovie : AgePrimitive
{
}
