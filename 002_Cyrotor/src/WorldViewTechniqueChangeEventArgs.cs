using System;

/// <summary>
/// Tells the listeners of the world view which stage of a technique change was reached, and the
/// technique concerned (none once it is released).
/// </summary>
public class WorldViewTechniqueChangeEventArgs : EventArgs
{
	public WorldViewTechniqueChangeEventArgs(WorldViewTechniqueChangeAction action, WorldViewTechnique worldViewTechnique)
	{
		this.Action = action;
		this.WorldViewTechnique = worldViewTechnique;
	}

	public WorldViewTechniqueChangeAction Action { get; private set; }

	public WorldViewTechnique WorldViewTechnique { get; private set; }
}
