/*
 * Draws the borders between regions for one editor world patch as a single mesh. OnRegenerate
 * loads the region and height maps on its first run and visits every hexagon of the patch. For
 * each valid neighbour whose region differs, it appends a four-vertex strip along the shared edge
 * into static buffers shared by all instances. At the end these buffers are copied into a
 * primitive, which is created on the first non-empty result and reused afterwards. The primitive
 * is deleted when no border remains or when Clear runs.
 */
using Cyrotor;
using Cyrotor.Utilities.Maps;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

public class EditorRegionPatchRenderer : AbstractRegionPatchRenderer
{
    public EditorRegionPatchRenderer()
        : base(3072u)
    {
    }
    
    public override void Clear()
    {
        // Deleting the primitive and dropping the reference makes the next non-empty regeneration
        // create and add a fresh one.
        base.Clear();
        if (this.primitive != null)
        {
            this.DeletePrimitive(this.primitive);
            this.primitive = null;
        }
    }
    
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1407:ArithmeticExpressionsMustDeclarePrecedence", Justification = "Trop de math ici.")]
    protected override System.Collections.IEnumerator OnRegenerate()
    {
        Cyrotor.Diagnostics.Assert(this.WorldViewTechnique != null);
        Cyrotor.Diagnostics.Assert(this.WorldViewTechnique.WorldController != null);
        var worldController = this.WorldViewTechnique.WorldController;
        var dwvt = this.WorldViewTechnique as DefaultWorldViewTechnique;
        // The maps and per-level height are fetched once, keyed on regionMap alone. dwvt is read
        // here without a null check, so the technique is expected to be a
        // DefaultWorldViewTechnique.
        if (this.regionMap == null)
        {
            this.regionMap = worldController.WorldAtlas.GetMap(WorldAtlas.Maps.Regions) as GridMap<short>;
            this.heightMap = this.WorldViewTechnique.WorldController.WorldAtlas.GetMap(WorldAtlas.Maps.Height) as GridMap<sbyte>;
            this.heightPerLevel = dwvt.WorldData.GenerationDatas.HeightPerLevel;
        }

        Hx.Geometry.Vector2 axeX = new Hx.Geometry.Vector2(0.8660254f, 0.5f);
        Hx.Geometry.Vector2 axeY = new Hx.Geometry.Vector2(0.0f, 1.0f);
        Hx.Geometry.Vector2 offset = new Hx.Geometry.Vector2(axeX.X, 1.0f);
        // Nécessaire pour échapper aux coordonnées absolues de Unity. Pas d'idée d'où vient ce X et ce Z...
        Hx.Geometry.Vector2 worldPatchCHG = new Hx.Geometry.Vector2(this.OffsetX, this.OffsetZ);
        // Empties the shared buffers left over from the previous run before anything is appended.
        InitStaticCacheIFN();

        for (int localRow = 0; localRow < this.WorldPatch.RowHexaCount; localRow++)
        {
            int globalRow = localRow + this.WorldPatch.UpperHexaRow;

            for (int localCol = 0; localCol < this.WorldPatch.ColumnHexaCount; localCol++)
            {
                int globalCol = localCol + this.WorldPatch.UpperHexaColumn;
                var worldPosition = new WorldPosition(globalRow, globalCol);
                var regionIndex = this.regionMap.GetValue(worldPosition);
                // On n'a que 8bits de palette par pixel donc il faut ignorer les MSb qui seront interprétées comme une boucle. 1111_1111 ça n'existe pas.
                byte regionIndexByte = (byte)System.Math.Max(0, System.Math.Min(255, (int)regionIndex));
                float altitude = this.heightMap.GetValue(worldPosition) * this.heightPerLevel;
                int rowModulo = worldPosition.Row % 2;
                // Corner lattice coordinates: row 2, column 5 is an even row, giving (2*5+0,
                // 3*1-5+0) = (10, -2).
                Hx.Geometry.Int2 extendedPosition = new Hx.Geometry.Int2(2 * worldPosition.Column + rowModulo, 3 * (worldPosition.Row / 2) - worldPosition.Column + rowModulo);
                for (int direction = 0; direction < 6; ++direction)
                {

                        WorldPosition neighbourTile = this.GetNeighbourTile(worldPosition, direction);
                        if (neighbourTile.IsValid)
                        {
                            Cyrotor.Diagnostics.Assert(neighbourTile.Column >= 0);
                            Cyrotor.Diagnostics.Assert(neighbourTile.Column < this.regionMap.Width);
                            short neighbourRegionIndex = this.regionMap.GetValue(neighbourTile);
                            // The test is symmetric. When both tiles lie in this patch, the border
                            // is emitted twice, once from each side, with the two region bytes
                            // swapped between blue and alpha.
                            if (neighbourRegionIndex != regionIndex)
                            {
                                float neighbourAltitude = this.heightMap.GetValue(neighbourTile) * this.heightPerLevel;
                                // On n'a que 8bits de palette par pixel donc il faut ignorer les MSb qui seront interprétées comme une boucle. 1111_1111 ça n'existe pas.
                                byte neighbourRegionIndexByte = (byte)System.Math.Max(0, System.Math.Min(255, (int)neighbourRegionIndex));

                                WorldPosition nextNeighbourTile = this.GetNeighbourTile(worldPosition, (direction + 1) % 6);
                                // Adding 5 modulo 6 gives the previous direction without going
                                // negative: direction 0 yields 5.
                                WorldPosition previousNeighbourTile = this.GetNeighbourTile(worldPosition, (direction + 5) % 6);

                                var nextNeighbourTileIsDifferent = nextNeighbourTile.IsValid && !(this.regionMap.GetValue(nextNeighbourTile) == regionIndex);
                                var previousNeighbourTileIsDifferent = previousNeighbourTile.IsValid && !(this.regionMap.GetValue(previousNeighbourTile) == regionIndex);

                                // The strip takes the higher of the two altitudes: tiles at 2 and
                                // 4 levels put both corners at 4 * heightPerLevel.
                                float lineAltitude = System.Math.Max(neighbourAltitude, altitude);
                                Hx.Geometry.Int2 startOffsetExtendedPosition = extendedPosOffset[direction];
                                Hx.Geometry.Int2 endOffsetExtendedPosition = extendedPosOffset[(direction + 1) % 6];
                                Hx.Geometry.Int2 startCorner = extendedPosition + startOffsetExtendedPosition;
                                Hx.Geometry.Int2 endCorner = extendedPosition + endOffsetExtendedPosition;
                                Hx.Geometry.Vector2 startCornerPos = startCorner.X * axeX + startCorner.Y * axeY + offset - worldPatchCHG;
                                Hx.Geometry.Vector2 endCornerPos = endCorner.X * axeX + endCorner.Y * axeY + offset - worldPatchCHG;
                                
                                Hx.Geometry.Int2 nextExtendedDirection = extendedPosOffset[(direction + 2) % 6] - extendedPosOffset[(direction + 1) % 6];
                                // For direction 0, previous is corner 5 minus corner 0 =
                                // (0,-1)-(1,-1) = (-1,0), pointing from the start corner along the
                                // adjacent edge. Next is corner 2 minus corner 1 = (0,1)-(1,0) =
                                // (-1,1), pointing from the end corner along its adjacent edge.
                                Hx.Geometry.Int2 previousExtendedDirection = extendedPosOffset[(direction + 5) % 6] - extendedPosOffset[direction];

                                var nextDirection = (nextExtendedDirection.X * axeX + nextExtendedDirection.Y * axeY).Normalized();
                                var previousDirection = (previousExtendedDirection.X * axeX + previousExtendedDirection.Y * axeY).Normalized();

                                // These directions run from the hexagon centre to each corner;
                                // direction 0's start offset (1,-1) maps to axeX - axeY = (0.866,
                                // -0.5).
                                var centerToStartDirection = (startOffsetExtendedPosition.X * axeX + startOffsetExtendedPosition.Y * axeY).Normalized();
                                var centerToEndDirection = (endOffsetExtendedPosition.X * axeX + endOffsetExtendedPosition.Y * axeY).Normalized();

                                Vector3 unityStartCornerPos = new Vector3(startCornerPos.X, lineAltitude, startCornerPos.Y);
                                Vector3 unityEndCornerPos = new Vector3(endCornerPos.X, lineAltitude, endCornerPos.Y);

                                // At each end, the choice is made on its own. If the neighbour on
                                // that side also lies in another region, the direction is negated
                                // to point from the corner toward the centre; otherwise it follows
                                // the adjacent edge.
                                Hx.Geometry.Vector2 hxStartOrthoDirection = previousNeighbourTileIsDifferent ? -centerToStartDirection : previousDirection;
                                Hx.Geometry.Vector2 hxEndOrthoDirection = nextNeighbourTileIsDifferent ? -centerToEndDirection : nextDirection;

                                Vector2 startOrthoDirection = new Vector2(hxStartOrthoDirection.X, hxStartOrthoDirection.Y);
                                Vector2 endOrthoDirection = new Vector2(hxEndOrthoDirection.X, hxEndOrthoDirection.Y);

                                // Vertices 0 and 1 share the start position, and 2 and 3 share the
                                // end position, so the strip has no area as stored. Green 0 or 255
                                // tells the two copies of each corner apart, and the uv carries
                                // the direction. Red is fixed at 127, blue holds this tile's
                                // region byte and alpha the neighbour's.
                                int startVertexIndex = vertices.Count;
                                vertices.Add(unityStartCornerPos);
                                uvs.Add(startOrthoDirection);
                                color32s.Add(new Color32(127, 0, regionIndexByte, neighbourRegionIndexByte));
                                vertices.Add(unityStartCornerPos);
                                uvs.Add(startOrthoDirection);
                                color32s.Add(new Color32(127, 255, regionIndexByte, neighbourRegionIndexByte));
                                vertices.Add(unityEndCornerPos);
                                uvs.Add(endOrthoDirection);
                                color32s.Add(new Color32(127, 0, regionIndexByte, neighbourRegionIndexByte));
                                vertices.Add(unityEndCornerPos);
                                uvs.Add(endOrthoDirection);
                                color32s.Add(new Color32(127, 255, regionIndexByte, neighbourRegionIndexByte));

                                // Indices are relative to startVertexIndex because every border
                                // edge of the patch appends to the same buffers; the fifth edge
                                // emitted starts at vertex 16.
                                indices.Add(startVertexIndex);
                                indices.Add(startVertexIndex + 2);
                                indices.Add(startVertexIndex + 3);

                                indices.Add(startVertexIndex);
                                indices.Add(startVertexIndex + 3);
                                indices.Add(startVertexIndex + 1);
                            }
                        }
                }
            }
        }        

        if (vertices.Count > 0)
        {
            bool addPrimitive = false;
            if (this.primitive == null)
            {
                // The primitive is created once and reused; addPrimitive makes AddPrimitive run
                // only for a newly created primitive, not on every regeneration.
                this.primitive = new Primitive(PrimitiveLayerMask.RegionLine, UnityGraphicObjectPool.Singleton.GetOrCreateMesh(PrimitiveLayerMask.RegionLine), false);
                this.primitive.CastShadows = false;
                this.primitive.ReceiveShadows = false;
                this.primitive.PrimitiveMaterial = Resources.Load(regionLineMatPath, typeof(Material)) as Material;
                this.primitive.NotClearable = true;
                addPrimitive = true;
            }
            
            // Unity's Mesh checks triangle indices against its current vertex count. When the mesh
            // grows, the vertices go in first; when it shrinks or keeps its size, the triangles go
            // in first. The other order would leave indices pointing past the vertex array midway
            // through the update.
            if (vertices.Count > this.primitive.PrimitiveMesh.vertexCount)
            {
                this.primitive.PrimitiveMesh.vertices = vertices.ToArray();
                this.primitive.PrimitiveMesh.uv = uvs.ToArray();
                this.primitive.PrimitiveMesh.colors32 = color32s.ToArray();
                this.primitive.PrimitiveMesh.triangles = indices.ToArray();
            }
            else
            {
                this.primitive.PrimitiveMesh.triangles = indices.ToArray();
                this.primitive.PrimitiveMesh.vertices = vertices.ToArray();
                this.primitive.PrimitiveMesh.uv = uvs.ToArray();
                this.primitive.PrimitiveMesh.colors32 = color32s.ToArray();
            }
            this.primitive.PrimitiveMesh.RecalculateBounds();

            if (addPrimitive)
            {
                this.AddPrimitive(this.primitive);
            } 
        }
        else if (this.primitive != null)
        {
            // With no border left, the primitive is deleted and forgotten, so a later non-empty
            // run creates it again.
            this.DeletePrimitive(this.primitive);
            this.primitive = null;
        }

        this.AddRegionNamesIFN(dwvt);

        // The only yield comes after all the work, so the whole rebuild, including filling and
        // emptying the shared buffers, happens in the coroutine's first step.
        yield return null;
    }

