/*
 * Answers the same positioning queries as the runtime service but reads altitudes from the height
 * map, times heightPerLevel, with no mesh picking. Every lookup first checks that the column is
 * inside the map width and the row inside its height. Outside those bounds each method falls back
 * in its own way, as noted on each. Binding registers this instance as the positioning service
 * once the base binding finishes, and the interface-only members forward to inherited helpers.
 */
using Cyrotor.Unity.Framework;
using Hx.Geometry;
using System.Collections;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;

using Debug = Cyrotor.Diagnostics;

public class EditorGlobalPositionning : AbstractGlobalPositionning, IService, IGlobalPositionningService
{
    #region IService implementation

    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        yield return base.BindServices(serviceContainer);
        serviceContainer.AddService<IGlobalPositionningService>(this);
    }

    #endregion IService implementation

    #region IGlobalPositionningService implementation

    public Vector3 Get3DPosition(WorldPosition worldPosition)
    {
        Debug.Assert(worldController != null);
        Debug.Assert(defaultWorldViewTechnique != null);
        Debug.Assert(defaultWorldViewTechnique.WorldData != null);

        if (!worldPosition.IsValid)
        {
            return Vector3.zero;
        }

        WorldPatch worldPatch = GetWorldPatch(worldPosition);
        Vector3 patchPosition3D = worldPatch.AbsoluteWorldPosition2D;
        Vector3 lpPosition = worldPatch.transform.position;
        // The placement is patch-relative as in the runtime version: the cell's offset from the
        // patch's absolute origin is added to the patch transform position.
        Vector3 deltaPosition = (GetAbsoluteWorldPosition2D(worldPosition.Row, worldPosition.Column) - patchPosition3D);
        Vector3 position = lpPosition + deltaPosition;

        // Out of bounds, y keeps the value from the patch sum above. With a map width of 80,
        // column 80 is already outside.
        if (worldPosition.Column >= 0 && worldPosition.Column < heightMap.Width && worldPosition.Row >= 0 && worldPosition.Row < heightMap.Height)
        {
            position.y = heightMap.GetValue(worldPosition) * heightPerLevel;
        }
        return position;
    }

    public float GetAltitudeFromAbsoluteWorldPosition(Vector3 absoluteWorldPosition)
    {
        WorldPosition worldPosition = GetWorldPositionFromAbsoluteWorldPosition2D(absoluteWorldPosition);
        // Uses the same bounds test as Get3DPosition. A cell outside the map logs a warning and
        // returns 0.
        if (worldPosition.Column >= 0 && worldPosition.Column < heightMap.Width && worldPosition.Row >= 0 && worldPosition.Row < heightMap.Height)
        {
            return heightMap.GetValue(worldPosition) * heightPerLevel;
        }
        Debug.LogWarning(string.Format("Pick failed at pos {0} {1}.", absoluteWorldPosition.x, absoluteWorldPosition.z));
        return 0.0f;
    }

    public Vector3 GetAbsoluteWorldPosition3D(WorldPosition worldPosition)
    {
        Vector3 position = GetAbsoluteWorldPosition2D(worldPosition.Row, worldPosition.Column);
        // Altitude comes from the cell containing the absolute x,z, so every point inside one cell
        // gets the same height.
        position.y = GetAltitudeFromAbsoluteWorldPosition(position);
        return position;
    }

    public bool GetAltitudeWithRadiusFromAbsoluteWorldPosition(Vector3 absoluteWorldPosition, int pickMask, float radius, ref float altitude)
    {
        WorldPosition worldPosition = GetWorldPositionFromAbsoluteWorldPosition2D(absoluteWorldPosition);
        // In bounds, the altitude is written and true is returned. Outside, altitude is left
        // unchanged and false is returned.
        if (worldPosition.Column >= 0 && worldPosition.Column < heightMap.Width && worldPosition.Row >= 0 && worldPosition.Row < heightMap.Height)
        {
            altitude = heightMap.GetValue(worldPosition) * heightPerLevel;
            return true;
        }
        return false;
    }

    public bool GetWorldInfoFromAbsoluteWorldPosition(Vector3 absoluteWorldPosition, int pickMask, bool firstHit, ref float height, ref int outPickMask)
    {
        WorldPosition worldPosition = GetWorldPositionFromAbsoluteWorldPosition2D(absoluteWorldPosition);
        if (worldPosition.Column >= 0 && worldPosition.Column < heightMap.Width && worldPosition.Row >= 0 && worldPosition.Row < heightMap.Height)
        {
            height = heightMap.GetValue(worldPosition) * heightPerLevel;
            // A negative height is classed as water, and anything else, including 0, as ground.
            // For example, -0.5 gives the water mask.
            if (height < 0.0f)
            {
                outPickMask = Hx.Geometry.WorldMeshes.EncodingValues.PickMaskWater;
            }
            else
            {
                outPickMask = Hx.Geometry.WorldMeshes.EncodingValues.PickMaskGround;
            }
            // Succeeds only when the caller's mask shares a bit with the class found. Asking for
            // ground over water returns false, though height and outPickMask are still written.
            return ((pickMask & outPickMask) != 0);
        }
        // Outside the map, nothing is written to height or outPickMask.
        return false;
    }

    /// <inheritdoc/>
    public float GetYPosition(Vector3 position)
    {
        WorldPosition worldPosition = GetWorldPosition(position);

        // Ridge cells add 0.75 on top of the height-map altitude, so level 4 at heightPerLevel 0.5
        // on a ridge gives 2.75.
        float Delta = ridgesMap.GetValue(worldPosition) ? 0.75f : 0;

        return Delta + GetAltitudeFromAbsoluteWorldPosition(GetAbsoluteWorldPositionFromPosition(position));
    }

    #endregion IGlobalPositionningService implementation

    /// <summary>
    /// These members forward to the inherited helpers for the interface, as in the runtime version.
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
