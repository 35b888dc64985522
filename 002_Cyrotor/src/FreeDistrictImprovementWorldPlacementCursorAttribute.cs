/*
 * Placement cursor attribute whose Type property names FreeDistrictImprovementWorldPlacementCursor
 * as the cursor class it describes.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation.Advanced;

public class FreeDistrictImprovementWorldPlacementCursorAttribute : WorldPlacementCursorAttribute
{
	public FreeDistrictImprovementWorldPlacementCursorAttribute()
	{
	}

	public override Type Type
	{
		get
		{
			return typeof(FreeDistrictImprovementWorldPlacementCursor);
		}
	}
}
