/*
 * Draws debug text over a world patch: each hexa's coordinates, each hexa's water type, and the
 * patch's row and column index at its centre, each enabled by its own graphics preference.
 * OnRegenerate caches the preferences, and OverrideDirtyFlag compares them with the current
 * settings, so toggling any of them marks the patch dirty. OnRegenerate then clears the previous
 * instanced blocks, adds the enabled texts and closes and sorts the block.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Utilities.Maps;

public class DebugPatchRenderer : AbstractDebugPatchRenderer
{
	/// <summary>
	/// Preference values captured at the last OnRegenerate and compared in OverrideDirtyFlag.
	/// </summary>
	private	bool	displayPatchIndex;
	private	bool	displayHexaIndex;
	private	bool	displayWaterType;
	
	public	DebugPatchRenderer()
		: base(1073741824, false)
	{}
	
	public override bool	UsefullWithOptions(bool patchExplored, ulong layerMask)
	{
		// Exploration state is ignored; the renderer is useful whenever its dependent mask shares
		// a bit with the requested layer mask.
		return ((layerMask & this.DependentLayerMask) != 0);
	}
	
	public override bool	OverrideDirtyFlag(bool parPatchExplored, bool patchExplorationChanged, bool patchVisibilityChanged, bool patchTerrainTypeChanged)
	{
		// The final operand negates an equality, so it is true when the water-type preference
		// differs from its cached value, like the two checks before it.
		return ((patchTerrainTypeChanged) || (GameManager.Preferences.GameGraphicSettings.DisplayHexaIndex != this.displayHexaIndex) || (GameManager.Preferences.GameGraphicSettings.DisplayPatchIndex != this.displayPatchIndex) || (GameManager.Preferences.GameGraphicSettings.DisplayHexaWaterType == this.displayWaterType) == false);
	}
	
	public override void	Initialize(WorldPatch parent, WorldViewTechnique technique)
	{
		base.Initialize(parent, technique);
	}
	
	protected override IEnumerator	OnRegenerate()
	{	
		Diagnostics.Assert(this.WorldViewTechnique != null);
		Diagnostics.Assert(this.WorldViewTechnique.WorldController != null);

		displayHexaIndex = GameManager.Preferences.GameGraphicSettings.DisplayHexaIndex;
		displayPatchIndex = GameManager.Preferences.GameGraphicSettings.DisplayPatchIndex;
		displayWaterType = GameManager.Preferences.GameGraphicSettings.DisplayHexaWaterType;
		
		// Clearing first stops text from the previous regeneration piling up under the new text.
		ClearInstancingMeshBlocks();
		
		if (displayHexaIndex == true)
			AddHexaIndex();
		
		if (displayPatchIndex == true)
			AddPatchIndex();
		
		if (displayWaterType == true)
			AddWaterType();
		CloseAndSortAndAddDebugInstanciedMeshBlock();
		
		yield return null;
	}

	private	void	AddWaterType()
	{
		int		columnIndex = this.WorldPatch.UpperHexaColumn;
		int		rowIndex = this.WorldPatch.UpperHexaRow;
		var		map = this.WorldView.WorldController.World.Atlas.GetMap(WorldAtlas.Maps.WaterType) as GridMap<byte>;
		
		// Hexa y, x index
		for (int j = 0; j < this.WorldPatch.RowHexaCount; j++)
		{
			for (int i = 0; i < this.WorldPatch.ColumnHexaCount; i++)
			{
				int		hexaY = rowIndex + j;
				int		hexaX = columnIndex + i;
				
				// Each byte from the map is cast to WaterType and drawn as its enum name.
				World.WaterType	info = (World.WaterType)map.GetValue(hexaY, hexaX);
				
				this.AddText(info.ToString(), 0.3f, new WorldPosition(hexaY, hexaX));
			}
		}
	}
	
	private void	AddPatchIndex()
	{
		// For a patch starting at column 20 with 8 columns, the label goes at column 24. Integer
		// division rounds odd counts down.
		int		centerColumnIndex = this.WorldPatch.UpperHexaColumn + this.WorldPatch.ColumnHexaCount / 2;
		int		centerRowIndex = this.WorldPatch.UpperHexaRow + this.WorldPatch.RowHexaCount / 2;
		
		// Hexa y, x index
		string		index;
		
		index = string.Format("{0},{1}", this.WorldPatch.RowIndex, this.WorldPatch.ColumnIndex);
		this.AddText(index, 4.0f, new WorldPosition(centerRowIndex, centerColumnIndex));
	}
	
	private	void	AddHexaIndex()
	{
		int		columnIndex = this.WorldPatch.UpperHexaColumn;
		int		rowIndex = this.WorldPatch.UpperHexaRow;
		
		// Hexa y, x index
		for (int j = 0; j < this.WorldPatch.RowHexaCount; j++)
		{
			for (int i = 0; i < this.WorldPatch.ColumnHexaCount; i++)
			{
				int		hexaY = rowIndex + j;
				int		hexaX = columnIndex + i;
				string		index;
				
				index = string.Format("{0}", new WorldPosition(hexaY, hexaX));
				this.AddText(index, 0.3f, new WorldPosition(hexaY, hexaX));
			}
		}
	}
}
