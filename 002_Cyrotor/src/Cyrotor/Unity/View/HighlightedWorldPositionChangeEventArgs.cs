/*
 * Event data carrying the highlighted world position, fixed when the instance is constructed and
 * never changed afterwards.
 */
using System;

namespace Cyrotor.Unity.View
{
	public class HighlightedWorldPositionChangeEventArgs : EventArgs
	{
		public HighlightedWorldPositionChangeEventArgs(WorldPosition worldPosition)
		{
			this.WorldPosition = worldPosition;
		}

		public WorldPosition WorldPosition { get; private set; }
	}
}
