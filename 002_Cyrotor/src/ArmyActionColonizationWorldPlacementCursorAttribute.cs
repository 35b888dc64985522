/*
 * Attribute that names ArmyActionColonizationWorldPlacementCursor as the placement cursor type it
 * stands for.
 */
using System;
using Cyrotor.Unity.Gui;

public class ArmyActionColonizationWorldPlacementCursorAttribute : WorldPlacementCursorAttribute
{
	public ArmyActionColonizationWorldPlacementCursorAttribute()
	{
	}

	public override Type Type
	{
		get
		{
			return typeof(ArmyActionColonizationWorldPlacementCursor);
		}
	}
}
