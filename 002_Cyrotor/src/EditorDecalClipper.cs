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

/// <summary>
/// Builds one flat, four-vertex quad per call. The quad sits at the terrain height of the cell
/// under the projection centre.
/// </summary>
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
        Mesh orCreateMesh = UnityGraphicObjectPool.Singleton.GetOrCreateMesh(PrimitiveLayerMask.Decal);
        Vector3[] array = new Vector3[4];
        Vector2[] array2 = new Vector2[4];
        Vector4[] array3 = new Vector4[4];
        Vector3[] array4 = new Vector3[4];
        int[] array5 = new int[6];
        // Column 3 of the projection matrix is its translation, the decal centre. Height is
        // sampled at that single cell, so the whole quad is flat even across slopes.
        var projectionPoint = projectionMatrix.GetColumn(3);
        WorldPosition worldPosition = this.globalPositionningService.GetWorldPosition(projectionPoint);
        sbyte heightLevel = heightMap.GetValue(worldPosition);
        // For example, level 3 with 0.5 per level gives 1.5.
        float num = (float)heightLevel * this.heightPerLevel;
        Vector3 position = worldPatch.RootedTransform.position;
        // This translation subtracts the patch root, so projected points end up patch-local. The
        // projection is applied first.
        Vector4 t = new Vector4(-position.x, -position.y, -position.z, 1f);
        Matrix4x4 matrix4x = Matrix4x4.identity;
        matrix4x.SetColumn(3, t);
        Matrix4x4 matrix4x2 = matrix4x * projectionMatrix;
        for (int i = 0; i <= 1; i++)
        {
            for (int j = 0; j <= 1; j++)
            {
                int num2 = i * 2 + j;
                // Corners of a unit square in X/Z, indexed i*2+j: 0=(-0.5,-0.5), 1=(0.5,-0.5),
                // 2=(-0.5,0.5), 3=(0.5,0.5).
                array[num2] = matrix4x2.MultiplyPoint(new Vector3((float)j - 0.5f, 0f, (float)i - 0.5f));
                // The projected Y is discarded. For example, height 1.5, root Y 1.0 and push 0.01
                // give a local Y of 0.51.
                array[num2].y = num - position.y + pushDistance;
                array2[num2] = new Vector3((float)j * uvTiling.x + uvOffset.x, (float)i * uvTiling.y + uvOffset.y);
                array4[num2] = new Vector3(0f, 1f, 0f);
                Vector3 vector = matrix4x2.MultiplyVector(new Vector3(1f, 0f, 0f)).normalized;
                // A W of -1 sets the bitangent handedness.
                array3[num2] = new Vector4(vector.x, vector.y, vector.z, -1f);
            }
        }
        // A custom colour takes precedence over terrain colour. With neither option set, colours
        // are not assigned.
        bool flag = (options & IDecalClipperOptions.OptionAddCustomColor) != 0;
        Color[] array6 = null;
        if (flag)
        {
            array6 = new Color[4];
            for (int k = 0; k < array6.Length; k++)
            {
                array6[k] = this.customColor;
            }
        }
        else
        {
            bool flag2 = (options & IDecalClipperOptions.OptionAddColorFromCollidableMesh) != 0;
            if (flag2)
            {
                GridMap<byte> gridMap3 = this.defaultWorldViewTechnique.WorldController.WorldAtlas.GetMap(WorldAtlas.Maps.Terrain) as GridMap<byte>;
                GridMap<short> gridMap4 = this.defaultWorldViewTechnique.WorldController.WorldAtlas.GetMap(WorldAtlas.Maps.Regions) as GridMap<short>;
                byte value = gridMap3.GetValue(worldPosition);
                byte b2 = this.defaultWorldViewTechnique.HxTechniqueGraphicData.TerrainIdInGeometryToTerrainMappingId[(int)value];
                short value2 = gridMap4.GetValue(worldPosition);
                // Region ids are clamped to fit the alpha byte: -1 becomes 0, and 300 becomes 255.
                byte b3 = (byte)Math.Max(0, Math.Min(255, (int)value2));
                // Red carries the terrain mapping id and alpha the region.
                Color color = new Color32(b2, 0, 0, b3);
                array6 = new Color[4];
                for (int l = 0; l < array6.Length; l++)
                {
                    array6[l] = color;
                }
            }
        }
        // Triangles 0-2-3 and 0-3-1 are wound to face +Y, matching the normals.
        array5[0] = 0;
        array5[1] = 2;
        array5[2] = 3;
        array5[3] = 0;
        array5[4] = 3;
        array5[5] = 1;
        // Vertices are set before triangles so the indices refer to existing vertices.
        orCreateMesh.vertices = array;
        orCreateMesh.normals = array4;
        orCreateMesh.tangents = array3;
        orCreateMesh.uv = array2;
        if (array6 != null)
        {
            orCreateMesh.colors = array6;
        }
        orCreateMesh.triangles = array5;
        return orCreateMesh;
    }
}
