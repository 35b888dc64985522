using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Framework.Service;
using Cyrotor.Unity.Game;
using Cyrotor.Utilities.Maps;

/// <summary>
/// A script that will orient the game object toward the center of the city the world position belong to.
/// Intented to be used on the ground cell decorations prefabs located around a city.
/// </summary>
public class StartWithRotationTowardCityCenter : StartWithTransformation
{


    public StartWithRotationTowardCityCenter()
    {
    }

    public override void ApplyTransformation(int randomValue, WorldPosition worldPosition)
    {
        /// Get the game instance
        IGameService gameService = Services.GetService<IGameService>();
        Game game = gameService.Game as Game;
        Diagnostics.Assert(game != null);
        Diagnostics.Assert(game.World != null);
        Diagnostics.Assert(game.World.Atlas != null);

        // The region atlas holds one region index per tile as a short.
        GridMap<short> regionAtlas = game.World.Atlas.GetMap(WorldAtlas.Maps.Regions) as GridMap<short>;
        Diagnostics.Assert(regionAtlas != null);        /// Sanity check on the map kind

        // Gets the region in which the current object will be placed.
        int regionIndex = regionAtlas.GetValue(worldPosition);
        /// get region instance
        Region region = game.World.Regions[regionIndex];
        // Leaves the rotation untouched when the region has no city.
        if (region.City == null)
        {
            Diagnostics.LogWarning("Unable to find a City in the region in {0}", new object[] { worldPosition.ToString() });
            return;
        }
        WorldPosition cityPosition = region.City.WorldPosition;
        // On the city tile the direction would be zero length, so it is rejected before
        // normalising.
        if (cityPosition == worldPosition)
        {
            Diagnostics.LogWarning("Do not use StartWithRotationTowardCityCenter on a city center !! {0}", new object[] { this.gameObject.name });
            return;

        }
        Vector3 absolutePosition = AbstractGlobalPositionning.GetAbsoluteWorldPosition2D(worldPosition.Row, worldPosition.Column);
        Vector3 cityAbsolutePosition = AbstractGlobalPositionning.GetAbsoluteWorldPosition2D(cityPosition.Row, cityPosition.Column);

        Vector3 normalized = cityAbsolutePosition - absolutePosition;
        normalized.Normalize();

        var second = new Vector3(-normalized.z, 0, normalized.x); //perpendicular to first

        // Looks along the perpendicular without negating it, so the decoration lies sideways to
        // the line to the city.
        transform.rotation = Quaternion.LookRotation(second);

    }

    public override Matrix4x4 ApplyTransformationToMatrix(int randomValue, Matrix4x4 matrix)
    {
        Diagnostics.Assert(false);
        return matrix;
    }

    public override StartWithTransformation.StartWithTransformationNotABehaviour CreateStartWithTransformationNotABehaviourInstance()
    {
        return null;
    }
}
