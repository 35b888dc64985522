/*
 * Turns the world height map into cliff walls for one editor world patch. Initialize caches the
 * height map, the terrain-type map and the per-level height. RegenerateCliffs then walks every
 * hexagon of the patch and checks its six neighbours, with columns wrapping around the map width.
 * Wherever a neighbour stands at least two levels higher, it hands the shared edge and the height
 * difference to SpawnCliff. Static direction tables, built on the first regeneration, pair each
 * neighbour direction with the two corners bounding the edge that faces it.
 */
using Cyrotor;
using Cyrotor.Utilities.Maps;
using UnityEngine;

public class EditorCliffAndRidgePatchRenderer : AbstractCliffAndRidgePatchRenderer
{
    public EditorCliffAndRidgePatchRenderer()
        : base(0uL)
    {
    }

    public override void Initialize(WorldPatch parent, WorldViewTechnique technique)
    {
        // InitMaps reads the inherited WorldViewTechnique property as well as the technique
        // argument, so the call is kept after the base initialization.
        base.Initialize(parent, technique);
        InitMaps(technique);
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1407:ArithmeticExpressionsMustDeclarePrecedence", Justification = "Trop de math ici.")]
    protected override void RegenerateCliffs(
        DefaultWorldViewTechnique defaultWorldViewTechnique,
        ref InstanciedMeshBlock meshBlock,
        ref InstanciedMeshBlock meshBlock2D)
    {
        // Must run before the loop, because the offset tables are static and stay null until the
        // first call.
        InitStaticCacheIFN();
        Hx.Geometry.Vector2 axeX = new Hx.Geometry.Vector2(0.8660254f, 0.5f);
        Hx.Geometry.Vector2 axeY = new Hx.Geometry.Vector2(0.0f, 1.0f);
        Hx.Geometry.Vector2 offset = new Hx.Geometry.Vector2(axeX.X, 1.0f);
        int upperHexaColumn = this.WorldPatch.UpperHexaColumn;
        int upperHexaRow = this.WorldPatch.UpperHexaRow;
        for (int localRow = 0; localRow < this.WorldPatch.RowHexaCount; ++localRow)
        {
            for (int localCol = 0; localCol < this.WorldPatch.ColumnHexaCount; ++localCol)
            {
                var worldPos = new WorldPosition(localRow + upperHexaRow, localCol + upperHexaColumn);
                int rowModulo = worldPos.Row % 2;
                sbyte terrainAltitude = this.heightMap.GetValue(worldPos);
                float tileAltitude = terrainAltitude * this.heightPerLevel;
                byte terrainType = this.terrainTypeMap.GetValue(worldPos);
                // Corner lattice coordinates of the hexagon: for row 3, column 4 the row is odd,
                // so the result is (2*4+1, 3*1-4+1) = (9, 0). Adding a corner offset and mapping
                // through axeX, axeY and offset gives that corner's ground position.
                Hx.Geometry.Int2 extendedPosition = new Hx.Geometry.Int2(2 * worldPos.Column + rowModulo, 3 * (worldPos.Row / 2) - worldPos.Column + rowModulo);
                // Odd and even rows use different neighbour tables because the rows are shifted
                // against each other. Direction indexes must match those of extendedPosOffset,
                // since the edge facing direction d runs from corner d to corner d+1.
                Hx.Geometry.Int2[] hexOffset = (rowModulo != 0) ? hexOffsetOdd : hexOffsetEven;
                for (int direction = 0; direction < 6; ++direction)
                {
                    // Coordonnees à la frontière.
                    WorldPosition neighbourTile = new WorldPosition(worldPos.Row + hexOffset[direction].X, worldPos.Column + hexOffset[direction].Y);
                    // On gère le tore.
                    if (neighbourTile.Column >= heightMap.Width)
                    {
                        // Columns wrap: with a width of 80, column 80 becomes 0 and column -1
                        // becomes 79. Rows do not wrap, so a neighbour above the first row or
                        // below the last is skipped.
                        neighbourTile.Column -= (short)heightMap.Width;
                        Cyrotor.Diagnostics.Assert(neighbourTile.Column >= 0);
                    }
                    else if (neighbourTile.Column < 0)
                    {
                        neighbourTile.Column += (short)heightMap.Width;
                        Cyrotor.Diagnostics.Assert(neighbourTile.Column < heightMap.Width);
                    }
                    Cyrotor.Diagnostics.Assert(neighbourTile.Column >= 0);
                    Cyrotor.Diagnostics.Assert(neighbourTile.Column < heightMap.Width);
                    if ((neighbourTile.Row >= 0) && (neighbourTile.Row < heightMap.Height))
                    {
                        // Only the lower tile of a pair spawns the cliff. With altitudes 3 and 5,
                        // the tile at 3 spawns a wall of 2 * heightPerLevel, while the tile at 5
                        // sees a lower neighbour and spawns nothing. A difference of exactly one
                        // level never spawns a cliff.
                        sbyte neighbourTerrainAltitude = this.heightMap.GetValue(neighbourTile);
                        // Delta d'altitude d'un niveau, on ignore.
                        if (neighbourTerrainAltitude >= terrainAltitude + 2)
                        {
                            float neighbourTileAltitude = neighbourTerrainAltitude * this.heightPerLevel;
                            Hx.Geometry.Int2 startOffsetExtendedPosition = extendedPosOffset[direction];
                            Hx.Geometry.Int2 endOffsetExtendedPosition = extendedPosOffset[(direction + 1) % 6];
                            Hx.Geometry.Int2 startCorner = extendedPosition + startOffsetExtendedPosition;
                            Hx.Geometry.Int2 endCorner = extendedPosition + endOffsetExtendedPosition;
                            // For direction 0 at extended position (9, 0), the start corner is
                            // (10, -1), giving 10*axeX - axeY + offset = (9.526, 5.0) before the
                            // altitude is added as Y.
                            Hx.Geometry.Vector2 startCornerPos = (startCorner.X * axeX + startCorner.Y * axeY) + offset;
                            Hx.Geometry.Vector2 endCornerPos = (endCorner.X * axeX + endCorner.Y * axeY) + offset;
                            var startCornerPosVector3 = new Vector3(startCornerPos.X, tileAltitude, startCornerPos.Y);
                            var endCornerPosVector3 = new Vector3(endCornerPos.X, tileAltitude, endCornerPos.Y);
                            this.SpawnCliff(defaultWorldViewTechnique, ref meshBlock, ref meshBlock2D, endCornerPosVector3, startCornerPosVector3, neighbourTileAltitude - tileAltitude, terrainType);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Crée des données statiques en cache.
    /// </summary>
    private static void InitStaticCacheIFN()
    {
        // The three tables are assigned together under this one null check, so a non-null
        // extendedPosOffset means the other two exist as well.
        if (extendedPosOffset == null)
        {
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
    }

    /// <summary>
    /// Initialise les tables du Renderer à partir de la technique de vue en cours d'utilisation.
    /// </summary>
    /// <param name="technique">La technique concernee.</param>
    private void InitMaps(WorldViewTechnique technique)
    {
        // The technique must be a DefaultWorldViewTechnique, because the per-level height comes
        // from its world data.
        DefaultWorldViewTechnique dwvt = technique as DefaultWorldViewTechnique;

        Cyrotor.Diagnostics.Assert(dwvt != null);
        // The as casts give null if a map has another element type, so the lookups rely on the
        // atlas storing heights as sbyte and terrain types as byte.
        this.heightMap = this.WorldViewTechnique.WorldController.WorldAtlas.GetMap(WorldAtlas.Maps.Height) as GridMap<sbyte>;
        this.heightPerLevel = dwvt.WorldData.GenerationDatas.HeightPerLevel;
        this.terrainTypeMap = technique.WorldController.WorldAtlas.GetMap(WorldAtlas.Maps.Terrain) as GridMap<byte>;
    }

    /// <summary>
    /// La table d'altitudes du monde en cours.
    /// </summary>
    private GridMap<sbyte> heightMap;

    private GridMap<byte> terrainTypeMap;

    private float heightPerLevel;

    /// <summary>
    /// Corner offsets in extended coordinates, indexed by the same six directions as the neighbour
    /// tables; static and shared by all instances.
    /// </summary>
    private static Hx.Geometry.Int2[] extendedPosOffset;
    private static Hx.Geometry.Int2[] hexOffsetEven;
    private static Hx.Geometry.Int2[] hexOffsetOdd;

}
