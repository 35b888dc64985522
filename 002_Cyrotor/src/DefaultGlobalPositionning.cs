/*
 * Turns world grid positions (row and column) and absolute world coordinates into scene positions
 * and altitudes by vertical picks against the world meshes of the default view technique. When a
 * pick misses, Get3DPosition falls back to the elevation map, while the other queries only warn or
 * report the miss. The world controller, view technique, height maps and heightPerLevel come from
 * the base class. The interface-only members forward to inherited helpers.
 */
using Cyrotor.Unity.Framework;
using Hx.Geometry;
using System.Collections;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;
using Debug = Cyrotor.Diagnostics;


public class DefaultGlobalPositionning : AbstractGlobalPositionning, IService, IGlobalPositionningService
{

    #region IService implementation

    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        // Runs the base binding coroutine to completion before registering this instance as the
        // positioning service.
        yield return base.BindServices(serviceContainer);
        serviceContainer.AddService<IGlobalPositionningService>(this);

    }
    #endregion IService implementation

    #region IGlobalPositionningService implementation

    public Vector3 Get3DPosition(WorldPosition worldPosition)
    {
        Debug.Assert(worldController != null);
        Debug.Assert(defaultWorldViewTechnique!=null);
        Debug.Assert(defaultWorldViewTechnique.WorldData!=null);
        
        
        // An invalid position yields Vector3.zero, which looks the same to callers as a real
        // origin.
        if (!worldPosition.IsValid)
        {
            return Vector3.zero;
        }

        // The cell is placed relative to its patch's scene transform, not at its absolute
        // position. For a patch with absolute 2D origin (10,0,20) and transform at (110,0,20), a
        // cell at absolute (12,0,23) gives (112,0,23) before the height is set.
        WorldPatch worldPatch = GetWorldPatch(worldPosition);
        Vector3 patchPosition3D = worldPatch.AbsoluteWorldPosition2D;
        Vector3 lpPosition = worldPatch.transform.position;

        Vector3 worldPosition2D = GetAbsoluteWorldPosition2D(worldPosition.Row, worldPosition.Column);


        Vector3 deltaPosition = (GetAbsoluteWorldPosition2D(worldPosition.Row, worldPosition.Column) - patchPosition3D);
        Vector3 position = lpPosition + deltaPosition;

        float yValue = 0.0f;

        // The pick samples the absolute x,z, not the patch-relative position built above.
        bool success = defaultWorldViewTechnique.WorldData.VerticalPick(defaultWorldViewTechnique.WorldMeshes, new Hx.Geometry.Vector2(worldPosition2D.x, worldPosition2D.z), ref yValue);

        if (!success)
        {
            // The fallback height is the elevation level times heightPerLevel, so level 3 with
            // heightPerLevel 0.5 gives 1.5.
            yValue = heightPerLevel * worldController.ElevationMap.GetValue(worldPosition.Row, worldPosition.Column);
            Debug.LogWarning(string.Format("Pick failed at hexa pos {0} {1} falling back to elevationMap", worldPosition.Row, worldPosition.Column));
        }

        position.y = yValue;
        return position;
    }

    public float GetAltitudeFromAbsoluteWorldPosition(Vector3 absoluteWorldPosition)
    {
        var position = new Hx.Geometry.Vector2(absoluteWorldPosition.x, absoluteWorldPosition.z);
        float altitude = 0;

        // altitude starts at 0, so a miss that leaves it untouched returns 0 after the warning.
        bool success = defaultWorldViewTechnique.WorldData.VerticalPick(defaultWorldViewTechnique.WorldMeshes, position, ref altitude);
        if (!success)
        {
            Debug.LogWarning(string.Format("Pick failed at pos {0} {1}.", absoluteWorldPosition.x, absoluteWorldPosition.z));
        }
        return altitude;
    }

    /// <inheritdoc/>
    public bool GetAltitudeWithRadiusFromAbsoluteWorldPosition(Vector3 absoluteWorldPosition, int pickMask, float radius, ref float altitude)
    {
        var position = new Hx.Geometry.Vector2(absoluteWorldPosition.x, absoluteWorldPosition.z);
        // Passes the caller's pick mask and radius straight through and reports a miss only
        // through the return value, with no warning.
        return defaultWorldViewTechnique.WorldData.VerticalPickWithRadius(defaultWorldViewTechnique.WorldMeshes, position, pickMask, radius, ref altitude);
    }

    public Vector3 GetAbsoluteWorldPosition3D(WorldPosition worldPosition)
    {
        Vector3 position = GetAbsoluteWorldPosition2D(worldPosition.Row, worldPosition.Column);
        // Unlike Get3DPosition, this stays in absolute coordinates and ignores the patch
        // transform, and a failed pick yields 0 rather than an elevation-map height.
        position.y = GetAltitudeFromAbsoluteWorldPosition(position);
        return position;
    }

    public bool GetWorldInfoFromAbsoluteWorldPosition(Vector3 absoluteWorldPosition, int pickMask, bool firstHit, ref float height, ref int outPickMask)
    {
        WorldPosition worldPosition = GetWorldPositionFromAbsoluteWorldPosition2D(absoluteWorldPosition);

        var position = new Hx.Geometry.Vector2(absoluteWorldPosition.x, absoluteWorldPosition.z);
        bool success = defaultWorldViewTechnique.WorldData.VerticalPick(defaultWorldViewTechnique.WorldMeshes, position, pickMask, firstHit, ref height, ref outPickMask);

        // The returned flag and outPickMask come from the pick, but height is then set to the
        // height-map value times heightPerLevel.
        height = heightMap.GetValue(worldPosition) * heightPerLevel;
        return success;
    }

    /// <inheritdoc/>
    public float GetYPosition(Vector3 position)
    {
        WorldPosition worldPosition = GetWorldPosition(position);

        // Cells flagged in the ridge map are lifted by 0.75, so ground at 2.0 on a ridge returns
        // 2.75.
        float Delta = ridgesMap.GetValue(worldPosition) ? 0.75f : 0;

        return Delta + GetAltitudeFromAbsoluteWorldPosition(GetAbsoluteWorldPositionFromPosition(position));
    }

    #endregion IGlobalPositionningService implementation

    /// <summary>
    /// These explicit interface members forward to the inherited helpers so the service interface
    /// reaches them.
    /// </summary>
    int IGlobalPositionningService.FixCyclicInconsistencies(ref Vector3[] waypoints)
    {
        return FixCyclicInconsistencies(ref waypoints);
    }

    WorldPosition IGlobalPositionningService.FromRelativeToConstrainedWorldPosition(WorldPosition worldPosition)
    {
        return FromRelativeToConstrainedWorldPosition(worldPosition);
    }

    WorldPatch IGlobalPositionningService.GetWorldPatch(WorldPosition worldPosition)
    {
        return GetWorldPatch(worldPosition);
    }

    WorldPosition IGlobalPositionningService.GetWorldPosition(Vector3 position)
    {
        return GetWorldPosition(position);
    }

    Vector3 IGlobalPositionningService.GetAbsoluteWorldPosition2D(WorldPosition worldPosition)
    {
        return this.GetAbsoluteWorldPosition2D(worldPosition);
    }

    Rect IGlobalPositionningService.WorldRectangle
    {
        get
        {
            return WorldRectangle;
        }
    }
}
