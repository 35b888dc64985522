using System;

/// <summary>
/// The graphic data the patch renderers of the default world view technique share: the instanced
/// meshes they fill, and the prefabs and graphic settings of the world's features.
/// </summary>
[Serializable]
public class HxTechniqueGraphicData
{
	[NonSerialized]
	private InstanciedMeshHolders instanciedMeshHolders;

	public InstanciedMeshHolders InstanciedMeshHolders
	{
		get
		{
			if (this.instanciedMeshHolders == null)
			{
				this.instanciedMeshHolders = new InstanciedMeshHolders();
			}
			return this.instanciedMeshHolders;
		}
	}
}
