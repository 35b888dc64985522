/*
 * Attribute that maps to the district improvement placement cursor type.
 */
using System;

public class DistrictImprovementWorldPlacementCursorAttribute : WorldPlacementCursorAttribute
{
	public override Type Type
	{
		get
		{
			return typeof(DistrictImprovementWorldPlacementCursor);
		}
	}
}
