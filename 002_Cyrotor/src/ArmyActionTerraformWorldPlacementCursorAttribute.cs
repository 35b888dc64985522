/*
 * Attribute that points to ArmyActionTerraformWorldPlacementCursor by returning its type from
 * Type.
 */
using Cyrotor.Unity.Game;
using System;

public class ArmyActionTerraformWorldPlacementCursorAttribute : WorldPlacementCursorAttribute
{
	public override Type Type
	{
		get
		{
			return typeof(ArmyActionTerraformWorldPlacementCursor);
		}
	}

	public ArmyActionTerraformWorldPlacementCursorAttribute()
	{
	}
}
