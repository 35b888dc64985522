/*
 * Event data carrying a highlighted region, fixed at construction and read-only afterwards.
 */
using System;

namespace Cyrotor.Unity.View
{
	public class HighlightedRegionChangeEventArgs : EventArgs
	{
		public HighlightedRegionChangeEventArgs(Region highlightedRegion)
		{
			this.HighlightedRegion = highlightedRegion;
		}

		public Region HighlightedRegion { get; private set; }
	}
}
