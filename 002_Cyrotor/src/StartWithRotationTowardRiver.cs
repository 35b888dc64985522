/*
 * Orients a decoration toward a tile of the river that runs through its world position. The river
 * is found from the tile's river id, and its positions are scanned in array order. For each
 * position, the six neighbour tiles of the decoration are tested, and the first river position
 * that is adjacent decides the direction. The behaviour sets transform.rotation, while
 * StartWithRotationTowardRiverNotABehaviour repeats the same search and returns a rotation-only
 * matrix instead. With no river id, no river or no adjacent river tile, nothing changes.
 */
using UnityEngine;
using Cyrotor;
using Cyrotor.Hybrid.World;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Framework.Service;
using Cyrotor.Unity.Game;

/// <summary>
/// A script that will orient the game object toward the next river tile.
/// Intented to be used on the ground cell decorations prefabs around the rivers.
/// </summary>
public class StartWithRotationTowardRiver : StartWithTransformation
{


    public StartWithRotationTowardRiver()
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

        short riverId = worldPositionningService.GetRiverId(worldPosition);
        // A river id of -1 means the tile has no river, and no rotation is applied.
        if (riverId != -1)
        {
            WorldRiver river = worldPositionningService.GetRiver(riverId);
            bool foundNextRiverTile = false;
            if (river != null)
            {
                // The scan follows RiverPositions order, so among several adjacent river tiles the
                // one listed first wins.
                for (int i = 0; i < river.RiverPositions.Length; i++)
                {
                    WorldPosition otherPosition = river.RiverPositions[i];
                    // After a match, the else branch leaves the outer loop on the next position;
                    // the inner break only leaves the neighbour loop.
                    if (!foundNextRiverTile)
                    {
                        for (int j = 0; j < 6; j++)
                        {
                            WorldPosition neighbourPosition = worldPositionningService.GetNeighbourTile(worldPosition, (WorldOrientation)j);
                            // IsValid rules out neighbours outside the map before the comparison
                            // with the river tile.
                            if ((neighbourPosition.IsValid && neighbourPosition == otherPosition))
                            {
                                Vector3 absolutePosition = AbstractGlobalPositionning.GetAbsoluteWorldPosition2D(worldPosition.Row, worldPosition.Column);
                                Vector3 otherAbsolutePosition = AbstractGlobalPositionning.GetAbsoluteWorldPosition2D(otherPosition.Row, otherPosition.Column);

                                Vector3 normalized = otherAbsolutePosition - absolutePosition;
                                normalized.Normalize();

                                // The direction is flattened to the horizontal plane, so the
                                // forward axis points straight at the river tile. Unlike the
                                // citadel script, no perpendicular is taken.
                                var second = new Vector3(normalized.x, 0, normalized.z);

                                transform.rotation = Quaternion.LookRotation(second);

                                foundNextRiverTile = true;

                                break;
                            }
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

    }

    /// <summary>
    /// Any call fails the assertion and returns the matrix unchanged; matrix results come from
    /// StartWithRotationTowardRiverNotABehaviour instead.
    /// </summary>
    public override Matrix4x4 ApplyTransformationToMatrix(int randomValue, Matrix4x4 matrix)
    {
        Diagnostics.Assert(false);
        return matrix;
    }

    public override StartWithTransformation.StartWithTransformationNotABehaviour CreateStartWithTransformationNotABehaviourInstance()
    {
        // Supplies the matrix-based variant below, which works without a transform.
        return new StartWithRotationTowardRiverNotABehaviour();
    }

    public class StartWithRotationTowardRiverNotABehaviour : StartWithTransformationNotABehaviour
    {

        /// <summary>
        /// Runs the same search as ApplyTransformation but returns at the first adjacent river
        /// tile, so it picks the same tile.
        /// </summary>
        public override Matrix4x4 ApplyTransformationToMatrix(int randomValue, Matrix4x4 matrix, WorldPosition worldPosition)
        {
            /// GameService definition
            IGameService gameService = Services.GetService<IGameService>();
            Game game = gameService.Game as Game;
            Diagnostics.Assert(game != null);
            /// Get game services
            IWorldPositionningService worldPositionningService = game.GetService<IWorldPositionningService>();

            short riverId = worldPositionningService.GetRiverId(worldPosition);
            if (riverId != -1)
            {
                WorldRiver river = worldPositionningService.GetRiver(riverId);
                if (river != null)
                {
                    for (int i = 0; i < river.RiverPositions.Length; i++)
                    {
                        WorldPosition otherPosition = river.RiverPositions[i];
                        for (int j = 0; j < 6; j++)
                        {
                            WorldPosition neighbourPosition = worldPositionningService.GetNeighbourTile(worldPosition, (WorldOrientation)j);
                            if ((neighbourPosition.IsValid && neighbourPosition == otherPosition))
                            {
                                Vector3 absolutePosition = AbstractGlobalPositionning.GetAbsoluteWorldPosition2D(worldPosition.Row, worldPosition.Column);
                                Vector3 otherAbsolutePosition = AbstractGlobalPositionning.GetAbsoluteWorldPosition2D(otherPosition.Row, otherPosition.Column);

                                Vector3 normalized = otherAbsolutePosition - absolutePosition;
                                normalized.Normalize();

                                var second = new Vector3(normalized.x, 0, normalized.z);

                                Quaternion rotation = Quaternion.LookRotation(second);
                                Vector3 scale = new Vector3(1.0f, 1.0f, 1.0f);
                                // The result has zero translation and unit scale, and it replaces
                                // the incoming matrix entirely.
                                return Matrix4x4.TRS(Vector3.zero, rotation, scale);
                            }
                        }
                    }
                }
            }

            // Without a river or an adjacent river tile, the input matrix is returned unchanged.
            return matrix;
        }
    }

}
