/*
 * Placement cursor attribute whose Type property names
 * FreeCoastalDistrictImprovementWorldPlacementCursor as the cursor class it stands for.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation.Advanced;

public class FreeCoastalDistrictImprovementWorldPlacementCursorAttribute : WorldPlacementCursorAttribute
{
	public FreeCoastalDistrictImprovementWorldPlacementCursorAttribute()
	{
	}

	public override Type Type
	{
		get
		{
			return typeof(FreeCoastalDistrictImprovementWorldPlacementCursor);
		}
	}
}
