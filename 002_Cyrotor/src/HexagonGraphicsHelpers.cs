/*
 * Builds Unity meshes for hexagonal world cells. FillMesh makes one flat hexagon per cell, split
 * into six triangles around its center, at the altitude the positioning service gives for that
 * cell. FillMeshBoundary draws a strip of a given width along the outline of a set of cells. Both
 * methods map each cell's row and column to a point of a skewed lattice, wrapping columns around a
 * reference column. Both build geometry in static lists that InitIFN creates once and
 * InitGeometryCacheIFN empties at the start of each call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Utilities.Maps;
using Cyrotor.WorldGenerator;
using Hx.Geometry;
using static Hx.Geometry.WorldMeshes;
using UnityEngine;
using Mesh = UnityEngine.Mesh;
using Vector2 = Hx.Geometry.Vector2;
using Vector3 = UnityEngine.Vector3;

public class HexagonGraphicsHelpers {
    /// <summary>
    /// Fill mesh with world position asked.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1407:ArithmeticExpressionsMustDeclarePrecedence", Justification = "Trop de math ici.")]
    public static void FillMesh(Mesh mesh, World world, WorldPatch patchParent, List<WorldPosition> worldArea, Vector3 positionOffset, IGlobalPositionningService globalPositionningService) {
        // With no patch or positioning service the method returns before touching the mesh, so the
        // mesh keeps its previous geometry.
        if (patchParent == null ||
            globalPositionningService == null) {
            return;
        }

        InitIFN();
        InitGeometryCacheIFN();

        GridMap<sbyte> gridmapHeight = world.Atlas.GetMap(WorldAtlas.Maps.Height) as GridMap<sbyte>;
        Diagnostics.Assert(gridmapHeight != null);

        // Constants
        int columns = world.WorldParameters.Columns;
        // Wrapping example with 80 columns: halfColumns is 40, so for a patch at column 2 a cell
        // at column 78 (76 apart) is treated as column -2. The hexagons then stay next to the
        // patch instead of jumping across the map.
        int halfColumns = columns / 2;
        WorldPosition patchReference = new WorldPosition(patchParent.UpperHexaRow, patchParent.UpperHexaColumn);
        // axisForward and axisUp are the lattice axes in the XZ plane: lattice point (X, Y) maps
        // to X * axisForward + Y * axisUp, shifted by patchOffset.
        Vector2 axisForward = new Vector2(HexConstants.kHalfSqrt3, 0.5f);
        Vector2 axisUp = new Vector2(0, 1);
        Vector2 patchOffset = new Vector2(HexConstants.kHalfSqrt3, 1);

        for (int i = 0; i < worldArea.Count; i++) {
            WorldPosition worldPosition = worldArea[i];
            if (!WorldPosition.GetValidPosition(worldPosition, world.WorldParameters).IsValid) {
                continue;
            }

            int rowOdd = worldPosition.Row % 2;
            int wrapedColumn = worldPosition.Column;
            if (wrapedColumn - patchReference.Column > halfColumns) {
                wrapedColumn -= columns;
            } else if (patchReference.Column - wrapedColumn > halfColumns) {
                wrapedColumn += columns;
            }

            // All seven vertices of a cell use this one altitude, so each hexagon is flat.
            float altitude = globalPositionningService.GetAltitudeFromAbsoluteWorldPosition(globalPositionningService.GetAbsoluteWorldPosition2D(worldPosition));

            // Cell center in lattice units. Example: row 3, column 5 gives rowOdd 1, X = 2*5 + 1 =
            // 11 and Y = 3*(3/2) - 5 + 1 = -1, where integer division makes 3/2 equal 1.
            Int2 patchPosition = new Int2((2 * wrapedColumn) + rowOdd, (3 * (worldPosition.Row / 2)) - wrapedColumn + rowOdd);

            Vector2 localPosition = (patchPosition.X * axisForward) + (patchPosition.Y * axisUp) + patchOffset;
            Vector2 centerUV = new Vector2(0.5f, 0.5f);
            // Each cell appends 7 vertices (the center, then six corners) and 18 indices. Cells
            // share no vertices, so startIndex is this cell's center.
            int startIndex = vertices.Count;

            Vector3 centerVertex = new Vector3(localPosition.X, altitude, localPosition.Y) + positionOffset;
            vertices.Add(centerVertex);
            uv.Add(new UnityEngine.Vector2(centerUV.X, centerUV.Y));
            colors.Add(Color.white);

            // Corner j is the center plus extendedPosOffset[j] in lattice units, and its UV moves
            // half of that offset away from the center UV (0.5, 0.5).
            for (int j = 0; j < 6; j++) {
                Int2 tmpPos = extendedPosOffset[j];
                Int2 tmpRect = patchPosition + tmpPos;
                Vector2 tmpUnit = (tmpPos.X * axisForward) + (tmpPos.Y * axisUp);
                Vector2 tmpLocalPosition = (tmpRect.X * axisForward) + (tmpRect.Y * axisUp) + patchOffset;
                Vector2 tmpUV = centerUV + ((0.5f) * tmpUnit);

                Vector3 cornerVertex = new Vector3(tmpLocalPosition.X, altitude, tmpLocalPosition.Y) + positionOffset;
                vertices.Add(cornerVertex);
                uv.Add(new UnityEngine.Vector2(tmpUV.X, tmpUV.Y));
                colors.Add(Color.white);

                // The triangle is center, corner j+1, corner j. The modulo closes the fan by
                // pairing corner 5 with corner 0, and the order fixes which side faces the normals
                // RecalculateNormals derives.
                indices.Add(startIndex);
                indices.Add(startIndex + 1 + ((j + 1) % 6));
                indices.Add(startIndex + 1 + j);
            }
        }

        // Unity rejects triangles that index past the current vertex array. When the mesh grows
        // the vertices go in first, and when it shrinks the triangles are replaced first.
        if (vertices.Count > mesh.vertexCount) {
            mesh.vertices = vertices.ToArray();
            mesh.uv = uv.ToArray();
            mesh.colors = colors.ToArray();
            mesh.triangles = indices.ToArray();
        } else {
            mesh.triangles = indices.ToArray();
            mesh.vertices = vertices.ToArray();
            mesh.uv = uv.ToArray();
            mesh.colors = colors.ToArray();
        }

        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
    }

    /// <summary>
    /// Bit flags combined into FillMeshBoundary's optionMask. AddCurvilinearAbscissa2D and
    /// AddCurvilinearAbscissa3D must not both be set, as AddGeometryFromPositions asserts.
    /// </summary>
    public enum BoundaryGeometryOption
    {
        Default = 0x0,                      // No option.
        /// <summary>
        /// Stores each point's scaled miter direction in the normal channel instead of an up
        /// vector, and takes precedence over DontAddNormal.
        /// </summary>
        NormalContainCompensatedOrientation = 0x1,
        /// <summary>
        /// Places both side vertices of the strip on the center line, which gives zero-width quads.
        /// </summary>
        PositionAreNotTranslated = 0X2,
        DontAddUV = 0x4,
        DontAddColor = 0x8,
        DontAddNormal = 0x10,

        /// <summary>
        /// Replaces per-quad 0..1 UVs with a V coordinate equal to the running length along the
        /// outline, measured on flat positions before altitude is applied.
        /// </summary>
        AddCurvilinearAbscissa2D = 0x100,
        AddCurvilinearAbscissa3D = 0x10000,
    }

    /// <summary>
    /// Draws a strip of the given width along each outline of worldArea. A cell side is on the
    /// outline when the neighbor across it is invalid or not in the area. meshSubdivision splits
    /// each side into that many quads and must be positive, and referencePosition is the column
    /// reference for wrapping.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1407:ArithmeticExpressionsMustDeclarePrecedence", Justification = "Trop de math ici.")]
    public static void FillMeshBoundary(Mesh mesh, World world, WorldPosition referencePosition, List<WorldPosition> worldArea, float width, int meshSubdivision, Color color, Vector3 positionOffset, IGlobalPositionningService globalPositionningService, int optionMask = (int)BoundaryGeometryOption.Default) {
        Diagnostics.Assert(meshSubdivision > 0);
        Diagnostics.Assert(mesh != null);
        // The working lists are static, so a nested call would clear them mid-build. The flag is
        // cleared again only at the very end.
        Diagnostics.Assert(!checkNoReetrance);
        checkNoReetrance = true;

        InitIFN();

        // Constants
        int columns = world.WorldParameters.Columns;
        int halfColumns = columns / 2;

        positions.Clear();
        firstPassPositions.Clear();
        bisectrix.Clear();
        borderStartEnd.Clear();
        borderStartEndIndex.Clear();
        
        // Compute borders.
        for (int i = 0; i < worldArea.Count; i++) {
            WorldPosition worldPosition = worldArea[i];
            WorldPosition unwrapedpos = worldPosition;

            if (unwrapedpos.IsValid == false) {
                continue;
            }

            int rowOdd = unwrapedpos.Row % 2;
            int wrapedColumn = unwrapedpos.Column;
            if (wrapedColumn - referencePosition.Column > halfColumns) {
                wrapedColumn -= columns;
            } else if (referencePosition.Column - wrapedColumn > halfColumns) {
                wrapedColumn += columns;
            }
            Int2 patchPosition = new Int2((2 * wrapedColumn) + rowOdd, (3 * (unwrapedpos.Row / 2)) - wrapedColumn + rowOdd);
            // Neighbor offsets are (row, column) and depend on row parity. Neighbor j is paired
            // with the side from corner j to corner j+1 in extendedPosOffset order.
            Int2[] offset = rowOdd != 0 ? hexOffsetOdd : hexOffsetEven;

            for (int j = 0; j < 6; j++) {
                WorldPosition tmpPos = new WorldPosition(unwrapedpos.Row + offset[j].X, unwrapedpos.Column + offset[j].Y);
                WorldPosition tmpWrapedPos = WorldPosition.GetValidPosition(tmpPos, world.WorldParameters);
                // Contains compares against the position GetValidPosition returns, so worldArea
                // must hold positions in that same form.
                if (tmpWrapedPos.IsValid == false || worldArea.Contains(tmpWrapedPos) == false) {
                    borderStartEnd.Add(patchPosition + extendedPosOffset[j]);
                    borderStartEnd.Add(patchPosition + extendedPosOffset[(j + 1) % 6]);
                }
            }
        }

        // Greedy chaining: for side i, the first later side that starts where side i ends is
        // swapped into slot i+1. When no side follows, the run from indexStart to i closes and its
        // first and last slots are recorded. Example: a lone cell's six sides are already in
        // order, giving one run (0, 5).
        int indexStart = 0;
        int indexEnd = 0;
        for (int i = 0; (i * 2) < borderStartEnd.Count; i++) {
            Int2 currentEnd = borderStartEnd[(i * 2) + 1];
            for (int j = i + 1; (j * 2) < borderStartEnd.Count; j++) {
                if (borderStartEnd[j * 2] == currentEnd) {
                    Int2 tmp0 = borderStartEnd[(i + 1) * 2];
                    Int2 tmp1 = borderStartEnd[((i + 1) * 2) + 1];
                    borderStartEnd[(i + 1) * 2] = borderStartEnd[j * 2];
                    borderStartEnd[((i + 1) * 2) + 1] = borderStartEnd[(j * 2) + 1];
                    borderStartEnd[j * 2] = tmp0;
                    borderStartEnd[(j * 2) + 1] = tmp1;
                    indexEnd = i + 1;
                    break;
                }
            }
            if (indexEnd != i + 1) {
                Diagnostics.Assert(indexEnd > indexStart);
                borderStartEndIndex.Add(indexStart);
                borderStartEndIndex.Add(indexEnd);
                indexStart = i + 1;
                indexEnd = i + 1;
            }
        }
        if (indexEnd > indexStart) {
            borderStartEndIndex.Add(indexStart);
            borderStartEndIndex.Add(indexEnd);
        }
        
        // Geometry lists are emptied only here, so vertex indices for this call start from zero.
        InitGeometryCacheIFN();

        // Constants
        Vector2 axisForward = new Vector2(HexConstants.kHalfSqrt3, 0.5f);
        Vector2 axisUp = new Vector2(0, 1);
        Vector2 patchOffset = new Vector2(HexConstants.kHalfSqrt3, 1);
        
        int currentIndexEnd = 0;
        // An empty area leaves borderStartEndIndex empty; -1 is used then, and no edge is read.
        int currentIndexEndMax = borderStartEndIndex.Count > 0 ? borderStartEndIndex[(currentIndexEnd * 2) + 1] : -1;
        // Each side contributes only its start corner, because its end is the next side's start.
        // When i passes the current run's last slot, that run is turned into geometry before the
        // new run's first corner is added, so each run is built as its own closed loop.
        for (int i = 0; (i * 2) < borderStartEnd.Count; i++) {
            if (i > currentIndexEndMax) {
                currentIndexEnd++;                              
                Diagnostics.Assert(i == borderStartEndIndex[currentIndexEnd * 2]);
                Diagnostics.Assert(i <= borderStartEndIndex[(currentIndexEnd * 2) + 1]);
                currentIndexEndMax = borderStartEndIndex[(currentIndexEnd * 2) + 1];

                ComputePositionAndBisectrixFromFirstPassPosition(meshSubdivision); // -> compute positions and bisectrix
                AddGeometryFromPositions(globalPositionningService, width, color, positionOffset, optionMask); // -> add to geometry cache
            }
            Int2 patchPosition = borderStartEnd[i * 2];
            Vector2 localPosition = (patchPosition.X * axisForward) + (patchPosition.Y * axisUp);
            localPosition = (patchOffset) + localPosition;
            Diagnostics.Assert(firstPassPositions.Count == 0 || firstPassPositions.Last() != localPosition);
            firstPassPositions.Add(localPosition);
        }
        ComputePositionAndBisectrixFromFirstPassPosition(meshSubdivision);
        AddGeometryFromPositions(globalPositionningService, width, color, positionOffset, optionMask);
        
        Diagnostics.Assert(normals.Count == 0 || normals.Count == vertices.Count);
        Diagnostics.Assert(uv.Count == 0 || uv.Count == vertices.Count);
        Diagnostics.Assert(colors.Count == 0 || colors.Count == vertices.Count);
        // Channels that the option mask leaves empty are handed to the mesh as null.
        Vector3[] tNormals = null;
        UnityEngine.Vector2[] tUv = null;
        Color[] tColor = null;
        if (normals.Count > 0) {
            tNormals = normals.ToArray();
        }
        if (uv.Count > 0) {
            tUv = uv.ToArray();
        }
        if (colors.Count > 0) {
            tColor = colors.ToArray();
        }

        if (vertices.Count > mesh.vertexCount) {
            mesh.vertices = vertices.ToArray();
            mesh.normals = tNormals;
            mesh.uv = tUv;
            mesh.colors = tColor;
            mesh.triangles = indices.ToArray();
        } else {
            mesh.triangles = indices.ToArray();
            mesh.vertices = vertices.ToArray();
            mesh.normals = tNormals;
            mesh.uv = tUv;
            mesh.colors = tColor;
        }

        mesh.RecalculateBounds();

        Diagnostics.Assert(checkNoReetrance);
        checkNoReetrance = false;
    }
    
    /// <summary>
    /// Turns the positions and bisectrix of one closed run into quads appended to the shared
    /// geometry lists. Each point i forms a quad with point i+1, and the last point pairs with the
    /// first.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1407:ArithmeticExpressionsMustDeclarePrecedence", Justification = "Trop de math ici.")]
    private static void AddGeometryFromPositions(IGlobalPositionningService globalPositionningService, float width, Color color, Vector3 positionOffset, int optionMask) {
        Diagnostics.Assert(normals.Count == 0 || normals.Count == vertices.Count);
        Diagnostics.Assert(uv.Count == 0 || uv.Count == vertices.Count);
        Diagnostics.Assert(colors.Count == 0 || colors.Count == vertices.Count);
        Diagnostics.Assert(!((optionMask & (int)BoundaryGeometryOption.AddCurvilinearAbscissa2D) != 0 && (optionMask & (int)BoundaryGeometryOption.AddCurvilinearAbscissa3D) != 0));
        Diagnostics.Assert(positions.Count == bisectrix.Count);

        float w = width;
        bool uvHasBeenSet = false;

        // 2D lengths are taken while every position still has y = 0. The list gets positions.Count
        // + 1 entries, the last one adding the closing segment back to point 0.
        if ((optionMask & (int)BoundaryGeometryOption.AddCurvilinearAbscissa2D) != 0) {
            uvHasBeenSet = true;
            float tmpAbscissa = 0;
            curvilinearAbscissa.Add(tmpAbscissa);
            for(int i = 1; i <= positions.Count; i++) {
                tmpAbscissa += (positions[i % positions.Count] - positions[i - 1]).magnitude;
                curvilinearAbscissa.Add(tmpAbscissa);
            }
        }

        // The service gets 1.5 times the width as its radius argument and writes into tempy, which
        // starts as the current y. Points are passed without positionOffset.
        for (int i = 0; i < positions.Count; i++) {
            Vector3 temp = positions[i];
            float tempy = temp.y;
            globalPositionningService.GetAltitudeWithRadiusFromAbsoluteWorldPosition(temp, EncodingValues.PickMaskAll, w * 1.5f, ref tempy);
            temp.y = tempy;
            positions[i] = temp;
        }

        if ((optionMask & (int)BoundaryGeometryOption.AddCurvilinearAbscissa3D) != 0) {
            uvHasBeenSet = true;
            // In 3D mode each entry holds the running total of the segment lengths, altitude included.
            float tmpAbscissa = 0;
            curvilinearAbscissa.Add(tmpAbscissa);
            for (int i = 1; i <= positions.Count; i++) {
                float tmpPas = (positions[i % positions.Count] - positions[i - 1]).magnitude;
                tmpAbscissa += tmpPas;
                curvilinearAbscissa.Add(tmpAbscissa);
            }
        }

        for (int i = 0; i < positions.Count; i++) {
            int next = (i + 1) % positions.Count;
            Vector3 position0 = positions[i];
            Vector3 position1 = positions[next];
            Vector3 bisectrix0 = bisectrix[i];
            Vector3 bisectrix1 = bisectrix[next];
            // This is the miter vector turned a quarter turn in the XZ plane and scaled by the
            // width, so position ± bisectrixp are the two strip sides. Example: bisectrix (1, 0,
            // 0) and width 2 give (0, 0, 2).
            Vector3 bisectrixp0 = new Vector3((-w * bisectrix0.z), 0, (w * bisectrix0.x));
            Vector3 bisectrixp1 = new Vector3((-w * bisectrix1.z), 0, (w * bisectrix1.x));
            float temp0 = position0.y;
            float temp1 = position1.y;
            // A jump of more than 0.5 in altitude to the next point is ignored for this quad,
            // which stays at the first point's height. The next quad still starts at the real
            // altitude.
            if (System.Math.Abs(temp1 - temp0) > 0.5f) {
                temp1 = temp0;
            }
            position0.y = temp0;
            position1.y = temp1;
            position0 = position0 + positionOffset;
            position1 = position1 + positionOffset;

            int startIndex = vertices.Count;

            // Vertices 0 and 1 are the two sides at position0, and vertices 2 and 3 the two sides
            // at position1. The triangles below rely on this order.
            if ((optionMask & (int)BoundaryGeometryOption.PositionAreNotTranslated) != 0) {
                vertices.Add(position0);
                vertices.Add(position0);
                vertices.Add(position1);
                vertices.Add(position1);
            } else {
                vertices.Add(position0 + bisectrixp0);
                vertices.Add(position0 - bisectrixp0);
                vertices.Add(position1 + bisectrixp1);
                vertices.Add(position1 - bisectrixp1);
            }

            // U runs across the strip from 0 to 1. V is the running length when an abscissa was
            // built, otherwise 0 to 1 per quad.
            if ((optionMask & (int)BoundaryGeometryOption.DontAddUV) == 0) {
                if (uvHasBeenSet) {
                    float x0 = curvilinearAbscissa[i];
                    // Reads i+1. curvilinearAbscissa is cleared after each loop, so it holds only
                    // the entries of the current loop.
                    float x1 = curvilinearAbscissa[i + 1];
                    uv.Add(new UnityEngine.Vector2(0, x0));
                    uv.Add(new UnityEngine.Vector2(1, x0));
                    uv.Add(new UnityEngine.Vector2(0, x1));
                    uv.Add(new UnityEngine.Vector2(1, x1));
                } else {
                    uv.Add(new UnityEngine.Vector2(0, 0));
                    uv.Add(new UnityEngine.Vector2(1, 0));
                    uv.Add(new UnityEngine.Vector2(0, 1));
                    uv.Add(new UnityEngine.Vector2(1, 1));
                }
            }

            // These normals keep the 1 / dot scaling applied in
            // ComputePositionAndBisectrixFromFirstPassPosition, so they can be longer than one.
            if ((optionMask & (int)BoundaryGeometryOption.NormalContainCompensatedOrientation) != 0) {
                normals.Add(bisectrix0);
                normals.Add(bisectrix0);
                normals.Add(bisectrix1);
                normals.Add(bisectrix1);
            } else if ((optionMask & (int)BoundaryGeometryOption.DontAddNormal) == 0) {
                normals.Add(Vector3.up);
                normals.Add(Vector3.up);
                normals.Add(Vector3.up);
                normals.Add(Vector3.up);
            }

            if ((optionMask & (int)BoundaryGeometryOption.DontAddColor) == 0) {
                colors.Add(color);
                colors.Add(color);
                colors.Add(color);
                colors.Add(color);
            }

            indices.Add(startIndex);
            indices.Add(startIndex + 2);
            indices.Add(startIndex + 3);
            indices.Add(startIndex);
            indices.Add(startIndex + 3);
            indices.Add(startIndex + 1);
        }

        positions.Clear();
        bisectrix.Clear();
        curvilinearAbscissa.Clear();

        Diagnostics.Assert(normals.Count == 0 || normals.Count == vertices.Count);
        Diagnostics.Assert(uv.Count == 0 || uv.Count == vertices.Count);
        Diagnostics.Assert(colors.Count == 0 || colors.Count == vertices.Count);
    }

    /// <summary>
    /// Turns one run's corners into subdivided points with miter directions. bip bisects the
    /// incoming and outgoing directions at p, and bipn does the same at pn. Dividing each by its
    /// dot product with the segment direction keeps the strip edges a full width from the segment.
    /// Example: a straight run gives weight 1, and a 60 degree turn gives 1 / cos 30 ≈ 1.155.
    /// </summary>
    private static void ComputePositionAndBisectrixFromFirstPassPosition(int meshSubdivision) {
        float ms = 1.0f / meshSubdivision;

        // Indices wrap with modulo, so point 0's predecessor is the last point of the run.
        for (int i = 0; i < firstPassPositions.Count; i++) {
            int prev = (i + firstPassPositions.Count - 1) % firstPassPositions.Count;
            int next = (i + 1) % firstPassPositions.Count;
            int nnext = (i + 2) % firstPassPositions.Count;

            Vector2 p = firstPassPositions[i];
            Vector2 pn = firstPassPositions[next];
            Vector2 pnn = firstPassPositions[nnext];
            Vector2 pp = firstPassPositions[prev];
            
            Vector2 dirn = (pn - p);
            Vector2 dirp = (p - pp);
            Vector2 dirnn = (pnn - pn);
                        
            dirn.NormalizeReplaceIfNull(Vector2.YAxis);
            dirp.NormalizeReplaceIfNull(Vector2.YAxis);
            dirnn.NormalizeReplaceIfNull(Vector2.YAxis);

            Vector2 bip = dirn + dirp;
            bip.NormalizeReplaceIfNull(Vector2.XAxis);

            Vector2 bipn = dirn + dirnn;
            bipn.NormalizeReplaceIfNull(Vector2.XAxis);

            float bip_w = 1 / Vector2.Dot(dirn, bip);
            float bipn_w = 1 / Vector2.Dot(dirn, bipn);

            bip *= bip_w;
            bipn *= bipn_w;

            // Each segment yields meshSubdivision points from p up to, but not including, pn,
            // because pn starts the next segment. With 2 the points are p and the midpoint, and
            // the direction is interpolated the same way.
            for (int j = 0; j < meshSubdivision; j++) {
                Vector2 newp = Vector2.Lerp(p, pn, j * ms);
                Vector2 newpd = Vector2.Lerp(bip, bipn, j * ms);
                Vector3 newp_3d = new Vector3(newp.X, 0, newp.Y);
                Vector3 newpd_3d = new Vector3(newpd.X, 0, newpd.Y);
                positions.Add(newp_3d);
                bisectrix.Add(newpd_3d);
            }
        }

        firstPassPositions.Clear();
    }

    /// <summary>
    /// Only borderStartEnd is tested for null, so the lists and offset tables are all built
    /// together on first use.
    /// </summary>
    private static void InitIFN() {
        if (borderStartEnd == null) {
            borderStartEnd = new List<Int2>();
            borderStartEndIndex = new List<int>();
            positions = new List<Vector3>();
            firstPassPositions = new List<Vector2>();
            bisectrix = new List<Vector3>();

            // Six corner offsets in lattice units, in fan order. FillMeshBoundary takes the side
            // between corners j and j+1 as the one facing neighbor j.
            extendedPosOffset = new Int2[] {
                        new Int2(1, -1),
                        new Int2(1, 0),
                        new Int2(0, 1),
                        new Int2(-1, 1),
                        new Int2(-1, 0),
                        new Int2(0, -1)
                    };

            // (row, column) neighbor offsets for even rows; odd rows, whose columns are shifted,
            // use hexOffsetOdd.
            hexOffsetEven = new Int2[] {
                        new Int2(0, 1),
                        new Int2(1, 0),
                        new Int2(1, -1),
                        new Int2(0, -1),
                        new Int2(-1, -1),
                        new Int2(-1, 0)
                    };

            hexOffsetOdd = new Int2[] {
                        new Int2(0, 1),
                        new Int2(1, 1),
                        new Int2(1, 0),
                        new Int2(0, -1),
                        new Int2(-1, 0),
                        new Int2(-1, 1)
                    };
        }
    }
    
    /// <summary>
    /// The lists are created once and emptied on every call.
    /// </summary>
    private static void InitGeometryCacheIFN() {
        if (vertices == null) {
            vertices = new List<Vector3>();
            normals = new List<Vector3>();
            indices = new List<int>();
            uv = new List<UnityEngine.Vector2>();
            colors = new List<Color>();
            curvilinearAbscissa = new List<float>();
        }

        vertices.Clear();
        normals.Clear();
        indices.Clear();
        uv.Clear();
        colors.Clear();
        curvilinearAbscissa.Clear();
    }
    
    /// <summary>
    /// Outline sides as consecutive pairs: element 2k is the start corner and element 2k+1 the end
    /// corner of side k.
    /// </summary>
    private static List<Int2> borderStartEnd;
    /// <summary>
    /// For each chained run, the first and last side index, both inclusive.
    /// </summary>
    private static List<int> borderStartEndIndex;
    private static Int2[] extendedPosOffset;
    private static Int2[] hexOffsetEven;
    private static Int2[] hexOffsetOdd;

    /// <summary>
    /// Set while FillMeshBoundary runs; FillMesh neither reads nor sets it.
    /// </summary>
    private static bool checkNoReetrance;
    /// <summary>
    /// Corners of the run being gathered; Vector2 (X, Y) later becomes 3D (X, 0, Y).
    /// </summary>
    private static List<Vector2> firstPassPositions;
    private static List<Vector3> positions;
    private static List<Vector3> bisectrix;
    /// <summary>
    /// Geometry shared by both Fill methods and copied into the mesh at the end of each call.
    /// </summary>
    private static List<Vector3> vertices;
    private static List<Vector3> normals;
    private static List<int> indices;
    private static List<UnityEngine.Vector2> uv;
    private static List<Color> colors;
    /// <summary>
    /// Running outline length per point, one entry more than positions, filled only when a
    /// curvilinear option is set.
    /// </summary>
    private static List<float> curvilinearAbscissa;
}
