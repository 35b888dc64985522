/*
 * Returns the SolitaryUnitWorldPlacementCursor type as the cursor type this attribute stands for.
 */
using Cyrotor.Unity.View;
using System;
using UnityEngine;

public class SolitaryUnitWorldPlacementCursorAttribute : WorldPlacementCursorAttribute
{
	public override Type Type
	{
		get
		{
			return typeof(SolitaryUnitWorldPlacementCursor);
		}
	}

	public SolitaryUnitWorldPlacementCursorAttribute()
	{
	}
}
