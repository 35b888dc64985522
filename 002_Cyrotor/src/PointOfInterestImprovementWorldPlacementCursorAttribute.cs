/*
 * Returns the PointOfInterestImprovementWorldPlacementCursor type as the cursor type this
 * attribute stands for.
 */
using Cyrotor.Unity.View;
using System;
using UnityEngine;

public class PointOfInterestImprovementWorldPlacementCursorAttribute : WorldPlacementCursorAttribute
{
	public override Type Type
	{
		get
		{
			return typeof(PointOfInterestImprovementWorldPlacementCursor);
		}
	}

	public PointOfInterestImprovementWorldPlacementCursorAttribute()
	{
	}
}
