/*
 * Abstract attribute, allowed once per class, whose concrete subclasses each report a Type.
 */
using System;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public abstract class WorldPlacementCursorAttribute : Attribute
{
	#region Properties

	public abstract Type Type { get; }

	#endregion
}