    private static void InitStaticCacheIFN()
    {
        if (extendedPosOffset == null)
        {
            vertices = new List<Vector3>();
            uvs = new List<Vector2>();
            color32s = new List<Color32>();
            indices = new List<int>();

            // Le carré d'une hexa pour les coordonnées étendues, les diagonales ayant les valeurs 2.
            extendedPosOffset = new Hx.Geometry.Int2[6] {
                new Hx.Geometry.Int2( 1, -1),
                new Hx.Geometry.Int2( 1,  0),
                new Hx.Geometry.Int2( 0,  1),
                new Hx.Geometry.Int2(-1,  1),
                new Hx.Geometry.Int2(-1,  0),
                new Hx.Geometry.Int2( 0, -1)
                };

            // Directions dans le cas d'une ligne paire.
            hexOffsetEven = new Hx.Geometry.Int2[6] {
                new Hx.Geometry.Int2( 0,  1),
                new Hx.Geometry.Int2( 1,  0),
                new Hx.Geometry.Int2( 1, -1),
                new Hx.Geometry.Int2( 0, -1),
                new Hx.Geometry.Int2(-1, -1),
                new Hx.Geometry.Int2(-1,  0)
                };

            // Directions dans le cas d'une ligne impaire.
            hexOffsetOdd = new Hx.Geometry.Int2[6] {
                new Hx.Geometry.Int2( 0,  1),
                new Hx.Geometry.Int2( 1,  1),
                new Hx.Geometry.Int2( 1,  0),
                new Hx.Geometry.Int2( 0, -1),
                new Hx.Geometry.Int2(-1,  0),
                new Hx.Geometry.Int2(-1,  1)
                };
        }
        vertices.Clear();
        uvs.Clear();
        color32s.Clear();
        indices.Clear();
    }

