using System;
using Cyrotor;
using UnityEngine;

/// <summary>
/// Writes short texts on the world (region names, debug values) as instanced icons: one icon a
/// character, a square quad that shows the character's cell of a font texture of 16 x 16 cells
/// (cell n holds the character of code n, from the texture's top left corner, row by row). The
/// characters of a text are laid side by side along the world's X axis, centred on the text's
/// position.
/// </summary>
public static class WorldTextHelper
{
	/// <summary>
	/// The resource path of the material the characters are drawn with (its texture is the font).
	/// </summary>
	public const string GlyphMaterialPath = "Materials/Environment/WorldTextMat";

	/// <summary>
	/// The number of cells on a side of the font texture.
	/// </summary>
	public const int GlyphCellCount = 16;

	/// <summary>
	/// The distance from one character to the next, for a text of scale 1.
	/// </summary>
	public const float GlyphAdvance = 0.6f;

	private const string GlyphMeshName = "WorldTextGlyph";

	private static Mesh glyphMesh;

	private static Material glyphMaterial;

	private static bool glyphMaterialLoaded;

	/// <summary>
	/// Adds the text's characters to the block (a block of icons); spaces take room and add no
	/// icon, and characters outside the font show as '?'.
	/// </summary>
	public static void AddText(InstanciedMeshHolders instanciedMeshHolders, InstanciedMeshBlock instanciedMeshBlock, string text, Vector3 position, float scale)
	{
		if (instanciedMeshHolders == null)
		{
			throw new ArgumentNullException("instanciedMeshHolders");
		}
		if (instanciedMeshBlock == null)
		{
			throw new ArgumentNullException("instanciedMeshBlock");
		}
		if (string.IsNullOrEmpty(text))
		{
			return;
		}
		int meshIndex = WorldTextHelper.GetOrCreateGlyphMeshIndex(instanciedMeshHolders);
		float advance = WorldTextHelper.GlyphAdvance * scale;
		float startX = position.x - 0.5f * advance * (text.Length - 1);
		float cellSize = 1f / GlyphCellCount;
		for (int index = 0; index < text.Length; index++)
		{
			char character = text[index];
			if (character == ' ')
			{
				continue;
			}
			int code = (character < WorldTextHelper.GlyphCellCount * WorldTextHelper.GlyphCellCount) ? character : '?';
			int cellColumn = code % WorldTextHelper.GlyphCellCount;
			int cellRow = code / WorldTextHelper.GlyphCellCount;
			Vector2 texCoord = new Vector2(cellColumn * cellSize, 1f - (cellRow + 1) * cellSize);
			Vector3 characterPosition = new Vector3(startX + index * advance, position.y, position.z);
			InstanciedMeshHelpers.AddIconInstance(instanciedMeshHolders, instanciedMeshBlock, characterPosition, Vector2.right, texCoord, scale, cellSize, meshIndex, 0, 0);
		}
	}

	/// <summary>
	/// The index of the character quad in the holders, registered on first use.
	/// </summary>
	public static int GetOrCreateGlyphMeshIndex(InstanciedMeshHolders instanciedMeshHolders)
	{
		if (!WorldTextHelper.glyphMaterialLoaded)
		{
			WorldTextHelper.glyphMaterial = Resources.Load(WorldTextHelper.GlyphMaterialPath, typeof(Material)) as Material;
			WorldTextHelper.glyphMaterialLoaded = true;
		}
		int pixelsPerInstance = InstanciedMeshHelpers.PositionTexCoordWorldScaleTextureScalePixelsPerInstance;
		int maxPerBatch = instanciedMeshHolders.MaxPerBigLineInstance(pixelsPerInstance);
		int meshIndex = instanciedMeshHolders.RetrieveMeshIndex(WorldTextHelper.GlyphMeshName, pixelsPerInstance, Matrix4x4.identity, WorldTextHelper.glyphMaterial, maxPerBatch);
		if (meshIndex < 0)
		{
			meshIndex = instanciedMeshHolders.AddSmallMesh(new InstanciedMeshHolders.MeshAndSubMeshIndex(WorldTextHelper.GetGlyphMesh(), 0), pixelsPerInstance, Matrix4x4.identity, WorldTextHelper.glyphMaterial, maxPerBatch);
		}
		return meshIndex;
	}

	/// <summary>
	/// A unit square lying on the ground plane, centred on its origin, its texture coordinates
	/// spanning one cell of the font (the icon's texture scale).
	/// </summary>
	private static Mesh GetGlyphMesh()
	{
		if (WorldTextHelper.glyphMesh == null)
		{
			Mesh mesh = new Mesh();
			mesh.name = WorldTextHelper.GlyphMeshName;
			mesh.vertices = new Vector3[]
			{
				new Vector3(-0.5f, 0f, -0.5f),
				new Vector3(-0.5f, 0f, 0.5f),
				new Vector3(0.5f, 0f, 0.5f),
				new Vector3(0.5f, 0f, -0.5f)
			};
			mesh.uv = new Vector2[]
			{
				new Vector2(0f, 0f),
				new Vector2(0f, 1f),
				new Vector2(1f, 1f),
				new Vector2(1f, 0f)
			};
			mesh.triangles = new int[] { 0, 1, 2, 0, 2, 3 };
			mesh.RecalculateBounds();
			UnityGraphicObjectPool.Singleton.AddExternalMeshIFN(mesh);
			WorldTextHelper.glyphMesh = mesh;
		}
		return WorldTextHelper.glyphMesh;
	}
}
