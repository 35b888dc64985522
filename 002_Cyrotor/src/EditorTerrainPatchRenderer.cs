/*
 * Builds and draws an editor hexagon terrain mesh for one world patch, and finds the terrain point
 * under the mouse each visible frame. On regeneration the renderer lists the patch's tiles and
 * reads the height, terrain and region maps from the world atlas. FillGeometry then emits, for
 * each tile, a flat hexagon top with walls down to its lowest neighbour, plus a flat water hexagon
 * when the tile lies below its water level. The lists are copied into a ground primitive and an
 * optional water primitive, both created once and reused; the water primitive is deleted when no
 * tile is under water. Attribute lists and offset tables are static and shared by every instance,
 * while vertex and index lists stay per instance so EachFrameUpdate can ray-cast against the last
 * built triangles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Cyrotor;
using Cyrotor.Utilities.Maps;
using Hx.Geometry;
using UnityEngine;
using Ray = UnityEngine.Ray;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

/// <summary>
/// This class is used to render "ground" which include all tiles of a <see cref="WorldPatch" />
/// </summary>
public class EditorTerrainPatchRenderer : AbstractTerrainPatchRenderer
{
    /// <summary>
    /// InitCacheIFN creates these static lists once, and every instance shares them. Each rebuild
    /// clears and refills them, then copies them with ToArray, so two instances must not fill them
    /// at the same time.
    /// </summary>
    private static List<Vector3> normals;
    private static List<Vector2> uv;
    private static List<Vector2> waterUvs;
    /// <summary>
    /// Generation counter for markedHexas. A cell counts as visited only while it holds the current
    /// value, so raising the counter starts a fresh flood fill without clearing the array.
    /// </summary>
    private static int markedHexaValue;
    /// <summary>
    /// One int per map cell, indexed as Column + Row * width. It is reallocated only when the map
    /// size changes.
    /// </summary>
    private static int[] markedHexas;
    private static List<Color32> colors;
    /// <summary>
    /// Hexagon corner directions in the skewed (dirA, dirB) lattice used by FillGeometry. Each
    /// entry maps to a point at distance 1 from the tile centre, and the entries are ordered around
    /// the hexagon.
    /// </summary>
    private static Int2[] extendedPosOffset; //In hexaCount
    /// <summary>
    /// Neighbour offsets as (row, column) for even rows. The odd-row table differs in the diagonal
    /// entries, because odd rows sit half a tile over.
    /// </summary>
    private static Int2[] hexOffsetEven; // in hexaCount
    private static Int2[] hexOffsetOdd; // in hexaCount

    /// <summary>
    /// Kept after building, not only during it, because EachFrameUpdate reads these lists to pick
    /// the triangle under the mouse.
    /// </summary>
    private List<Vector3> vertices;
    private List<int> indices;
    private List<Vector3> waterVertices;
    private List<int> waterIndices;

    //We can contain the: "List<WorldPosition> relevantTiles"
    //So we construct mesh from height and offset, not from actual position
    private List<WorldPosition> worldArea;

    /// <summary>
    /// Fetched once by InitHeightMapIFN and reused on every later rebuild.
    /// </summary>
    private GridMap<sbyte> heightMap;
    private GridMap<byte> terrainTypeMap; //World model terrazin

    private float heightPerLevel;
    /// <summary>
    /// Reset to the sbyte extremes at the start of each FillGeometry, then narrowed to the lowest
    /// and highest tile heights seen.
    /// </summary>
    private sbyte minPatchHeight;
    private sbyte maxPatchHeight;

    private Primitive primitive;
    private Primitive waterPrimitive;

    //could come from a texture:
    static string groundMatPath = "Materials/Environment/Terrain/Hx/NoTransitionMat";
    static string waterMatPath = "Materials/Environment/Terrain/Hx/SeaMat";


    public EditorTerrainPatchRenderer()
        : base(536870914ul, false)
    {
    }

    public override void Unload()
    {
        base.Unload();
    }

    /// <summary>
    /// Exploration state plays no part here. The renderer is useful whenever the requested layer
    /// mask shares any bit with DependentLayerMask.
    /// </summary>
    public override bool UsefullWithOptions(bool patchExplored, ulong layerMask)
    {
        return (layerMask & DependentLayerMask) != 0ul;
    }

    public override bool OverrideDirtyFlag(bool parPatchExplored, bool patchExplorationChanged,
        bool patchVisibilityChanged, bool patchTerrainTypeChanged)
    {
        return base.OverrideDirtyFlag(parPatchExplored, patchExplorationChanged, patchVisibilityChanged, patchTerrainTypeChanged);
    }

    /// <summary>
    /// Runs the base update and then, if a terrain primitive exists and the patch is flagged
    /// visible, casts a ray from the mouse through the camera. The ray is first tested against the
    /// mesh bounds and then against every terrain triangle. Every hit is handed to WorldCursor
    /// together with its ray distance.
    /// </summary>
    public override bool EachFrameUpdate(Camera camera, Plane[] frustum, ulong layerMask, int frameInfoFlags,  List<Primitive.DrawLog> optionalDrawLog)
    {
        bool result = base.EachFrameUpdate(camera, frustum, layerMask, frameInfoFlags, optionalDrawLog);
        //EDITOR ONLY "hack"
        if (primitive != null && camera != null)
        {
            // Picking is skipped for frames in which the patch is not visible.
            if ((frameInfoFlags & PatchRenderer.IsVisibleMask) != 0)
            {
                //EDITOR ONLY "hack" that i could record
                var primitiveTransform = WorldPatch.RootedTransform;
                Vector3 position = primitiveTransform.position;
                Vector3 childPosition = position;

                // The mouse ray is built in Unity types and then copied component by component
                // into Hx.Geometry vectors for MathHelper.
                Ray ray = camera.ScreenPointToRay(Input.mousePosition);

                var mouseRayOrigin = new Hx.Geometry.Vector3(ray.origin.x, ray.origin.y, ray.origin.z);
                var mouseRayDir = new Hx.Geometry.Vector3(ray.direction.x, ray.direction.y, ray.direction.z);

                // Only the ray origin is shifted into patch-local space. The direction needs no
                // change, because a translation does not rotate it.
                var terrainOrigin = new Hx.Geometry.Vector3(childPosition.x, childPosition.y, childPosition.z);

                //translate mouse ray in world coordinates to terrain tiles local coordinates 
                Hx.Geometry.Vector3 mouseLocalOrigin = mouseRayOrigin - terrainOrigin;

                //find bounding box box around terrain mesh
                var meshBounds = primitive.PrimitiveMesh.bounds;
                // The mesh bounds are in local space, matching the shifted ray. They stay valid
                // only because CreateTerrainContent calls RecalculateBounds after each rebuild.
                var bboxMin = new Hx.Geometry.Vector3(meshBounds.min.x, meshBounds.min.y, meshBounds.min.z);
                var bboxMax = new Hx.Geometry.Vector3(meshBounds.max.x, meshBounds.max.y, meshBounds.max.z);

                //if the BBox intersects the ray we have a good chance to collide with one of TerrIn facets
                if (MathHelper.IntersectBBox3d(mouseLocalOrigin, mouseRayDir, bboxMin, bboxMax))
                {
                    //go over the terrain facet triangles invidually sice we are still not sure where we will hit
                    int faceCount = indices.Count / 3;
                    // Every face is tested, wall faces included, and every hit is reported, not
                    // only the nearest. One tile has 6 top and 12 wall triangles, so a patch of
                    // 100 tiles costs 1800 tests whenever the bounds are hit.
                    for (int i = 0; i < faceCount; i++)
                    {
                        //we convert local mesh coordinates to World/Ray coordinates
                        Vector3 triA = vertices[indices[i * 3 + 0]];
                        Vector3 triB = vertices[indices[i * 3 + 1]];
                        Vector3 triC = vertices[indices[i * 3 + 2]];
                        var p1 = new Hx.Geometry.Vector3(triA.x, triA.y, triA.z);
                        var p2 = new Hx.Geometry.Vector3(triB.x, triB.y, triB.z);
                        var p3 = new Hx.Geometry.Vector3(triC.x, triC.y, triC.z);

                        // Reset for each triangle, so that a stale distance from an earlier
                        // triangle never reaches WorldCursor.
                        float tRay = float.MaxValue;
                        Hx.Geometry.Vector3 hitPointLocal = Hx.Geometry.Vector3.Zero;
                        //if the triangle depicted by the vertex ordering is criss crossed with the ray 
                        bool hit = MathHelper.IntersectTriangle(mouseLocalOrigin, mouseRayDir, p1, p2, p3,
                            ref hitPointLocal,
                            ref tRay);
                        
                        if (hit)
                        {
                            Vector3 hitPoint = new Vector3(hitPointLocal.X, hitPointLocal.Y, hitPointLocal.Z);
                            // Adding the root position undoes the shift made to the ray origin,
                            // which gives the hit in world space.
                            Vector3 hitRealWorld = hitPoint + position;

                            // tRay travels with the point so that WorldCursor can compare this hit
                            // against hits from other triangles or patches.
                            WorldCursor.SetMousePickedPositionIFN(hitRealWorld, tRay);
                        }
                    }
                }
            }
        }
        //endhack
        return result;
    }

    /// <summary>
    /// Releases both primitives and the tile list. The next CreateTerrainContent then finds
    /// primitive null and rebuilds the primitive and worldArea from scratch. Dropping the primitive
    /// also turns off picking in EachFrameUpdate.
    /// </summary>
    public override void Clear()
    {
        if (primitive != null)
        {
            DeletePrimitive(primitive);
            primitive = null;
        }

        if (waterPrimitive != null)
        {
            DeletePrimitive(waterPrimitive);
            waterPrimitive = null;
        }

        if (worldArea != null)
        {
            worldArea.Clear();
            worldArea = null;
        }

        base.Clear();
    }

    /// <summary>
    /// Regeneration starts only after the base class has set WorldPatch and WorldViewTechnique,
    /// which CreateTerrainContent reads.
    /// </summary>
    public override void Initialize(WorldPatch parent, WorldViewTechnique technique)
    {
        base.Initialize(parent, technique);

        bool regenerate = true;
        if (regenerate)
        {
            this.RegenerateIFN();
        }
    }

    /// <summary>
    /// Builds all geometry synchronously, then yields once. The technique must be a
    /// DefaultWorldViewTechnique, because CreateTerrainContent reads its graphic data directly.
    /// </summary>
    protected override IEnumerator OnRegenerate()
    {
        Diagnostics.Assert(this.WorldViewTechnique != null);

        DefaultWorldViewTechnique defaultWorldViewTechnique = this.WorldViewTechnique as DefaultWorldViewTechnique;

        this.CreateTerrainContent(defaultWorldViewTechnique);

        yield return null;
    }

    /// <summary>
    /// Creates the ground primitive and the tile list on first use, fills the geometry lists, and
    /// copies them into the meshes. The primitives are added to the renderer only after their
    /// meshes hold data.
    /// </summary>
    private void CreateTerrainContent(DefaultWorldViewTechnique defaultWorldViewTechnique)
    {
        bool bAddTerrainPrimitive = false;
        if (this.primitive == null)
        {
            // The primitive and worldArea are created together and cleared together, so a missing
            // primitive implies a missing tile list.
            Diagnostics.Assert(this.worldArea == null);

            this.primitive = new Primitive(PrimitiveLayerMask.Terrain, UnityGraphicObjectPool.Singleton.GetOrCreateMesh(PrimitiveLayerMask.Terrain), false);
            this.primitive.CastShadows = true;
            this.primitive.ReceiveShadows = true;
            this.primitive.PrimitiveMaterial = (Resources.Load(groundMatPath, typeof(Material))) as Material;
            this.primitive.NotClearable = true;

            int upperleftColumn = this.WorldPatch.UpperHexaColumn;
            int upperleftRow = this.WorldPatch.UpperHexaRow;

            this.worldArea = new List<WorldPosition>();
            // Row-major list of world positions covering the patch rectangle. An upper-left corner
            // of row 10, column 20 with 2 rows of 3 columns gives (10,20), (10,21), (10,22),
            // (11,20) and so on. Cells outside the map stay in the list, and FillGeometry skips
            // them.
            for (int row = 0; row < this.WorldPatch.RowHexaCount; row++)
            {
                for (int column = 0; column < this.WorldPatch.ColumnHexaCount; column++)
                {
                    this.worldArea.Add(new WorldPosition(row + upperleftRow, column + upperleftColumn));
                }
            }

            bAddTerrainPrimitive = true;
        }

        // The region map is fetched on every rebuild and feeds the alpha channel of the vertex
        // colours.
        GridMap<short> regionMap = this.WorldViewTechnique.WorldController.WorldAtlas.GetMap(WorldAtlas.Maps.Regions) as GridMap<short>;

        this.InitHeightMapIFN();

        // FillGeometry receives the negated offset, so each vertex lands relative to the patch and
        // the mesh stays local to the patch transform.
        Vector3 patchPosition = new Vector3(this.OffsetX, 0, this.OffsetZ);

        this.FillGeometry(-patchPosition, defaultWorldViewTechnique, defaultWorldViewTechnique.HxTechniqueGraphicData.TerrainIdInGeometryToTerrainMappingId, regionMap);
        // When the mesh shrinks, the new indices all fall below the old, larger vertex count, so
        // setting triangles first stays in range. The other attribute arrays are set with vertices
        // so that their lengths match.
        if (vertices.Count > primitive.PrimitiveMesh.vertexCount)
        {
            //We setup the vertices BEFORE the triangles or else we get index out of bounds so we fail hard
            primitive.PrimitiveMesh.vertices = vertices.ToArray();
            primitive.PrimitiveMesh.uv = uv.ToArray();
            primitive.PrimitiveMesh.colors32 = colors.ToArray();
            primitive.PrimitiveMesh.normals = normals.ToArray();
            primitive.PrimitiveMesh.triangles = indices.ToArray();
        }
        else
        {
            //We setup the triangles BEFORE the vertices or else we get index out of bounds so we fail hard
            primitive.PrimitiveMesh.triangles = indices.ToArray();
            primitive.PrimitiveMesh.vertices = vertices.ToArray();
            primitive.PrimitiveMesh.uv = uv.ToArray();
            primitive.PrimitiveMesh.normals = normals.ToArray();
            primitive.PrimitiveMesh.colors32 = colors.ToArray();
        }
        // Needed for culling and for the bounding-box test in EachFrameUpdate. Without it, the
        // bounds would still describe the previous geometry.
        primitive.PrimitiveMesh.RecalculateBounds();

        //water stuff
        if (waterVertices.Count > 0)
        {
            bool bAddWaterTerrainPrimitive = false;
            if (waterPrimitive == null)
            {
                waterPrimitive = new Primitive(PrimitiveLayerMask.Water, UnityGraphicObjectPool.Singleton.GetOrCreateMesh(PrimitiveLayerMask.Water), false);
                waterPrimitive.CastShadows = false;
                waterPrimitive.PrimitiveMaterial = (Resources.Load(waterMatPath, typeof(Material))) as Material;
                waterPrimitive.NotClearable = true;
                bAddWaterTerrainPrimitive = true;
            }

            // Same ordering rule as for the ground mesh, applied to the water vertices, UVs and
            // indices.
            if (waterVertices.Count > waterPrimitive.PrimitiveMesh.vertexCount)
            {
                //We setup the vertices BEFORE the triangles or else we get index out of bounds so we fail hard
                waterPrimitive.PrimitiveMesh.vertices = waterVertices.ToArray();
                waterPrimitive.PrimitiveMesh.uv = waterUvs.ToArray();
                waterPrimitive.PrimitiveMesh.triangles = waterIndices.ToArray();
            }
            else
            {
                //We setup the triangles BEFORE the vertices or else we get index out of bounds so we fail hard
                waterPrimitive.PrimitiveMesh.triangles = waterIndices.ToArray();
                waterPrimitive.PrimitiveMesh.vertices = waterVertices.ToArray();
                waterPrimitive.PrimitiveMesh.uv = waterUvs.ToArray();
            }

            if (bAddWaterTerrainPrimitive)
            {
                this.AddPrimitive(waterPrimitive);
            }
        }
        else if (waterPrimitive != null)
        {
            this.DeletePrimitive(waterPrimitive);
            waterPrimitive = null;
        }

        // A ground primitive is registered only in the call that created it; later rebuilds just
        // refill its mesh.
        if (bAddTerrainPrimitive)
        {
            this.AddPrimitive(this.primitive);
        }
   }

    /// <summary>
    /// Lazy lookup of the height and terrain maps and the height scale. The check covers only
    /// heightMap, so all three are set together on the first call.
    /// </summary>
    private void InitHeightMapIFN()
    {
        if (this.heightMap == null)
        {
            DefaultWorldViewTechnique defaultHexTechnique = this.WorldViewTechnique as DefaultWorldViewTechnique;

            Cyrotor.Diagnostics.Assert(defaultHexTechnique != null);
            this.heightMap = this.WorldViewTechnique.WorldController.WorldAtlas.GetMap(WorldAtlas.Maps.Height) as GridMap<sbyte>;
            this.heightPerLevel = defaultHexTechnique.WorldData.GenerationDatas.HeightPerLevel;

            this.terrainTypeMap = this.WorldViewTechnique.WorldController.WorldAtlas.GetMap(WorldAtlas.Maps.Terrain) as GridMap<byte>;
        }
    }

#region EDITOR

    /// <summary>
    /// For each tile in the map, adds a centre vertex and 5 vertices per corner (31 in all), 3
    /// triangles per side (1 top fan triangle plus a 2-triangle wall quad, 54 indices), and, below
    /// water level, 7 water vertices with 6 triangles.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1407:ArithmeticExpressionsMustDeclarePrecedence", Justification = "Trop de math ici.")]
    private void FillGeometry(Vector3 positionOffset, DefaultWorldViewTechnique defaultWorldViewTechnique, byte[] terrainIdInGeometryToTerrainMappingId, GridMap<short> regionMap)
    {
        this.InitCacheIFN();

        // dirA and dirB span a skewed lattice. An integer pair (x, y) maps to x*dirA + y*dirB,
        // which gives hexagons with corner radius 1, a width of sqrt(3) and a row spacing of 1.5.
        Hx.Geometry.Vector2 dirA = new Hx.Geometry.Vector2(Mathf.Sqrt(3) / 2, 0.5f);
        Hx.Geometry.Vector2 dirB = new Hx.Geometry.Vector2(0, 1);
        Hx.Geometry.Vector2 offset = new Hx.Geometry.Vector2(dirA.X, 1.0f); // Offset der Arrays

        Vector3 normal = new Vector3(0, 1, 0);
        // Start at the sbyte extremes so that the first tile read sets both the minimum and the
        // maximum.
        this.minPatchHeight = 127;
        this.maxPatchHeight = -128;

        for (int worldPositionIndex = 0; worldPositionIndex < this.worldArea.Count; worldPositionIndex++)
        {
            WorldPosition worldPosition = this.worldArea[worldPositionIndex];
            // Positions outside the height map produce no geometry at all; rows and columns are
            // both checked.
            if (worldPosition.Row < 0)
            {
                continue;
            }

            if (worldPosition.Row >= this.heightMap.Height)
            {
                continue;
            }

            if (worldPosition.Column < 0)
            {
                continue;
            }

            if (worldPosition.Column >= this.heightMap.Width)
            {
                continue;
            }

            // Odd rows are shifted half a tile. Parity picks the neighbour table and enters the
            // lattice position below.
            int parity = worldPosition.Row % 2;

            sbyte currentHeight = WorldPositionExtension.GetValue(this.heightMap, worldPosition);
            this.minPatchHeight = Math.Min(this.minPatchHeight, currentHeight);
            this.maxPatchHeight = Math.Max(this.maxPatchHeight, currentHeight);

            // With a heightPerLevel of 2, a tile of height 3 has its top at y = 6.
            float vertexHeight = currentHeight * this.heightPerLevel;

            byte geometryIndex = WorldPositionExtension.GetValue(this.terrainTypeMap, worldPosition);
            byte terrainId = terrainIdInGeometryToTerrainMappingId[geometryIndex];

            short regionId = WorldPositionExtension.GetValue(regionMap, worldPosition);
            // The region id is clamped to fit a colour byte: 300 becomes 255, and -1 becomes 0.
            byte regionIdFixed = (byte)Math.Max(0, Math.Min(255, (int)regionId));

            var terrainTypeGraphicData = defaultWorldViewTechnique.HxTechniqueGraphicData.GetOneTerrainTypeGraphicDataFromGeometryIndex(geometryIndex);

            // Sea level sits half a level below zero. With a heightPerLevel of 2 it is -1, so a
            // tile of height -1 (top at -2) gets water, while a tile of height 0 does not.
            float waterHeight = -heightPerLevel * 0.5f;
            if (terrainTypeGraphicData.Category == HxTechniqueGraphicData.OneTerrainTypeGraphicData.TerrainTypeCategory.InlandWater)
            {
                // A new counter value makes the flood fill below treat every cell as unvisited.
                // Each inland water tile runs its own fill.
                ++markedHexaValue;
                int vertexHeightInt = this.FindWaterHeightOfInLandWater_MarkHexagon(worldPosition, Int32.MinValue, defaultWorldViewTechnique);
                // For connected lake tiles of heights 1 and 2, the fill returns 3, so with a
                // heightPerLevel of 2 the water sits at 3*2 - 1 = 5, above both tops (2 and 4).
                waterHeight = vertexHeightInt * heightPerLevel - heightPerLevel * 0.5f;
            }
            {

                // Walls reach down to the lowest of this tile and its in-map neighbours. If this
                // tile is the lowest, its walls have zero height.
                sbyte minimumSurroundingHeight = currentHeight;

                Int2[] hexOffset = parity != 0 ? hexOffsetOdd : hexOffsetEven;
                for (int i = 0; i < 6; i++)
                {
                    var p = new WorldPosition(worldPosition.Row + hexOffset[i].X, worldPosition.Column + hexOffset[i].Y);
                    // Columns wrap around the map width: column -1 becomes width - 1, and column
                    // width becomes 0. Rows do not wrap.
                    if (p.Column >= heightMap.Width)
                    {
                        p.Column -= (short)heightMap.Width;
                        Diagnostics.Assert(p.Column >= 0);
                    }
                    else if (p.Column < 0)
                    {
                        p.Column += (short)heightMap.Width;
                        Diagnostics.Assert(p.Column < heightMap.Width);
                    }
                    Diagnostics.Assert(p.Column >= 0);
                    Diagnostics.Assert(p.Column < heightMap.Width);
                    // Neighbours above or below the map are ignored, so edge tiles only compare
                    // against existing rows.
                    if (p.Row >= 0 && p.Row < heightMap.Height)
                    {
                        var surroundHeight = WorldPositionExtension.GetValue(this.heightMap, p);
                        minimumSurroundingHeight = Math.Min(minimumSurroundingHeight, surroundHeight);
                    }
                }
                // else this means this position lies outside of the createWorldFromImage so we do not actually care

                float vertexMinimumHeight = minimumSurroundingHeight * this.heightPerLevel;

                // Red carries the terrain id and alpha carries the region id, for the ground
                // material to read.
                Color32 color = new Color32(terrainId, 0, 0, regionIdFixed);
                // Current vertex position in the vertices array
                Int2 vertexPosition2DInt = new Int2(2 * worldPosition.Column + parity, 3 * (worldPosition.Row / 2) - worldPosition.Column + parity);
                // Row 0, column 0 gives (0,0), which lands at offset (0.866, 1). Column 1 gives
                // (2,-1), which lands at (2.598, 1), one hexagon width further along. Row 1,
                // column 0 gives (1,1), which lands at (1.732, 2.5).
                Hx.Geometry.Vector2 vertexPosition2DFloat = vertexPosition2DInt.X * dirA + vertexPosition2DInt.Y * dirB + offset;

                Hx.Geometry.Vector2 centerUvInWorldMap = new Hx.Geometry.Vector2(0.5f, 0.5f); // the center of the textures UV. MIDDLE

                Vector2 uvPositionOfVertex = new Vector2(0, 0);

                // Base indices of this tile's block. The index math below counts from these, so
                // the number of vertices added per tile must stay at 31 for the ground and 7 for
                // the water.
                int vertexIndex = this.vertices.Count;
                int waterVertexIndex = this.waterVertices.Count;

                var currentVertex = new Vector3(vertexPosition2DFloat.X, vertexHeight,
                    vertexPosition2DFloat.Y) + positionOffset;
                this.vertices.Add(currentVertex);
                normals.Add(normal);
                uv.Add(new Vector2(centerUvInWorldMap.X, centerUvInWorldMap.Y));
                colors.Add(color);

                // The water centre vertex is added only when the tile top lies below the water
                // level; the corner loop uses the same test.
                if (vertexHeight < waterHeight)
                {
                    var currentWaterVertex = new Vector3(vertexPosition2DFloat.X, waterHeight,
                        vertexPosition2DFloat.Y) + positionOffset;
                    this.waterVertices.Add(currentWaterVertex);
                    waterUvs.Add(uvPositionOfVertex);
                }

                // One pass per hexagon corner. Each pass adds that corner's vertices plus the top
                // triangle and the wall quad between this corner and the next.
                for (int direction = 0; direction < 6; direction++)
                {
                    Int2 currentAtlasHexaOffset = extendedPosOffset[direction];
                    Int2 visitedVertexPosition2DInt = vertexPosition2DInt + currentAtlasHexaOffset; // Current Position in array + Neighbour Position

                    Hx.Geometry.Vector2 currentAtlasHexaOffsetFloat = currentAtlasHexaOffset.X * dirA + currentAtlasHexaOffset.Y * dirB;  // einfach 2dInt Richtung zu 2dFloat konvertieren
                    Hx.Geometry.Vector2 visitedVertexPos2DFloat = visitedVertexPosition2DInt.X * dirA + visitedVertexPosition2DInt.Y * dirB + offset;   // Position des Punktes im float Raum

                    // A wall normal comes from the edge between two adjacent corners. For
                    // direction 0, the corners (1,-1) and (1,0) differ by (0,-1), which maps to
                    // float (0,-1) and gives the normal (1,0,0), pointing out of the x = 0.866
                    // edge.
                    Int2 intOffsetNext = currentAtlasHexaOffset - extendedPosOffset[(direction + 1) % 6]; // Differences between the current direction and the next one in ints
                    Int2 intOffsetLast = extendedPosOffset[(direction + 5) % 6] - currentAtlasHexaOffset; // Differences between the current direction and the back

                    Hx.Geometry.Vector2 floatOffsetNext = intOffsetNext.X * dirA + intOffsetNext.Y * dirB; // differences to floats
                    Hx.Geometry.Vector2 floatOffsetLast = intOffsetLast.X * dirA + intOffsetLast.Y * dirB; // same here

                    var floatComputeNormalsNext = new Vector3(-floatOffsetNext.Y, 0,
                        floatOffsetNext.X);      // compute the real floatnormals from the above calculated differences
                    Vector3 floatNormalsNext = floatComputeNormalsNext.normalized;

                    var floatComputeNormalsLast = new Vector3(-floatOffsetLast.Y, 0,
                        floatOffsetLast.X);      // same with the other ofsets
                    Vector3 floatNormalsLast = floatComputeNormalsLast.normalized;

                    // The hexagon is mapped onto the texture around (0.5, 0.5) with radius 0.5.
                    // Every vertex at a corner shares that corner's UV.
                    Hx.Geometry.Vector2 atlasOffset = 0.5f * currentAtlasHexaOffsetFloat;
                    Hx.Geometry.Vector2 uvPositionOfNeighbourVertex = centerUvInWorldMap + atlasOffset;

                    var vertexMaxHeight = new Vector3(visitedVertexPos2DFloat.X, vertexHeight, visitedVertexPos2DFloat.Y) + positionOffset;             // every visited vertex(aka the 6 neighbours)
                    // Each corner block holds, in order: top with an up normal, top with the
                    // next-edge normal, top with the previous-edge normal, bottom with the
                    // next-edge normal, and bottom with the previous-edge normal. Duplicating the
                    // corner gives the flat top and each wall its own normals.
                    var vertexMinHeight = new Vector3(visitedVertexPos2DFloat.X, vertexMinimumHeight, visitedVertexPos2DFloat.Y) + positionOffset;   // visited vertex also but with the lowest height of our hexagon

                    // add them all in the vertices array for the algorithm and the mesh
                    this.vertices.Add(vertexMaxHeight);
                    normals.Add(normal);
                    this.vertices.Add(vertexMaxHeight);
                    normals.Add(floatNormalsNext);
                    this.vertices.Add(vertexMaxHeight);
                    normals.Add(floatNormalsLast);  // these of the visited vertex with max height

                    this.vertices.Add(vertexMinHeight);
                    normals.Add(floatNormalsNext);
                    this.vertices.Add(vertexMinHeight);
                    normals.Add(floatNormalsLast);  // and those of the visited vertex with min height

                    for (int i = 0; i < 5; i++)
                    {
                        uv.Add(new Vector2(uvPositionOfNeighbourVertex.X, uvPositionOfNeighbourVertex.Y));
                        colors.Add(color);
                    }

                    // Corner blocks start at vertexIndex + 1. For direction 5 the next corner
                    // wraps to block 0, which closes the fan at vertexIndex + 1.
                    int neighbour1 = vertexIndex + 1 + (direction) * 5;                   // 5 vertices per direction after the middle one, so we add 1 for the first offset and then the different directions summed up
                    int neighbour2 = vertexIndex + 1 + ((direction + 1) % 6) * 5;

                    // Top fan triangle from the centre to this corner and the next one, built from
                    // the up-normal vertices.
                    this.indices.Add(vertexIndex);
                    this.indices.Add(neighbour2);
                    this.indices.Add(neighbour1);

                    // The wall between corner d and corner d+1 uses the top and bottom next-edge
                    // vertices of d (+1, +3) and the top and bottom previous-edge vertices of d+1
                    // (+2, +4). Both sides were computed from the same edge, so the whole wall
                    // shares one normal.
                    this.indices.Add(neighbour1 + 1);   // vertices with max height should be below the ones with the min height so we add them in an own intervall
                    this.indices.Add(neighbour2 + 4);   // we create us a cube with these coordinates so we can later fill the space between this one and the next hexagon for a cliff effect
                    this.indices.Add(neighbour1 + 3);

                    this.indices.Add(neighbour1 + 1);
                    this.indices.Add(neighbour2 + 2);
                    this.indices.Add(neighbour2 + 4);

                    // Water corners carry no per-edge duplicates, so the water hexagon is just a
                    // centre plus 6 corners.
                    if (vertexHeight < waterHeight)
                    {
                        var waterVertexMinHeight = new Vector3(visitedVertexPos2DFloat.X, waterHeight,
                            visitedVertexPos2DFloat.Y) + positionOffset;
                        this.waterVertices.Add(waterVertexMinHeight);
                        waterUvs.Add(uvPositionOfVertex);
                        

                        // Water corners follow the centre directly, so corner d is
                        // waterVertexIndex + 1 + d. Direction 5 wraps its next corner back to + 1.
                        this.waterIndices.Add(waterVertexIndex);
                        this.waterIndices.Add(waterVertexIndex + 1 + (direction + 1) % 6);
                        this.waterIndices.Add(waterVertexIndex + 1 + (direction));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Creates the shared tables and lists once, creates this instance's lists once, and then
    /// empties all of them. Every rebuild therefore starts from zero counts, which the index math
    /// in FillGeometry relies on.
    /// </summary>
    private void InitCacheIFN()
    {
        if (normals == null)
        {
            normals = new List<Vector3>();
            uv = new List<Vector2>();
            waterUvs = new List<Vector2>();
            colors = new List<Color32>();
            // Corner offsets are listed in order around the hexagon, so (direction + 1) % 6 is
            // always the adjacent corner.
            extendedPosOffset = new[] // aka neighbours
                                            {
                    new Int2(1, -1),
                    new Int2(1, 0),             //  \ /
                    new Int2(0, 1),             // - X -
                    new Int2(-1, 1),            //  / \
                    new Int2(-1, 0),            //
                    new Int2(0, -1)
                };
            // Offsets are (row, column) pairs. The German labels name the side of the hexagon each
            // one reaches.
            hexOffsetEven = new[]
                                 {
                    new Int2(0, 1),             // rechts
                    new Int2(1, 0),             // OBEN RECHTS
                    new Int2(1, -1),            // OBEN LINKS
                    new Int2(0, -1),            // Links
                    new Int2(-1, -1),           // Unten LINKS
                    new Int2(-1, 0)             // Unten rechts
                };
            // For odd rows, the diagonal neighbours sit one column further right than they do for
            // even rows.
            hexOffsetOdd = new[]
                                {
                    new Int2(0, 1),         // rechts
                    new Int2(1, 1),         // OBEN RECHTS
                    new Int2(1, 0),         // OBEN LINKS
                    new Int2(0, -1),        // Links
                    new Int2(-1, 0),        // Unten LINKS
                    new Int2(-1, 1)         // Unten rechts
                };
        }

        // Per-instance lists survive between rebuilds and are only cleared, which keeps their
        // capacity.
        if (vertices == null)
        {
            this.vertices = new List<Vector3>();
            this.indices = new List<Int32>();
            this.waterVertices = new List<Vector3>();
            this.waterIndices = new List<Int32>();
        }

        // Clearing happens at every call, including the first, so stale geometry never carries
        // over into a rebuild.
        this.vertices.Clear();
        this.waterVertices.Clear();
        this.indices.Clear();
        this.waterIndices.Clear();
        normals.Clear();
        uv.Clear();
        colors.Clear();
        waterUvs.Clear();
    }

    /// <summary>
    /// Depth-first flood fill over connected inland water cells. It returns the highest value of
    /// height + 1 found in the connected area, floored by minHeight. Non-water neighbours are
    /// marked so each is examined once per fill. The caller must raise markedHexaValue before the
    /// first call.
    /// </summary>
    private int FindWaterHeightOfInLandWater_MarkHexagon(WorldPosition worldPosition, int minHeight, DefaultWorldViewTechnique defaultWorldViewTechnique)
    {
        //optimize with marked hexas list
        if (markedHexas == null || markedHexas.Length != terrainTypeMap.Width * terrainTypeMap.Height)
        {
            // The buffer is sized to the terrain map. Reallocating it zeroes every mark, and the
            // counter has already moved past zero.
            markedHexas = new int[terrainTypeMap.Width * terrainTypeMap.Height];
        }

        // Marking before recursing stops the neighbours from walking back into this cell.
        markedHexas[worldPosition.Column + worldPosition.Row * terrainTypeMap.Width] = markedHexaValue;

        sbyte currentHeight = WorldPositionExtension.GetValue(this.heightMap, worldPosition);
        // The sum is computed as an int, so a height of 127 gives 128 without wrapping.
        int currentMinHeight =  Math.Max(currentHeight+1, minHeight);

        Int2[] hexOffset = worldPosition.Row%2 != 0 ? hexOffsetOdd : hexOffsetEven;
        for (int i = 0; i < 6; i++)
        {
            var p = new WorldPosition(worldPosition.Row + hexOffset[i].X, worldPosition.Column + hexOffset[i].Y);
            if (p.Column >= heightMap.Width)
            {
                p.Column -= (short)heightMap.Width;
                Diagnostics.Assert(p.Column >= 0);
            }
            else if (p.Column < 0)
            {
                p.Column += (short)heightMap.Width;
                Diagnostics.Assert(p.Column < heightMap.Width);
            }
            Diagnostics.Assert(p.Column >= 0);
            Diagnostics.Assert(p.Column < heightMap.Width);
            // Already-marked cells are skipped, which bounds the recursion to one visit per cell
            // in each fill.
            if (p.Row >= 0 && p.Row < heightMap.Height && markedHexas[p.Column + p.Row * terrainTypeMap.Width] != markedHexaValue)
            {
                byte surroundGeometryIndex = WorldPositionExtension.GetValue(this.terrainTypeMap, p);
                var terrainTypeGraphicData =
                    defaultWorldViewTechnique.HxTechniqueGraphicData.GetOneTerrainTypeGraphicDataFromGeometryIndex(
                        surroundGeometryIndex);
                if (terrainTypeGraphicData.Category == HxTechniqueGraphicData.OneTerrainTypeGraphicData.TerrainTypeCategory.InlandWater)
                {
                    // The original minHeight is passed on, not the running maximum. Neighbours
                    // return their own maxima, and these are merged here.
                    int neighborMinHeight = FindWaterHeightOfInLandWater_MarkHexagon(p, minHeight, defaultWorldViewTechnique);
                    currentMinHeight = Math.Max(currentMinHeight, neighborMinHeight);
                }
                else
                {
                    // Land cells are marked so other water cells in the same fill do not look them
                    // up again.
                    markedHexas[p.Column + p.Row * terrainTypeMap.Width] = markedHexaValue;

                }
            }
        }

       // The caller turns this level count into a water height by multiplying by heightPerLevel
       // and subtracting half a level.
       return currentMinHeight;
    }
#endregion

}
