using UnityEngine;
using System;
using System.Collections.Generic;
using Cyrotor;

/// <summary>
/// A mesh that can be generated each frame. 
/// Try to generate it dynamically when you have Dirty flags only.
/// </summary>
public class AgeMesh
{
    #region Public constants

    /// <summary>
    /// Structure has changed so triangles need to be generated again.
    /// If vertices are dirty as well then uv and colors lists need to be regenerated.
    /// </summary>
    public const int DirtyStructure    = 1 << 0;

    /// <summary>
    /// Vertices have changed so new vertices list must be regenerated.
    /// If structure is dirty as well then uv and color lists need to be regenerated.
    /// </summary>
    public const int DirtyVertex       = 1 << 1;

    /// <summary>
    /// Colors per vertex have changed so new color list must be regenerated.
    /// </summary>
    public const int DirtyColor        = 1 << 2;

    /// <summary>
    /// Uv per vertex have changed and new uv list must be regenerated.
    /// </summary>
    public const int DirtyUv           = 1 << 3;

    /// <summary>
    /// Second Uv per vertex have changed and new uv2 list must be regenerated.
    /// </summary>
    public const int DirtyUv2          = 1 << 4;
        
    #endregion
        
    #region Private variables
    
    private int dirtyFlags;
    private Mesh mesh;
    private List<Vector3> vertexList;
    private List<Color> colorList;
    private List<Vector2> uvList;
    private List<Vector2> uv2List;
    private List<int> quadList;

    // Debug only list not included in dirty update
    List<AgePrimitive> debugPrimitivesList;
    Vector3[] vertexArray;
    Color[] colorArray;
    Vector2[] uvArray;
    Vector2[] uv2Array;
    int[] quadArray;

    #endregion
    
    #region Public accessors
    
    public int DirtyFlags
    {
        get { return dirtyFlags; }
        private set { }
    }

    public List<Vector3> VertexList
    {
        get { return vertexList; }
        private set { }
    }
    
    public List<Color> ColorList
    {
        get { return colorList; }
        private set { }
    }
    
    public List<Vector2> UvList
    {
        get { return uvList; }
        private set { }
    }
    
    public List<Vector2> Uv2List
    {
        get { return uv2List; }
        private set { }
    }
    
    public List<int> QuadList
    {
        get { return quadList; }
        private set { }
    }
        
    /// <summary>
    /// List of debug primitives that can be appended by the mesh builder, for debugging purpose.
    /// Not included in the dirty flags presently.
    /// </summary>
    public List<AgePrimitive> DebugPrimitivesList
    {
        get 
        { 
            // Created on first access only, so meshes that never use debug primitives allocate
            // nothing.
            if (debugPrimitivesList == null) debugPrimitivesList = new List<AgePrimitive>();
            return debugPrimitivesList;
        }
        private set { }
    }

    #endregion

    #region Constructor
    public AgeMesh()
        : base()
    {
        // Starts with structure dirty, so the first BeginBuilding clears every list and the first
        // EndBuilding pushes them all to the mesh.
        dirtyFlags = DirtyStructure;
        mesh = new Mesh();
        vertexList = new List<Vector3>();
        colorList = new List<Color>();
        uvList = new List<Vector2>();
        uv2List = new List<Vector2>();
        quadList = new List<int>();
    }
    #endregion
    
    #region Public functions

    /// <summary>
    /// Call before building the lists.
    /// </summary>
    public void BeginBuilding()
    {
        // if structure is dirty then need to reset indices list
        // And probably also lists of vertices, colours, uv and uv2
        // if structure is indeed dirty
        if ((dirtyFlags & DirtyStructure) != 0)
        {
            // A structure change invalidates every per-vertex list, so all of them are rebuilt
            // rather than only the ones marked.
            dirtyFlags |= DirtyVertex;
            dirtyFlags |= DirtyColor;
            dirtyFlags |= DirtyUv;
            dirtyFlags |= DirtyUv2;
            
            quadList.Clear();
            // Clearing the mesh drops its old vertices and indices together, so stale indices
            // never point past the new vertex data.
            mesh.Clear();
        }

        if ((dirtyFlags & DirtyVertex) != 0)
        {
            // New vertices always rebuild uv2 as well, while colors and uvs are kept unless they
            // are marked themselves.
            dirtyFlags |= DirtyUv2;
            vertexList.Clear();
        }

        if ((dirtyFlags & DirtyColor) != 0)
        {
            colorList.Clear();
        }

        if ((dirtyFlags & DirtyUv) != 0)
        {
            uvList.Clear();
        }

        if ((dirtyFlags & DirtyUv2) != 0)
        {
            uv2List.Clear();
        }
    }

    /// <summary>
    /// Destroy internal mesh
    /// </summary>
    public void Dispose()
    {
        if (mesh != null)
        {
            // A Mesh is a Unity object that must be destroyed explicitly, and nulling it makes a
            // second Dispose do nothing.
            UnityEngine.Object.DestroyImmediate(mesh);
            mesh = null;
        }
    }

    /// <summary>
    /// Draw mesh.
    /// This function only issues a draw call.
    /// The mesh needs to be updated with EndBuilding for this function
    /// to be able to display anything.
    /// </summary>
    public virtual void Draw()
    {
        // The identity matrix means vertices are drawn exactly as stored, with no transform.
        Graphics.DrawMeshNow(mesh, Matrix4x4.identity);
    }

