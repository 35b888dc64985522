using Cyrotor;
using UnityEngine;

/// <summary>
/// Base of the patch renderers of the regions' lines: besides the lines, they write the name of
/// each region whose visual centre lies in their patch (with its index and continent when the
/// debug settings ask for them).
/// </summary>
public class AbstractRegionPatchRenderer : PatchRenderer
{
	/// <summary>
	/// The size of the characters of a region's name.
	/// </summary>
	protected const float RegionNameScale = 0.5f;

	/// <summary>
	/// How high above the ground the names are written.
	/// </summary>
	protected const float RegionNameAltitudeOffset = 0.1f;

	public AbstractRegionPatchRenderer(ulong dependentLayerMask)
		: base(dependentLayerMask, true)
	{
	}

	/// <summary>
	/// Writes the names of the regions centred in this patch, if there are any, in one block of
	/// instanced characters on the region name layer.
	/// </summary>
	protected void AddRegionNamesIFN(DefaultWorldViewTechnique defaultWorldViewTechnique)
	{
		if (defaultWorldViewTechnique == null || defaultWorldViewTechnique.WorldController == null)
		{
			return;
		}

		World world = defaultWorldViewTechnique.WorldController.World;
		if (world == null || world.Regions == null)
		{
			return;
		}

		InstanciedMeshHolders instanciedMeshHolders = defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders;
		InstanciedMeshBlock block = null;
		GameGraphicSettings settings = GameManager.Preferences.GameGraphicSettings;
		for (int index = 0; index < world.Regions.Length; index++)
		{
			Region region = world.Regions[index];
			if (region == null || !this.IsInPatch(region.VisualCenter))
			{
				continue;
			}

			string name = string.IsNullOrEmpty(region.UserDefinedName) ? region.LocalizedName : region.UserDefinedName;
			if (settings.DisplayRegionIndex)
			{
				name = string.Format("{0} #{1}", name, region.Index);
			}

			if (settings.DisplayContinentId)
			{
				name = string.Format("{0} ({1})", name, region.ContinentID);
			}

			if (string.IsNullOrEmpty(name))
			{
				continue;
			}

			if (block == null)
			{
				block = instanciedMeshHolders.GetOrCreateInstanciedMeshBlock(0, (ulong)PrimitiveLayerMask.RegionName, InstanciedMeshHelpers.PositionTexCoordWorldScaleTextureScalePixelsPerInstance);
			}

			Vector3 position = this.GlobalPositionningService.GetAbsoluteWorldPosition3D(region.VisualCenter);
			position.y += AbstractRegionPatchRenderer.RegionNameAltitudeOffset;
			WorldTextHelper.AddText(instanciedMeshHolders, block, name, position, AbstractRegionPatchRenderer.RegionNameScale);
		}

		if (block == null)
		{
			return;
		}

		if (block.Empty)
		{
			instanciedMeshHolders.ReleaseInstanciedMeshBlock(block);
			return;
		}

		block.CloseAndSort();
		this.AddInstanciedMeshBlock(block, true);
	}

	private bool IsInPatch(WorldPosition worldPosition)
	{
		return worldPosition.IsValid
			&& worldPosition.Row >= this.WorldPatch.UpperHexaRow && worldPosition.Row < this.WorldPatch.UpperHexaRow + this.WorldPatch.RowHexaCount
			&& worldPosition.Column >= this.WorldPatch.UpperHexaColumn && worldPosition.Column < this.WorldPatch.UpperHexaColumn + this.WorldPatch.ColumnHexaCount;
	}
}
