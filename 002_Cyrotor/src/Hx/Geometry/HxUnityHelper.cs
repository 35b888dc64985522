/*
 * Copies a geometry mesh into a Unity mesh. Vertex positions are shifted by subtracting offsetX
 * and offsetZ, and normals, UVs and colors are converted element by element when present. Triangle
 * index lists are written either one per source submesh or merged through a submesh-to-material
 * table. The public method drives the private converters: each array converter allocates a new
 * Unity array of the same length and applies the matching per-element converter. Colors take one
 * of two paths, chosen by a bit in the mesh's option mask; the remapping path sends the red and
 * green bytes through idToIdMap before scaling.
 */
namespace Hx.Geometry
{
    using Cyrotor;
    using Hx.Geometry;
    using UnityEngine;

    public static class HxUnityHelper
    {
        /// <summary>
        /// Vertices are always read, so geometryMesh.Vertices must be set. Normals, UVs and Colors
        /// are optional, and when one is null the matching Unity property is not assigned.
        /// idToIdMap is read only when the option mask bit is set, and then it needs an entry for
        /// every byte value found in the red and green channels.
        /// </summary>
        public static void ApplyHxGeometryMeshDataToUnityMesh(UnityEngine.Mesh unityMesh, Hx.Geometry.Mesh geometryMesh, int[] indexSubMeshToMaterialIndex, float offsetX, float offsetZ, byte[] idToIdMap)
        {
            unityMesh.vertices = ConvertHxGeometryVector3ArrayToUnityEngineVector3Array(ref geometryMesh.Vertices, offsetX, offsetZ);
            if (geometryMesh.Normals != null)
            {
                // Offsets are zero here because translating a direction would change it, so only
                // positions are shifted.
                unityMesh.normals = ConvertHxGeometryVector3ArrayToUnityEngineVector3Array(ref geometryMesh.Normals, 0f, 0f);
            }
            if (geometryMesh.UVs != null)
            {
                unityMesh.uv = ConvertHxGeometryVector2ArrayToUnityEngineVector2Array(ref geometryMesh.UVs);
            }
            if (geometryMesh.Colors != null)
            {
                // With this option bit set, the red and green bytes are remapped through
                // idToIdMap, while blue and alpha are scaled unchanged.
                if ((geometryMesh.OptionMasks & WorldMeshes.EncodingValues.ColorContainTerrainIndexMeshOptionMask) != 0)
                {
                    unityMesh.colors = ConvertHxGeometryByte4ArrayToUnityEngineColorArrayWithIdToIdMapConversion(ref geometryMesh.Colors, idToIdMap);
                }
                else
                {
                    unityMesh.colors = ConvertHxGeometryByte4ArrayToUnityEngineColorArray(ref geometryMesh.Colors);
                }
            }
            // Without a table, Unity submesh i receives the indices of geometry submesh i
            // unchanged.
            if (indexSubMeshToMaterialIndex == null)
            {
                unityMesh.subMeshCount = geometryMesh.SubMeshes.Length;
                for (int index = 0; index < geometryMesh.SubMeshes.Length; index++)
                {
                    unityMesh.SetTriangles(geometryMesh.SubMeshes[index].Indices, index);
                }
            }
            else
            {
                // The Unity submesh count is the largest table value plus one, so a table [0, 2,
                // 0] gives 3 and an empty table gives 0 submeshes.
                int unimatSubMeshCount = 0;
                for (int index = 0; index < indexSubMeshToMaterialIndex.Length; index++)
                {
                    if (indexSubMeshToMaterialIndex[index] + 1 > unimatSubMeshCount)
                    {
                        unimatSubMeshCount = indexSubMeshToMaterialIndex[index] + 1;
                    }
                }
                unityMesh.subMeshCount = unimatSubMeshCount;
                // Each Unity submesh gathers every geometry submesh whose table entry equals its
                // index. The asserts below require at least one such source with indices, so every
                // value from 0 up to the largest must appear in the table: with [0, 2, 0], target
                // 1 has no source.
                for (int unimatSubIndex = 0; unimatSubIndex < unimatSubMeshCount; unimatSubIndex++)
                {
                    int subCount = 0;
                    int subIndicesSize = 0;
                    int subIndexFirst = -1;
                    for (int index = 0; index < indexSubMeshToMaterialIndex.Length; index++)
                    {
                        if (indexSubMeshToMaterialIndex[index] == unimatSubIndex)
                        {
                            // This is overwritten on each match, so it names the only source just
                            // when subCount is 1, which is the one case that reads it.
                            subIndexFirst = index;
                            subIndicesSize += geometryMesh.SubMeshes[index].Indices.Length;
                            subCount++;
                        }
                    }
                    Diagnostics.Assert(subCount > 0);
                    Diagnostics.Assert(subIndicesSize > 0);
                    Diagnostics.Assert(subIndexFirst >= 0);
                    // A single source is passed as it is, with no concatenation buffer.
                    if (subCount == 1)
                    {
                        Diagnostics.Assert(subIndicesSize == geometryMesh.SubMeshes[subIndexFirst].Indices.Length);
                        unityMesh.SetTriangles(geometryMesh.SubMeshes[subIndexFirst].Indices, unimatSubIndex);
                    }
                    else
                    {
                        // Several sources are concatenated in ascending geometry submesh order:
                        // for table [0, 2, 0], target 0 gets submesh 0's indices followed by
                        // submesh 2's.
                        int[] subIndices = new int[subIndicesSize];
                        int copyOffset = 0;
                        for (int index = 0; index < indexSubMeshToMaterialIndex.Length; index++)
                        {
                            if (indexSubMeshToMaterialIndex[index] == unimatSubIndex)
                            {
                                Diagnostics.Assert((subIndices.Length >= copyOffset + geometryMesh.SubMeshes[index].Indices.Length));
                                geometryMesh.SubMeshes[index].Indices.CopyTo(subIndices, copyOffset);
                                copyOffset += geometryMesh.SubMeshes[index].Indices.Length;
                            }
                        }
                        Diagnostics.Assert(copyOffset == subIndices.Length);
                        unityMesh.SetTriangles(subIndices, unimatSubIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Subtracts the offsets from X and Z only and keeps Y as it is.
        /// </summary>
        private static UnityEngine.Vector3 ConvertHxGeometryVector3ToUnityEngineVector3(Hx.Geometry.Vector3 value, float offsetX, float offsetZ)
        {
            UnityEngine.Vector3 rvalue = new UnityEngine.Vector3(value.X - offsetX, value.Y, value.Z - offsetZ);
            return rvalue;
        }

        private static UnityEngine.Vector2 ConvertHxGeometryVector2ToUnityEngineVector2(Hx.Geometry.Vector2 value)
        {
            UnityEngine.Vector2 rvalue = new UnityEngine.Vector2(value.X, value.Y);
            return rvalue;
        }

        /// <summary>
        /// Each byte from 0 to 255 maps linearly onto 0 to 1, so 128 becomes about 0.502.
        /// </summary>
        private static UnityEngine.Color ConvertHxGeometryByte4ToUnityEngineColor(Hx.Geometry.Byte4 value)
        {
            UnityEngine.Color rvalue;
            rvalue.r = value.X / 255.0f;
            rvalue.g = value.Y / 255.0f;
            rvalue.b = value.Z / 255.0f;
            rvalue.a = value.W / 255.0f;
            return rvalue;
        }

        /// <summary>
        /// The red and green bytes are used as indices into idToIdMap and the mapped byte is
        /// scaled; blue and alpha are scaled directly, as in the plain converter.
        /// </summary>
        private static UnityEngine.Color ConvertHxGeometryByte4ToUnityEngineColorWithIdToIdMapConversion(Hx.Geometry.Byte4 value, byte[] idToIdMap)
        {
            UnityEngine.Color rvalue;
            rvalue.r = idToIdMap[value.X] / 255.0f;
            rvalue.g = idToIdMap[value.Y] / 255.0f;
            rvalue.b = value.Z / 255.0f;
            rvalue.a = value.W / 255.0f;
            return rvalue;
        }

        /// <summary>
        /// The ref arrays are only read, and each converter returns a fresh Unity array of equal
        /// length.
        /// </summary>
        private static UnityEngine.Vector3[] ConvertHxGeometryVector3ArrayToUnityEngineVector3Array(ref Hx.Geometry.Vector3[] array, float offsetX, float offsetZ)
        {
            UnityEngine.Vector3[] rvalue = new UnityEngine.Vector3[array.Length];
            for (int index = 0; index < array.Length; index++)
            {
                rvalue[index] = ConvertHxGeometryVector3ToUnityEngineVector3(array[index], offsetX, offsetZ);
            }
            return rvalue;
        }

        private static UnityEngine.Vector2[] ConvertHxGeometryVector2ArrayToUnityEngineVector2Array(ref Hx.Geometry.Vector2[] array)
        {
            UnityEngine.Vector2[] rvalue = new UnityEngine.Vector2[array.Length];
            for (int index = 0; index < array.Length; index++)
            {
                rvalue[index] = ConvertHxGeometryVector2ToUnityEngineVector2(array[index]);
            }
            return rvalue;
        }

        private static UnityEngine.Color[] ConvertHxGeometryByte4ArrayToUnityEngineColorArrayWithIdToIdMapConversion(ref Hx.Geometry.Byte4[] array, byte[] idToIdMap)
        {
            UnityEngine.Color[] rvalue = new UnityEngine.Color[array.Length];
            for (int index = 0; index < array.Length; index++)
            {
                rvalue[index] = ConvertHxGeometryByte4ToUnityEngineColorWithIdToIdMapConversion(array[index], idToIdMap);
            }
            return rvalue;
        }

        private static UnityEngine.Color[] ConvertHxGeometryByte4ArrayToUnityEngineColorArray(ref Hx.Geometry.Byte4[] array)
        {
            UnityEngine.Color[] rvalue = new UnityEngine.Color[array.Length];
            for (int index = 0; index < array.Length; index++)
            {
                rvalue[index] = ConvertHxGeometryByte4ToUnityEngineColor(array[index]);
            }
            return rvalue;
        }
    }
}