    /// <summary>
    /// Call after building to update the mesh.
    /// </summary>
    public void EndBuilding()
    {
        // With no flags set, the mesh keeps what was pushed last time.
        if (dirtyFlags == 0) return;
        
        bool updatedTriangles = false;
        
        // When the vertex count shrinks, update indices first so they stay in range
        if ((dirtyFlags & DirtyVertex) != 0 && (dirtyFlags & DirtyStructure) != 0)
        {
            int nv = vertexList.Count;
            // If BeginBuilding cleared the mesh, this is zero, so the branch is skipped and
            // indices are set at the end.
            int ov = mesh.vertexCount;
            if (nv < ov)
            {
                UpdateArray<int>(ref quadArray, quadList);
                
                mesh.SetIndices(quadArray, MeshTopology.Quads, 0);
                
                updatedTriangles = true;
            }
        }
        
        if ((dirtyFlags & DirtyVertex) != 0)
        {            
            // Vertices may only shrink below the mesh's current count once the indices have been
            // replaced above.
            Diagnostics.Assert(vertexList.Count >= mesh.vertexCount || updatedTriangles);
            
            UpdateArray<Vector3>(ref vertexArray, vertexList);
            mesh.vertices = vertexArray;        
        }
        
        if ((dirtyFlags & DirtyColor) != 0)
        {
            // A count mismatch is only logged; the list is still pushed as it is.
            if (colorList.Count != vertexList.Count)
            {
                Diagnostics.LogWarning("Invalid number of color");
            }
            
            UpdateArray<Color>(ref colorArray, colorList);
            mesh.colors = colorArray;           
        }

        if ((dirtyFlags & DirtyUv) != 0)
        {
            if (uvList.Count != vertexList.Count)
            {
                Diagnostics.LogWarning("Invalid number of uv");
            }
            
            UpdateArray<Vector2>(ref uvArray, uvList);
            mesh.uv = uvArray;
        }
        
        if ((dirtyFlags & DirtyUv2) != 0)
        {
            if (uv2List.Count != vertexList.Count)
            {
                Diagnostics.LogWarning("Invalid number of uv2");
            }
            
            UpdateArray<Vector2>(ref uv2Array, uv2List);
            mesh.uv2 = uv2Array;
        }                    

        // Indices are set after the vertices so they refer to vertices the mesh already holds,
        // unless they were already set for a shrinking mesh.
        if ((dirtyFlags & DirtyStructure) != 0 && !updatedTriangles)
        {            
            UpdateArray<int>(ref quadArray, quadList);
            mesh.SetIndices(quadArray, MeshTopology.Quads, 0);
        }
        
        // Every flag is cleared here, so changes marked before the next BeginBuilding are the only
        // ones rebuilt.
        dirtyFlags = 0;
    }

    /// <summary>
    /// Call to mark structure as dirty. This means that the mesh needs to be rebuild entirely.
    /// If structure is dirty, then no need to mark also the other dirty flags because everything
    /// gets recomputed anyway. The mesh builder takes into account this and redo lists of vertices, indices, colors,
    /// and uvs, in that case.
    /// </summary>
    public void MarkDirtyStructure()
    {
        dirtyFlags |= DirtyStructure;
    }
    
    /// <summary>
    /// Call to mark colors as dirty. This means that the list of color per vertex will be regenerated only.
    /// </summary>
    public void MarkDirtyColor()
    {
        dirtyFlags |= DirtyColor;
    }
    
    /// <summary>
    /// Call to mark vertices as dirty. This means that the list of vertices will be regenerated only.
    /// The lists of uvs and colors will also need to be regenerated probably.
    /// </summary>
    public void MarkDirtyVertex()
    {
        dirtyFlags |= DirtyVertex;
    }
    
    /// <summary>
    /// Call to mark uvs as dirty. This means that the list of uvs per vertex will be regenerated only.
    /// </summary>
    public void MarkDirtyUv()
    {
        dirtyFlags |= DirtyUv;
    }

    /// <summary>
    /// Call to mark uv2s as dirty. This means that the list of uv2 will be regenerated only.
    /// </summary>
    public void MarkDirtyUv2()
    {
        dirtyFlags |= DirtyUv2;
    }

    #endregion

    #region Private functions

    /// <summary>
    /// Fetch UMask coordinate from x screen coordinate
    /// </summary>
    private float FetchUMask(float x, AgeRenderInfo renderInfo)
    {
        // Measured from the clip's left edge, x equal to Clip.x yields ClipTexOffset, and each
        // unit to the right adds InvClipWidth * ClipTexSpan.
        return (x - renderInfo.Clip.x) * renderInfo.InvClipWidth * renderInfo.MeshBuilder.ClipTexSpan +
          renderInfo.MeshBuilder.ClipTexOffset;
    }
    
    /// <summary>
    /// Fetch VMask coordinate from y screen coordinate
    /// </summary>
    private float FetchVMask(float y, AgeRenderInfo renderInfo)
    {
        // Y is flipped, so y equal to RenderArea.height + 1 - Clip.y yields ClipTexOffset, and
        // larger y gives a smaller V.
        return (renderInfo.RenderArea.height + 1 - renderInfo.Clip.y - y) * renderInfo.InvClipHeight * 
          renderInfo.MeshBuilder.ClipTexSpan + renderInfo.MeshBuilder.ClipTexOffset;
    }

    /// <summary>
    /// Update array from list.
    /// Create an array from list if the array is null or not the expected size.
    /// </summary>
    private void UpdateArray<T>(ref T[] array, List<T> list)
    {
        if (array == null) 
        { 
            // An empty list yields a zero-length array, not null.
            array = list.ToArray();
        }
        else if (list.Count != array.Length)
        {
            // A new array is made when the length differs, because the length assigned to the mesh
            // sets its element count.
            array = list.ToArray();
        }
        else
        {
            // With an unchanged length, the existing array is reused, avoiding an allocation on
            // every rebuild.
            for (int i = 0; i < list.Count; ++i)
            {
                array[i] = list[i];
            }
        }
    }

    #endregion
}
