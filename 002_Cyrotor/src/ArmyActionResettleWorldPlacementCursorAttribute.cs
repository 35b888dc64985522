/*
 * Attribute that names ArmyActionResettleWorldPlacementCursor as the placement cursor type it
 * stands for.
 */
using System;
using Cyrotor.Unity.Gui;

public class ArmyActionResettleWorldPlacementCursorAttribute : WorldPlacementCursorAttribute
{
	public ArmyActionResettleWorldPlacementCursorAttribute()
	{
	}

	public override Type Type
	{
		get
		{
			return typeof(ArmyActionResettleWorldPlacementCursor);
		}
	}
}