    private WorldPosition GetNeighbourTile(WorldPosition worldPosition, int direction)
    {
        // Row parity picks the table, as in the cliff loop. Columns wrap, so with width 80 column
        // -1 becomes 79. Rows above the first or below the last return WorldPosition.Invalid.
        Hx.Geometry.Int2[] hexOffset = ((worldPosition.Row % 2) != 0) ? hexOffsetOdd : hexOffsetEven;

        WorldPosition neighbourTile = new WorldPosition(worldPosition.Row + hexOffset[direction].X, worldPosition.Column + hexOffset[direction].Y);
        // On gère le tore.
        if (neighbourTile.Column >= this.regionMap.Width)
        {
            neighbourTile.Column -= (short)this.regionMap.Width;
            Cyrotor.Diagnostics.Assert(neighbourTile.Column >= 0);
        }
        else if (neighbourTile.Column < 0)
        {
            neighbourTile.Column += (short)this.regionMap.Width;
            Cyrotor.Diagnostics.Assert(neighbourTile.Column < this.regionMap.Width);
        }
        Cyrotor.Diagnostics.Assert(neighbourTile.Column >= 0);
        Cyrotor.Diagnostics.Assert(neighbourTile.Column < this.regionMap.Width);

        if ((neighbourTile.Row >= 0) && (neighbourTile.Row < this.regionMap.Height))
        {
            return neighbourTile;
        }

        return WorldPosition.Invalid;
    }

    /// <summary>
    /// Region ids per tile; this map also supplies the width and height that GetNeighbourTile uses
    /// for wrapping and bounds.
    /// </summary>
    private GridMap<short> regionMap;

    private GridMap<sbyte> heightMap;

    private float heightPerLevel;

    private Primitive primitive;

    /// <summary>
    /// Resources.Load path of the line material, loaded each time the primitive is created.
    /// </summary>
    private static string regionLineMatPath = "Materials/Environment/Terrain/Hx/RegionLineMat";

    /// <summary>
    /// Les décalages des coins d'un hexagone en coordonnées étendues.
    /// </summary>
    private static Hx.Geometry.Int2[] extendedPosOffset;

    private static Hx.Geometry.Int2[] hexOffsetEven;
    private static Hx.Geometry.Int2[] hexOffsetOdd;

    /// <summary>
    /// Static buffers shared by every instance of this renderer. They are created with the offset
    /// tables, cleared at the start of each run and copied into the mesh with ToArray.
    /// </summary>
    private static List<Vector3> vertices;

    private static List<Vector2> uvs;
    private static List<Color32> color32s;

    private static List<int> indices;
}
