/*
 * Rotates the object from the direction toward a citadel on a tile adjacent to its world position.
 * Citadels are looked up among the points of interest of that position's region. The six neighbour
 * tiles are checked in orientation order 0 to 5, and the first one holding a citadel sets the
 * rotation and ends the search. With no match, the rotation is left as it is.
 */
using System;
using System.Linq;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Framework.Service;
using Cyrotor.Unity.Game;

public class StartWithRotationTowardCitadel : StartWithTransformation
{

    public StartWithRotationTowardCitadel()
    {
    }

    public override void ApplyTransformation(int randomValue, WorldPosition worldPosition)
    {
        /// GameService definition
        IGameService gameService = Services.GetService<IGameService>();
        Game game = gameService.Game as Game;
        Diagnostics.Assert(game != null);

        /// Get game services
        IWorldPositionningService worldPositionningService = game.GetService<IWorldPositionningService>();

        Region region = worldPositionningService.GetRegion(worldPosition);
        // Get all citadel POIs from region
        PointOfInterest[] pointOfInterestArray = region.PointOfInterests.Where(pointOfInterestCandidate => pointOfInterestCandidate.Type == Fortress.Citadel).ToArray();

        PointOfInterest pointOfInterest;
        // For each neighbours tiles
        for (int i = 0; i < 6; i++)
        {
            // Get the neighbours positions
            WorldPosition neighbourPosition = worldPositionningService.GetNeighbourTile(worldPosition, (WorldOrientation)i);
            if (neighbourPosition.IsValid)
            {
                // get Pois from neighbours positions
                pointOfInterest = pointOfInterestArray.FirstOrDefault(pointOfInterestPredicate => pointOfInterestPredicate.WorldPosition == neighbourPosition);
                if (pointOfInterest != null)
                {
                    Vector3 asdmoi = AbstractGlobalPositionning.GetAbsoluteWorldPosition2D(worldPosition.Row, worldPosition.Column);
                    WorldPosition asdyou = pointOfInterest.WorldPosition;
                    Vector3 asdyouAbsolute = AbstractGlobalPositionning.GetAbsoluteWorldPosition2D(asdyou.Row, asdyou.Column);

                    Vector3 normalized = asdyouAbsolute - asdmoi;
                    normalized.Normalize();

                    // The vector (-z, 0, x) is the direction turned 90 degrees in the horizontal
                    // plane, and LookRotation of its negation faces (z, 0, -x). Example: a citadel
                    // along +X gives direction (1,0,0) and a forward of (0,0,-1).
                    var second = new Vector3(-normalized.z, 0, normalized.x); //perpendicular to first

                    transform.rotation = Quaternion.LookRotation(-second);

                    break;
                }
            }
        }
    }

    public override Matrix4x4 ApplyTransformationToMatrix(int randomValue, Matrix4x4 matrix)
    {
        // Any call fails the assertion and returns the matrix unchanged.
        Diagnostics.Assert(false);
        return matrix;
    }

    public override StartWithTransformation.StartWithTransformationNotABehaviour CreateStartWithTransformationNotABehaviourInstance()
    {
        // Callers asking for a non-behaviour counterpart get null.
        return null;
    }

}
