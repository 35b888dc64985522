/*
 * Shared base for renderers that place decoration prefabs on the hex cells of a world patch. It
 * supplies a position-derived value for each cell and builds the matrix that places a prefab at a
 * cell from its start transformations and patch offset. It also instantiates, positions and
 * registers the GameObjects for the parts that are not instanced.
 */
using UnityEngine;
using Cyrotor;
using Cyrotor.Graphics;
using Cyrotor.Graphics.Rendering;
using Cyrotor.Graphics.Map;
using Cyrotor.Graphics.World;
using Cyrotor.Graphics.Simulation;

using Cyrotor.Graphics.Profiling;
using Cyrotor.Graphics.Diagnostics;

using Cyrotor.Graphics.Paths;
using Cyrotor.Graphics.Technique;
using Cyrotor.Utilities.Gaming;
using Cyrotor.Utilities.Maps;

public abstract class DefaultBatchedPrimitivePatchRenderer : PatchRenderer
{
    /// <summary>
    /// The derived renderers here overwrite this in their constructors, with Anomaly and Orb.
    /// </summary>
    protected PrimitiveLayerMask combinedMeshPrimitiveLayerMask = PrimitiveLayerMask.Default;

    public DefaultBatchedPrimitivePatchRenderer(ulong dependentLayerMask)
        : base(dependentLayerMask, true)
    {
    }
    
    /// <summary>
    /// Pure function of the cell. Example: column 2, row 1 gives 23 + 34 = 57.
    /// </summary>
    protected static int GetRandomValueFromWorldPos(int column, int row)
    {
        return 23 * row + 17 * column;
    }

    /// <summary>
    /// Applies each of the prefab's StartWithTransformations, in array order, to a running matrix
    /// that starts as localToWorldMatrix, each step receiving randomData. It then prepends a
    /// placement built from the offset plus OffsetX/OffsetZ, a Y rotation in degrees and unit
    /// scale. Since the result is globalMatrix * transformMatrix, prefab transformations act first
    /// and placement last. Both callers shown pass the 3D offset, with altitude in y, as
    /// offsetFromPatch2D, so that altitude becomes the height of the translation.
    /// </summary>
    protected Matrix4x4 GetGlobalTransformMatrix(
        int randomData,
        DecorationPrefabData prefabData,
        Matrix4x4 localToWorldMatrix,
        Vector3 offsetFromPatch2D,
        float rotation)
    {
        Matrix4x4 transformMatrix = localToWorldMatrix;

        if (prefabData.StartWithTransformations != null)
        {
            for (int index = 0; index < prefabData.StartWithTransformations.Length; ++index)
            {
                transformMatrix = prefabData.StartWithTransformations[index]
                    .ApplyTransformationToMatrix(randomData, transformMatrix, WorldPosition.Zero /*not needed for now*/);
            }
        }

        // Initialize offsets
        Vector3 additionalOffset = new Vector3(OffsetX, 0f, OffsetZ);

        // Assign position, rotation and scale according to the object transform matrix.
        Matrix4x4 globalMatrix = Matrix4x4.TRS(
            offsetFromPatch2D + additionalOffset,
            rotation == 0f ? Quaternion.identity : Quaternion.Euler(0f, rotation, 0f),
            Vector3.one);

        return globalMatrix * transformMatrix;
    }

    protected void AttachGameObjectAt(
        int row, int column,
        GameObject gameObject,
        Vector3 offsetFromPatch3D,
        PrimitiveLayerMask layerMask,
        bool tryToCombineMesh)
    {
        // Callers must pass false for tryToCombineMesh.
        Diagnostics.Assert(!tryToCombineMesh);

        // Every StartWithTransformation component on the instance is applied with the cell's
        // position before the object is placed.
        StartWithTransformation[] transformations = gameObject.GetComponents<StartWithTransformation>();
        for (int index = 0; index < transformations.Length; ++index)
        {
            transformations[index].ApplyTransformation(new WorldPosition(row, column));
        }

        // Parenting comes first so the following localPosition is relative to the patch root.
        gameObject.transform.parent = this.WorldPatch.RootedTransform;
        gameObject.transform.localPosition = offsetFromPatch3D;

        AddGameObject(row, column, gameObject, true, layerMask);
    }

    protected void AddGameObjectWithoutMeshIFN(
        int globalRow, int globalCol,
        DecorationPrefabData prefabData,
        Vector3 offsetFromPatch, PrimitiveLayerMask layerMask)
    {
        if (prefabData.GameObjectWithoutMesh)
        {
            GameObject gameObject = Object.Instantiate(prefabData.GameObjectWithoutMesh);

            AttachGameObjectAt(
                globalRow, globalCol, gameObject, offsetFromPatch, layerMask, false/*not one single mesh*/);
        }        
    }

    protected void AddGameObjectWithoutMeshIFN(
        int globalRow, int globalCol, 
        Vector3 eulerAngles,
        DecorationPrefabData prefabData,
        Vector3 offsetFromPatch, PrimitiveLayerMask layerMask)
    {
        if (prefabData.GameObjectWithoutMesh)
        {
            GameObject gameObject = Object.Instantiate(prefabData.GameObjectWithoutMesh);
            // The rotation is set while the object has no parent, and assigning the parent
            // afterwards keeps it as a world rotation.
            gameObject.transform.localRotation = Quaternion.Euler(eulerAngles);
            AttachGameObjectAt(
                globalRow, globalCol, gameObject, offsetFromPatch, layerMask, false/*not one single mesh*/);
        }
    }

    public delegate bool AcceptObjectDelegate(Matrix4x4 containerLocalToWorldMatrix, Vector3 position, Vector3 absoluteWorldPosition, out float altitude);
}
