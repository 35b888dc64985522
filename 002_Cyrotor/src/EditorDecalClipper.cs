/*
 * Builds a flat four-corner decal mesh from a projection matrix, for use in the editor. The
 * constructor caches the positioning service, the height map and the height step of the world.
 * Decal then places the quad at the terrain height found under the projection origin, in
 * coordinates relative to the given world patch. It can also fill vertex colors, either with the
 * color last passed to SetCustomColor or with terrain and region values read from the world maps
 * at that same cell.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Framework.Mod;
using Cyrotor.Unity.Render;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Utilities.Maps;
using UnityEngine;
using Color32 = UnityEngine.Color32;

public class EditorDecalClipper : IDecalClipper
{
    private Color customColor;

    private DefaultWorldViewTechnique defaultWorldViewTechnique;

    private IGlobalPositionningService globalPositionningService;

    private GridMap<sbyte> heightMap;

    private float heightPerLevel;

    public EditorDecalClipper(DefaultWorldViewTechnique defaultWorldViewTechnique)
    {
        this.defaultWorldViewTechnique = defaultWorldViewTechnique;
        this.globalPositionningService = this.defaultWorldViewTechnique.GetService<IGlobalPositionningService>();
        Diagnostics.Assert(!(this.globalPositionningService == null));
        this.heightMap = (this.defaultWorldViewTechnique.WorldController.WorldAtlas.GetMap(WorldAtlas.Maps.Height) as GridMap<sbyte>);
        this.heightPerLevel = this.defaultWorldViewTechnique.WorldData.GenerationDatas.HeightPerLevel;
    }

    public void Unload()
    {
        this.defaultWorldViewTechnique = null;
    }

    public void SetCustomColor(Color customColor)
    {
        this.customColor = customColor;
    }

    public Mesh Decal(WorldPatch worldPatch, float pushDistance, Matrix4x4 projectionMatrix, Vector2 uvTiling, Vector2 uvOffset, float maximumAngle, int pickMask, int options)
    {
        Mesh mesh = UnityGraphicObjectPool.Singleton.GetOrCreateMesh(PrimitiveLayerMask.Decal);
        Vector3[] vertices = new Vector3[4];
        Vector2[] uvs = new Vector2[4];
        Vector4[] tangents = new Vector4[4];
        Vector3[] normals = new Vector3[4];
        int[] triangles = new int[6];
        // Column 3 of the matrix holds its translation, so this is the point the decal is
        // projected from; that single point picks the one height, terrain and region cell used for
        // the whole quad.
        var projectionPoint = projectionMatrix.GetColumn(3);
        WorldPosition worldPosition = this.globalPositionningService.GetWorldPosition(projectionPoint);
        sbyte heightLevel = heightMap.GetValue(worldPosition);
        // Levels are signed steps, so for example level 3 with a height per level of 0.5 gives
        // 1.5, and a negative level gives a height below zero.
        float terrainHeight = heightLevel * this.heightPerLevel;
        Vector3 position = worldPatch.RootedTransform.position;
        // Translating by the negated patch position after the projection makes localMatrix return
        // points relative to the patch root, which is where the mesh is drawn.
        Vector4 translationColumn = new Vector4(-position.x, -position.y, -position.z, 1f);
        Matrix4x4 translationMatrix = Matrix4x4.identity;
        translationMatrix.SetColumn(3, translationColumn);
        Matrix4x4 localMatrix = translationMatrix * projectionMatrix;
        for (int i = 0; i <= 1; i++)
        {
            for (int j = 0; j <= 1; j++)
            {
                int cornerIndex = i * 2 + j;
                // Corners of a unit square centred on the origin in the x/z plane: index 0 is
                // (-0.5, -0.5), 1 is (+0.5, -0.5), 2 is (-0.5, +0.5) and 3 is (+0.5, +0.5) before
                // the matrix is applied.
                vertices[cornerIndex] = localMatrix.MultiplyPoint(new Vector3(j - 0.5f, 0f, i - 0.5f));
                // The projected height is thrown away so the quad lies flat at terrain height, in
                // patch-local y, lifted by pushDistance.
                vertices[cornerIndex].y = terrainHeight - position.y + pushDistance;
                // For example corner j = 1, i = 0 with tiling (2, 1) and offset (0.25, 0) gets UV
                // (2.25, 0).
                uvs[cornerIndex] = new Vector3(j * uvTiling.x + uvOffset.x, i * uvTiling.y + uvOffset.y);
                normals[cornerIndex] = new Vector3(0f, 1f, 0f);
                // Every corner gets the same tangent, the matrix's x axis normalized, with w set
                // to -1.
                Vector3 tangent = localMatrix.MultiplyVector(new Vector3(1f, 0f, 0f)).normalized;
                tangents[cornerIndex] = new Vector4(tangent.x, tangent.y, tangent.z, -1f);
            }
        }
        // The custom color option is checked first and wins when both options are set; with
        // neither option, colors stays null and the mesh colors are not assigned.
        bool addCustomColor = (options & IDecalClipperOptions.OptionAddCustomColor) != 0;
        Color[] colors = null;
        if (addCustomColor)
        {
            colors = new Color[4];
            for (int k = 0; k < colors.Length; k++)
            {
                colors[k] = this.customColor;
            }
        }
        else
        {
            bool addTerrainColor = (options & IDecalClipperOptions.OptionAddColorFromCollidableMesh) != 0;
            if (addTerrainColor)
            {
                GridMap<byte> terrainMap = this.defaultWorldViewTechnique.WorldController.WorldAtlas.GetMap(WorldAtlas.Maps.Terrain) as GridMap<byte>;
                GridMap<short> regionMap = this.defaultWorldViewTechnique.WorldController.WorldAtlas.GetMap(WorldAtlas.Maps.Regions) as GridMap<short>;
                byte terrainType = terrainMap.GetValue(worldPosition);
                byte terrainMappingId = this.defaultWorldViewTechnique.HxTechniqueGraphicData.TerrainIdInGeometryToTerrainMappingId[terrainType];
                short regionIndex = regionMap.GetValue(worldPosition);
                // Clamps the region index into a byte, so 300 becomes 255 and -1 becomes 0.
                byte regionAlpha = (byte)Math.Max(0, Math.Min(255, (int)regionIndex));
                // Red carries the terrain mapping id and alpha carries the clamped region index.
                Color color = new Color32(terrainMappingId, 0, 0, regionAlpha);
                colors = new Color[4];
                for (int l = 0; l < colors.Length; l++)
                {
                    colors[l] = color;
                }
            }
        }
        // Two triangles sharing the 0–3 diagonal cover the square.
        triangles[0] = 0;
        triangles[1] = 2;
        triangles[2] = 3;
        triangles[3] = 0;
        triangles[4] = 3;
        triangles[5] = 1;
        mesh.vertices = vertices;
        mesh.normals = normals;
        mesh.tangents = tangents;
        mesh.uv = uvs;
        if (colors != null)
        {
            mesh.colors = colors;
        }
        // Triangles are set after the vertices so that indices 0 to 3 are checked against the four
        // new vertices.
        mesh.triangles = triangles;
        return mesh;
    }
}
