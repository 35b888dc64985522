/*
 * Turns the loaded game's atlas maps into a grid of patch GameObjects and keeps that grid around
 * the camera on wrapping worlds. LoadGame reads the elevation and region maps, finds the elevation
 * range and sets a world rectangle centred on the origin; it must run before CreatePatches, which
 * reads ElevationMap. CreatePatches builds one column object per patch column with its patches as
 * children, adds a hidden picking quad and fills a row-major patch array used by GetWorldPatch.
 * Update shifts whole columns by one world width toward the camera, and DestroyPatches must run
 * before UnloadGame, which asserts that the columns are gone.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Math;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using Cyrotor.Utilities.Maps;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

using UnityEngine;

public class WorldController : Cyrotor.Unity.Framework.Behaviour
{
    #region Private Constants
    /// <summary>
    /// Height given to each column's size; patch sizes take their y from WorldPatchSize, which is
    /// 0.
    /// </summary>
    private const float PatchHeight = 2.5f;

    #endregion

    #region Private Fields
    private MeshCollider worldCollider = null;
    private Camera mainCamera = null;
    /// <summary>
    /// Set only once CreatePatches has finished, so UpdatePosition never touches half-built
    /// columns.
    /// </summary>
    private bool patchesCreated = false;
    private int worldMapColumnCount = 0;
    private int worldMapRowCount = 0;
    private int worldMapMinElevation = 0;
    private int worldMapMaxElevation = 0;
    /// <summary>
    /// Row-major patch array: index = column + row * PatchColumnCount.
    /// </summary>
    private WorldPatch[] patches = null;

    #endregion

    #region Api API

    public Cyrotor.Utilities.Maps.GridMap<sbyte> ElevationMap { get; private set; }
    public Cyrotor.Utilities.Maps.GridMap<short> RegionMap { get; private set; }
    public int MaxElevation { get { return worldMapMaxElevation; } set { worldMapMaxElevation = value; } } 
    public int MinElevation { get { return worldMapMinElevation; } set { worldMapMinElevation = value; } } 
    public World World { get { return (this.Game == null) ? null : this.Game.World; } }
    /// <summary>
    /// Unlike World, this reads through Game without a null check, so it is only usable while a
    /// game is loaded.
    /// </summary>
    public WorldAtlas WorldAtlas { get { return this.Game.World.Atlas; } }
    public int WorldMapHeight { get { return this.worldMapRowCount; } }
    public int WorldMapWidth { get { return this.worldMapColumnCount; } }
    public int HexaRowPerPatch { get; private set; }
    public int HexaColumnPerPatch { get; private set; }
    public Int32 PatchRowCount { get; private set; }
    public Int32 PatchColumnCount { get; private set; }
    public WorldColumn[] WorldColumns { get; private set; }
    public WorldPatch[] WorldPatches { get { return this.patches; } }
    public Vector3 WorldPatchSize { get; private set; }
    public Rect WorldRectangle { get; private set; }

    private Game Game { get; set; }

    public IEnumerator LoadGame(Game game)
    {
        Diagnostics.Assert(game != null);
        this.Game = game;

        this.ElevationMap = this.WorldAtlas.GetMap(WorldAtlas.Maps.Height) as GridMap<sbyte>;
        Diagnostics.Assert(this.ElevationMap != null, "Failed to retrieve the heightmap (map id: '{0}') from the world atlas...", WorldAtlas.Maps.Height);

        this.RegionMap = this.WorldAtlas.GetMap(WorldAtlas.Maps.Regions) as GridMap<short>;
        Diagnostics.Assert(this.RegionMap != null, "Failed to retrieve the region map (map id: '{0}') from the world atlas...", WorldAtlas.Maps.Regions);

        // Starts at opposite extremes so the first cell sets both bounds; an empty map leaves them
        // at int.MaxValue and int.MinValue.
        int zmin = int.MaxValue;
        int zmax = int.MinValue;

        for (int i = 0; i < this.ElevationMap.Height; i++)
        {
            for (int j = 0; j < this.ElevationMap.Width; j++)
            {
                int elevation = this.ElevationMap.GetValue(i, j);
                if (elevation > zmax)
                    zmax = elevation;
                if (elevation < zmin)
                    zmin = elevation;
            }
        }
        this.worldMapColumnCount = this.ElevationMap.Width;
        this.worldMapRowCount = this.ElevationMap.Height;
        this.worldMapMinElevation = zmin;
        this.worldMapMaxElevation = zmax;
        // -1 marks the patch grid as not yet built; DestroyPatches restores this marker.
        this.PatchColumnCount = -1;
        this.PatchRowCount = -1;

        // Width uses hexagon width and height uses hexagon side per row. For example, with a width
        // of 2 and 10 columns, areaWidth is 20 and the rectangle spans x -10 to 10.
        float areaWidth = Hexagon.One.Width * this.WorldMapWidth;
        float areaHeight = Hexagon.One.Side * this.WorldMapHeight;
        this.WorldRectangle = new Rect(-0.5f * areaWidth, -0.5f * areaHeight, areaWidth, areaHeight);

        // Enabling the behaviour starts the Update calls that wrap the columns.
        this.enabled = true;

        yield break;
    }

    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1407:ArithmeticExpressionsMustDeclarePrecedence", Justification = "Reviewed. Suppression is OK here.")]
    public IEnumerator CreatePatches(int hexaRowPerPatch, int hexaColumnPerPatch)
    {
        // Any previous grid, columns and picking collider are torn down, so calling this again
        // rebuilds from scratch.
        this.DestroyPatches();

        this.HexaRowPerPatch = hexaRowPerPatch;
        this.HexaColumnPerPatch = hexaColumnPerPatch;
        // Ceiling division. With a 50-tile width and 16 tiles per patch, 50 / 16 = 3 with
        // remainder 2, giving 4 patch columns.
        this.PatchColumnCount = this.ElevationMap.Width / this.HexaColumnPerPatch;
        this.PatchRowCount = this.ElevationMap.Height / this.HexaRowPerPatch;

        if (this.WorldMapWidth % this.HexaColumnPerPatch != 0)
            this.PatchColumnCount += 1;

        if (this.WorldMapHeight % this.HexaRowPerPatch != 0)
            this.PatchRowCount += 1;

        // Nominal patch size, used for column spacing and the wrap test; edge patches can be
        // smaller.
        this.WorldPatchSize = new Vector3() { x = this.HexaColumnPerPatch * Hexagon.One.Width, y = 0, z = this.HexaRowPerPatch * Hexagon.One.Side };

        this.WorldColumns = new WorldColumn[this.PatchColumnCount];
        for (int columnIndex = 0; columnIndex < this.WorldColumns.Length; columnIndex++)
        {
            var sector = new GameObject("Sector_" + columnIndex);
            sector.transform.parent = this.transform;
            var absoluteWorldPosition2D = new Vector3(columnIndex * this.HexaColumnPerPatch * Hexagon.One.Width, 0, 0);
            sector.transform.localPosition = absoluteWorldPosition2D;
            var worldColumn = sector.AddComponent<WorldColumn>();
            this.WorldColumns[columnIndex] = worldColumn;
            // The last column only gets the tiles left over; in the example above, min(16, 50 -
            // 48) = 2.
            var thisColumnColumnCount = Math.Min(this.HexaColumnPerPatch, this.WorldMapWidth - columnIndex * this.HexaColumnPerPatch);

            Diagnostics.Assert((thisColumnColumnCount > 0));

            var thisColumnSize = new Vector3() { x = thisColumnColumnCount * Hexagon.One.Width, y = WorldController.PatchHeight, z = this.WorldMapHeight * Hexagon.One.Side };

            worldColumn.Initialize(0, columnIndex, this.WorldMapHeight, thisColumnColumnCount, 0, columnIndex * this.HexaColumnPerPatch, absoluteWorldPosition2D, thisColumnSize, null);


            this.WorldColumns[columnIndex].Index = columnIndex;
            this.WorldColumns[columnIndex].WorldPatches = new WorldPatch[this.PatchRowCount];

            this.CreatePatchesForColumnWorldSector(this.WorldColumns[columnIndex], columnIndex);
        }

        ICameraService cameraService = Services.GetService<ICameraService>();
        if (cameraService != null)
        {
            this.mainCamera = cameraService.Camera;
        }
        

        // The picking area is built before patchesCreated is set, so UpdatePosition can run only
        // once the collider also exists.
        yield return this.CreatePickingArea();

        this.patchesCreated = true;

        Diagnostics.Assert(this.WorldColumns.Length == this.PatchColumnCount);

        this.patches = new WorldPatch[this.PatchColumnCount * this.PatchRowCount];

        for (int columnIndex = 0; columnIndex < this.PatchColumnCount; columnIndex++)
        {
            WorldColumn worldColumn = this.WorldColumns[columnIndex];
            Diagnostics.Assert(worldColumn.WorldPatches.Length == this.PatchRowCount);

            for (int rowIndex = 0; rowIndex < this.PatchRowCount; rowIndex++)
            {
                WorldPatch worldPatch = worldColumn.WorldPatches[rowIndex];
                // A patch at row 2, column 1 in a 4-column grid lands at 1 + 2 * 4 = 9.
                int patchIndex = columnIndex + (rowIndex * this.PatchColumnCount);
                this.patches[patchIndex] = worldPatch;
            }
        }
    }

    /// <summary>
    /// Integer division maps a tile to its patch; invalid positions or patch indexes outside the
    /// grid return null.
    /// </summary>
    public WorldPatch GetWorldPatch(WorldPosition tileIndexes)
    {
        if (!tileIndexes.IsValid)
            return null;

        int rowIndex = tileIndexes.Row / this.HexaRowPerPatch;
        int columnIndex = tileIndexes.Column / this.HexaColumnPerPatch;

        if (rowIndex < 0 || rowIndex >= this.PatchRowCount)
            return null;

        if (columnIndex < 0 || columnIndex >= this.PatchColumnCount)
            return null;

        int linearPatchIndex = columnIndex + (rowIndex * this.PatchColumnCount);

        return this.patches[linearPatchIndex];
    }

    /// <summary>
    /// All columns are unloaded before any GameObject is destroyed. The collider and the sentinel
    /// counts are reset so that UpdatePosition and GetWorldPatch see no grid.
    /// </summary>
    public void DestroyPatches()
    {
        if (this.WorldColumns != null)
        {
            for (int i = 0; i < this.WorldColumns.Length; i++)
            {
                Diagnostics.Assert(this.WorldColumns[i] != null);
                if (this.WorldColumns[i] != null)
                    this.WorldColumns[i].Unload();
            }

            for (int i = 0; i < this.WorldColumns.Length; i++)
            {
                if (this.WorldColumns[i] != null)
                {
                    Destroy(this.WorldColumns[i].gameObject);
                    this.WorldColumns[i] = null;
                }
            }

            this.WorldColumns = null;
        }
        this.patches = null;
        if (this.worldCollider != null)
        {
            Destroy(this.worldCollider.gameObject);
            this.worldCollider = null;
        }

        this.patchesCreated = false;
        this.PatchColumnCount = -1;
        this.PatchRowCount = -1;
    }

    /// <summary>
    /// Requires DestroyPatches to have run first, as asserted; it clears the maps and disables
    /// Update.
    /// </summary>
    public void UnloadGame(IGame game)
    {
        Diagnostics.Assert(this.WorldColumns == null);
        this.Game = null;
        this.ElevationMap = null;
        this.RegionMap = null;
        this.enabled = false;
    }
    #endregion

    protected virtual void Update()
    {
        this.UpdatePosition();
    }

    private void CreatePatchesForColumnWorldSector(WorldColumn column, int columnIndex)
    {
        Diagnostics.Assert(column.WorldPatches.Length == this.PatchRowCount);
        for (int rowIndex = 0; rowIndex < this.PatchRowCount; rowIndex++)
        {
            // Same remainder rule as for columns: the last patch row holds only the rows that are
            // left.
            var thisRowRowCount = Math.Min(this.HexaRowPerPatch, this.WorldMapHeight - rowIndex * this.HexaRowPerPatch);

            Diagnostics.Assert((thisRowRowCount > 0));

            var thisRowColumnCount = column.ColumnHexaCount;
            // Passed as the patch's absolute position with both x and z. The local position below
            // keeps only z because the parent column already carries the x offset.
            var relativeWorldPosition3D = new Vector3(columnIndex * this.HexaColumnPerPatch * Hexagon.One.Width, 0, rowIndex * this.HexaRowPerPatch * Hexagon.One.Side);
            var thisRowSize = new Vector3(thisRowColumnCount * Hexagon.One.Width, this.WorldPatchSize.y, thisRowRowCount * Hexagon.One.Side);

            var relativeWorldPosition2D = new Vector3(0, 0, relativeWorldPosition3D.z);
            var patchGameObject = new GameObject("Patch_" + rowIndex + "_" + columnIndex);
            patchGameObject.transform.parent = column.transform;
            patchGameObject.transform.localPosition = relativeWorldPosition2D;

            // Each patch gets an inactive .Root child at identity pose, handed to the patch on
            // Initialize.
            var rootGameObject = new GameObject(".Root");
            rootGameObject.transform.parent = patchGameObject.transform;
            rootGameObject.transform.localPosition = Vector3.zero;
            rootGameObject.transform.localRotation = Quaternion.identity;
            rootGameObject.transform.localScale = Vector3.one;

            rootGameObject.SetActive(false);

            var worldPatch = patchGameObject.AddComponent<WorldPatch>();
            worldPatch.Initialize(rowIndex, columnIndex, thisRowRowCount, thisRowColumnCount, rowIndex * this.HexaRowPerPatch, columnIndex * this.HexaColumnPerPatch, relativeWorldPosition3D, thisRowSize, rootGameObject.transform);
            column.WorldPatches[rowIndex] = worldPatch;
        }
    }

    [DebuggerHidden]
    private IEnumerator CreatePickingArea()
    {
        var pickingGameObject = new GameObject("Picking Area");
        // Parented to this object's parent, so the quad does not follow this object's own
        // transform.
        pickingGameObject.transform.parent = this.transform.parent;
        pickingGameObject.transform.localPosition = Vector3.zero;

        var pickingMeshRenderer = pickingGameObject.AddComponent<MeshRenderer>();
        var pickingMaterial = new Material(Shader.Find("Diffuse"));
        pickingMeshRenderer.material = pickingMaterial;
        // The renderer is disabled, so the quad is invisible while its MeshCollider still takes
        // hits.
        pickingMeshRenderer.enabled = false;
        var pickingMeshFilter = pickingGameObject.AddComponent<MeshFilter>();
        var borderWidth = 100.0f;
        // The quad covers 0..width by 0..height, plus a 100-unit border on every side, and is not
        // centred like WorldRectangle.
        var pickingVertices = new Vector3[] { new Vector3(-borderWidth, 0, this.WorldRectangle.height + borderWidth), new Vector3(this.WorldRectangle.width + borderWidth, 0, this.WorldRectangle.height + borderWidth), new Vector3(this.WorldRectangle.width + borderWidth, 0, -borderWidth), new Vector3(-borderWidth, 0, -borderWidth) };
        var pickingTriangles = new int[] { 0, 1, 2, 0, 2, 3 };
        var pickingUVs = new Vector2[] { new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0), new Vector2(0, 0) };
        pickingMeshFilter.mesh.vertices = pickingVertices;
        pickingMeshFilter.mesh.triangles = pickingTriangles;
        pickingMeshFilter.mesh.uv = pickingUVs;
        pickingMeshFilter.mesh.RecalculateNormals();
        this.worldCollider = pickingGameObject.AddComponent<MeshCollider>();

        yield break;
    }

    /// <summary>
    /// Runs only for cyclic worlds, once patches, the collider and a camera exist; without a camera
    /// service it does nothing.
    /// </summary>
    private void UpdatePosition()
    {
        if (this.World == null || this.mainCamera == null || this.worldCollider == null)
        {
            return;
        }

        if (!this.World.WorldParameters.IsCyclicWorld)
        {
            return;
        }

        if (!this.patchesCreated)
        {
            return;
        }

        float halfWorldWidth = this.WorldRectangle.width * 0.5f;

        for(int i=0;i<this.WorldColumns.Length;++i)
        {
            // dx is the column centre, measured with the full patch width, minus the camera x.
            float dx = this.WorldColumns[i].transform.position.x + 0.5f*this.WorldPatchSize.x - this.mainCamera.transform.position.x;
            // A column further than half a world width from the camera is moved one world width
            // toward it until it is close enough. For example, with a width of 100, a centre at
            // 130 and the camera at 20, dx is 110, so the column moves by -100 and dx becomes 10.
            while(Math.Abs(dx) > halfWorldWidth)
            {
                float translation = Math.Sign(dx) * this.WorldRectangle.width;
                // Each shift adds 1 to the column's count when moved toward negative x and
                // subtracts 1 when moved toward positive x.
                int worldOffsetCount = this.WorldColumns[i].WorldTranslationCount + (Math.Sign(dx) > 0 ? 1 : -1);

                this.WorldColumns[i].Transform.position -= new Vector3(translation, 0, 0);
                this.WorldColumns[i].WorldTranslationCount = worldOffsetCount;

                dx = this.WorldColumns[i].transform.position.x + 0.5f*this.WorldPatchSize.x - this.mainCamera.transform.position.x;
            }
        }
    }
}
