/*
 * Sets a tooltip title naming the terrain under a WorldPosition or positionable context. A ridge
 * takes precedence, then a wasteland region, then the tile's terrain type. An invalid position
 * falls back to the mapping name of terrain type 0. The name is looked up as a GUI element; if
 * none exists, the raw name is shown with a "(TEMP)" prefix. The positioning service is cached at
 * load and cleared at unload, so OnShow relies on running between the two.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using System.Collections;

public class PanelFeatureTerrainTitle : GuiPanelFeature
{
	public AgePrimitiveLabel Title;

	private IWorldPositionningService worldPositionningService;

	public override StaticString InternalName
	{
		get
		{
			return "TerrainTitle";
		}
		protected set
		{
		}
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		this.worldPositionningService = base.Game.Services.GetService<IWorldPositionningService>();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		WorldPosition worldPosition = WorldPosition.Invalid;
		if (this.context is WorldPosition)
		{
			worldPosition = (WorldPosition)this.context;
		}
		else if (this.context is IWorldPositionable)
		{
			worldPosition = (this.context as IWorldPositionable).WorldPosition;
		}
		// Stays 0 for ridges, wastelands and invalid positions; only the plain-terrain branch
		// reads the real type.
		byte terrainType = 0;
		StaticString terrainTypeName;
		if (worldPosition.IsValid)
		{
			if (this.worldPositionningService.HasRidge(worldPosition))
			{
				terrainTypeName = "Ridge";
			}
			else
			{
				Region region = this.worldPositionningService.GetRegion(worldPosition);
				// A null region counts as not wasteland, so the tile's terrain type is used.
				if (region != null && region.IsWasteland)
				{
					terrainTypeName = "Wasteland";
				}
				else
				{
					terrainType = this.worldPositionningService.GetTerrainType(worldPosition);
					terrainTypeName = this.worldPositionningService.GetTerrainTypeMappingName(terrainType);
				}
			}
		}
		else
		{
			terrainTypeName = this.worldPositionningService.GetTerrainTypeMappingName(terrainType);
		}
		GuiElement guiElement;
		if (base.GuiService.GuiPanelHelper.TryGetGuiElement(terrainTypeName, out guiElement))
		{
			this.Title.Text = guiElement.Title;
		}
		else
		{
			this.Title.Text = "(TEMP)" + (string)terrainTypeName;
		}
		// Unlike the sibling panels, visibility is not changed here.
		yield return base.OnShow(parameters);
		yield break;
	}

	protected override void OnUnloadGame(IGame game)
	{
		this.worldPositionningService = null;
		base.OnUnloadGame(game);
	}
}
