/*
 * Describes an area seen by one Empire: its visible world positions, an accessibility level and a
 * settable dirty flag.
 */
using System.Collections.Generic;

public interface IVisibilityArea
{
	Empire Empire { get; }

	VisibilityController.VisibilityAccessibility VisibilityAccessibilityLevel { get; }

	bool VisibilityDirty { get; set; }

	IEnumerable<WorldPosition> VisibleWorldPositions { get; }
}
