using Cyrotor;
using UnityEngine;

/// <summary>
/// Base of the patch renderers that write debug values on the tiles of their patch: the texts a
/// regeneration adds go into one block of instanced characters, handed to the patch when the
/// regeneration closes it.
/// </summary>
public class AbstractDebugPatchRenderer : PatchRenderer
{
	/// <summary>
	/// How high above the ground the texts are written.
	/// </summary>
	protected const float TextAltitudeOffset = 0.05f;

	private InstanciedMeshBlock debugInstanciedMeshBlock;

	public AbstractDebugPatchRenderer(ulong dependentLayerMask, bool hideObjectNotExplored)
		: base(dependentLayerMask, hideObjectNotExplored)
	{
	}

	public override void Clear()
	{
		this.ClearInstancingMeshBlocks();
		base.Clear();
	}

	/// <summary>
	/// Drops the texts added since the last close (the block not yet handed to the patch).
	/// </summary>
	protected void ClearInstancingMeshBlocks()
	{
		if (this.debugInstanciedMeshBlock == null)
		{
			return;
		}

		DefaultWorldViewTechnique defaultWorldViewTechnique = this.WorldViewTechnique as DefaultWorldViewTechnique;
		if (defaultWorldViewTechnique != null)
		{
			defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.ReleaseInstanciedMeshBlock(this.debugInstanciedMeshBlock);
		}

		this.debugInstanciedMeshBlock = null;
	}

	/// <summary>
	/// Writes the text over the tile, its characters of the given size.
	/// </summary>
	protected void AddText(string text, float scale, WorldPosition worldPosition)
	{
		if (string.IsNullOrEmpty(text))
		{
			return;
		}

		DefaultWorldViewTechnique defaultWorldViewTechnique = this.WorldViewTechnique as DefaultWorldViewTechnique;
		Diagnostics.Assert(defaultWorldViewTechnique != null);
		InstanciedMeshHolders instanciedMeshHolders = defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders;
		if (this.debugInstanciedMeshBlock == null)
		{
			this.debugInstanciedMeshBlock = instanciedMeshHolders.GetOrCreateInstanciedMeshBlock(0, (ulong)PrimitiveLayerMask.Debug, InstanciedMeshHelpers.PositionTexCoordWorldScaleTextureScalePixelsPerInstance);
		}

		Vector3 position = this.GlobalPositionningService.GetAbsoluteWorldPosition3D(worldPosition);
		position.y += AbstractDebugPatchRenderer.TextAltitudeOffset;
		WorldTextHelper.AddText(instanciedMeshHolders, this.debugInstanciedMeshBlock, text, position, scale);
	}

	/// <summary>
	/// Closes the block of the texts added since the last close and hands it to the patch (an
	/// empty one goes back to the pool).
	/// </summary>
	protected void CloseAndSortAndAddDebugInstanciedMeshBlock()
	{
		if (this.debugInstanciedMeshBlock == null)
		{
			return;
		}

		InstanciedMeshBlock block = this.debugInstanciedMeshBlock;
		this.debugInstanciedMeshBlock = null;
		if (block.Empty)
		{
			DefaultWorldViewTechnique defaultWorldViewTechnique = this.WorldViewTechnique as DefaultWorldViewTechnique;
			defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.ReleaseInstanciedMeshBlock(block);
			return;
		}

		block.CloseAndSort();
		this.AddInstanciedMeshBlock(block, true);
	}
}
