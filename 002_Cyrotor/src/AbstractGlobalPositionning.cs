/*
 * Maps between hex grid cells and planar world coordinates, including wrapping in a world that
 * repeats horizontally. BindServices must run first, since it stores the world controller that
 * Load, WorldRectangle, the position lookups and FixCyclicInconsistencies read. GetWorldPosition
 * subtracts the controller's transform offset and passes the point to
 * GetWorldPositionFromAbsoluteWorldPosition2D, which wraps it into the world rectangle, converts
 * it to a row and column and constrains the result. The static GetAbsoluteWorldPosition2D goes the
 * other way, from row and column to a cell centre.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Utilities.Maps;
using Hx.Geometry;
using Vector2 = Hx.Geometry.Vector2;
using Vector3 = UnityEngine.Vector3;

public class AbstractGlobalPositionning : WorldViewTechniqueAncillary
{
    //-------------------------------------------------------------------------------
    #region Protected variables

    protected GridMap<sbyte> heightMap;
    /// <summary>
    /// Filled by Load from the world atlas; the as casts leave a map null when it is stored with
    /// another element type.
    /// </summary>
    protected GridMap<bool> ridgesMap;
    protected float heightPerLevel;
    protected WorldController worldController;
    protected DefaultWorldViewTechnique defaultWorldViewTechnique;

    #endregion
    //-------------------------------------------------------------------------------
    #region Public methods and operators

    public AbstractGlobalPositionning() : base() { }

    #endregion
    //-------------------------------------------------------------------------------
    #region Public properties

    public Rect WorldRectangle
    {
        get
        {
            return worldController.WorldRectangle;
        }
    }

    public static UnityEngine.Vector3 GetAbsoluteWorldPosition2D(int row, int col)
    {
        // hexRadius is the radius times cos 30°, the distance from a hexagon's centre to the
        // middle of a side, so two of them make one column step.
        float hexRadius = Cyrotor.Unity.Math.Hexagon.One.Radius * Mathf.Cos(Mathf.Deg2Rad * 30);

        Vector3 position = new Vector3();
        // Columns advance by 2h and rows by 1.5R, both starting half a step in, and odd rows shift
        // right by h. With h = hexRadius and R = Radius, row 1, column 2 gives x = 4h + h + h = 6h
        // and z = 1.5R + R = 2.5R.
        position.x = col * (hexRadius * 2.0f) + hexRadius;
        position.y = 0.0f;
        position.z = row * (1.5f * Cyrotor.Unity.Math.Hexagon.One.Radius) + Cyrotor.Unity.Math.Hexagon.One.Radius;

        if (row % 2 != 0)
        {
            position.x += hexRadius;
        }
        return position;
    }

    public override IEnumerator Load()
    {
        yield return base.Load();

        // This local shadows the field of the same name and serves only the asserts and the height
        // step.
        DefaultWorldViewTechnique defaultWorldViewTechnique = this.WorldViewTechnique as DefaultWorldViewTechnique;
        Diagnostics.Assert(defaultWorldViewTechnique != null);
        Diagnostics.Assert(worldController != null);
        Diagnostics.Assert(worldController.WorldAtlas != null);
        Diagnostics.Assert(defaultWorldViewTechnique.WorldData != null);
        Diagnostics.Assert(defaultWorldViewTechnique.WorldData.GenerationDatas != null);

        this.heightMap = worldController.WorldAtlas.GetMap(WorldAtlas.Maps.Height) as GridMap<sbyte>;
        this.heightPerLevel = defaultWorldViewTechnique.WorldData.GenerationDatas.HeightPerLevel;

        this.ridgesMap = worldController.WorldAtlas.GetMap(WorldAtlas.Maps.Ridges) as GridMap<bool>;
    }

    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1407:ArithmeticExpressionsMustDeclarePrecedence", Justification = "Trop de math ici.")]
    public WorldPosition GetWorldPositionFromAbsoluteWorldPosition2D(UnityEngine.Vector3 absoluteWorldPosition2D)
    {
        Vector2 position = new Vector2(absoluteWorldPosition2D.x, absoluteWorldPosition2D.z);

        Vector2 worldMapSize = new Vector2(worldController.WorldMapWidth, worldController.WorldMapHeight);
        Vector2 size;
        {
            Rect worldRectangle = this.worldController.WorldRectangle;
            size = new Vector2(worldRectangle.width, worldController.WorldRectangle.height);
        }

        // Dividing by the rectangle size and removing the floor wraps the point into [0,1) on both
        // axes, so x = -0.25·width becomes -0.25 - (-1) = 0.75.
        Vector2 normalized = position / size;
        normalized -= Vector2.Floor(normalized);
        Vector2 gridPosition = normalized * worldMapSize;
        // The grid point is shifted down by a fixed amount and x is skewed by half of the shifted
        // y; the integer part of the result is the candidate cell and the fractional part is the
        // remainder tested below.
        float gridPositionMinusTileShift = gridPosition.Y - 0.666666686f;
        float tileX = gridPosition.X - 0.5f - gridPositionMinusTileShift * 0.5f;
        Vector2 fractPosition = new Vector2(tileX, gridPositionMinusTileShift);
        Vector2 cellPosition = Vector2.Floor(fractPosition);
        Vector2 remainder = fractPosition - cellPosition;
        // triangleSide records which side of the remainder's diagonal the point lies on; with the
        // step tests and the Lerp it sets the offset added to cellPosition to choose the tile.
        float triangleSide = (remainder.Y >= remainder.X) ? 1f : 0f;
        Vector2 negativeRemainder = remainder + remainder.YX() * 0.5f;
        Vector2 step = Vector2.Step(new Vector2(0.5f, 0.5f), negativeRemainder);
        Vector2 upperStep = Vector2.Step(negativeRemainder, new Vector2(1f, 1f));
        float sum = System.Math.Max(System.Math.Min(1f, Vector2.Dot(step, upperStep)), 0f);
        float product = step.X * step.Y;
        Vector2 sideOffset = new Vector2(1f - triangleSide, triangleSide);
        Vector2 normalizedPosition = Vector2.Lerp(new Vector2(product), sideOffset, sum);
        Vector2 tilePosition = cellPosition + normalizedPosition;

        // Undoes the skew by adding row / 2 to the column, then wraps the column by the map width
        // before the position is constrained.
        int y = (int)System.Math.Floor(tilePosition.Y);
        int rowShift = y / 2;
        int x = ((int)System.Math.Floor(tilePosition.X) + rowShift) % this.worldController.WorldMapWidth;
        return FromRelativeToConstrainedWorldPosition(new WorldPosition(y, x));
    }
    #endregion

    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        yield return base.BindServices(serviceContainer);

        if (this.WorldViewTechnique == null)
        {
            throw new InvalidOperationException("Invalid null technique.");
        }

        this.defaultWorldViewTechnique = this.WorldViewTechnique as DefaultWorldViewTechnique;
        if (this.defaultWorldViewTechnique == null)
        {
            throw new InvalidOperationException("Invalid technique type.");
        }

        this.worldController = this.WorldViewTechnique.WorldController;
    }

    /// <summary>
    /// Shifts waypoint x values in place so that a step crossing the wrap seam becomes a short
    /// step, and returns how many crossings it corrected. waypoints[0] is read first, so the array
    /// needs at least one element; in a non-cyclic world it returns 0 and leaves the array
    /// unchanged.
    /// </summary>
    public int FixCyclicInconsistencies(ref UnityEngine.Vector3[] waypoints)
    {
        int result = 0;
        if (this.worldController.World.WorldParameters.IsCyclicWorld == false)
        {
            return result;
        }

        float offset = 0f;
        UnityEngine.Vector3 previous = waypoints[0];
        for (int i = 1; i < waypoints.Length; i++)
        {
            UnityEngine.Vector3 current = waypoints[i];
            // With width 100, previous x 95 and current x 3 give delta -92, which is below -50, so
            // offset becomes +100 and the point moves to 103.
            float delta = current.x + offset - previous.x;
            if (delta > this.worldController.WorldRectangle.width * 0.5f)
            {
                result++;
                offset -= this.worldController.WorldRectangle.width;
            }
            else if (delta < this.worldController.WorldRectangle.width * -0.5f)
            {
                result++;
                offset += this.worldController.WorldRectangle.width;
            }
            waypoints[i].x += offset;
            previous = waypoints[i];
        }
        return result;
    }

    public UnityEngine.Vector3 GetAbsoluteWorldPosition2D(WorldPosition worldPosition)
    {
        return AbstractGlobalPositionning.GetAbsoluteWorldPosition2D(worldPosition.Row, worldPosition.Column);
    }

    public WorldPosition FromRelativeToConstrainedWorldPosition(WorldPosition worldPosition)
    {
        if (this.worldController == null)
        {
            return WorldPosition.Invalid;
        }
        return WorldPosition.GetValidPosition(worldPosition, this.worldController.World.WorldParameters);
    }

    public WorldPatch GetWorldPatch(WorldPosition tileIndexes)
    {
        if (this.worldController == null)
        {
            return null;
        }

        return this.worldController.GetWorldPatch(tileIndexes);
    }

    public WorldPosition GetWorldPosition(UnityEngine.Vector3 position)
    {
        Diagnostics.Assert(this.worldController != null);
        Transform transform = this.worldController.transform;

        // Makes the scene position relative to the controller's origin and drops the height.
        UnityEngine.Vector3 localPosition = new UnityEngine.Vector3(position.x - transform.position.x, 0.0f, position.z - transform.position.z);
        return GetWorldPositionFromAbsoluteWorldPosition2D(localPosition);
    }

    protected UnityEngine.Vector3 GetAbsoluteWorldPositionFromPosition(UnityEngine.Vector3 position)
    {
        Vector2 planarPosition = new Vector2(position.x, position.z);
        Vector2 size;
        Rect worldRectangle = this.worldController.WorldRectangle;
        size = new Vector2(worldRectangle.width, this.worldController.WorldRectangle.height);
        // Wraps x and z the same way as the grid lookup while keeping y; with width 100, x = 230
        // becomes 30.
        Vector2 normalized = planarPosition / size;
        normalized -= Vector2.Floor(normalized);
        return new UnityEngine.Vector3(normalized.X * size.X, position.y, normalized.Y * size.Y);
    }
}
