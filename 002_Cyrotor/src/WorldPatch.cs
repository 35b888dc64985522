/*
 * A world sector for one grid cell that records its row and column, hexa extents and 2D world
 * position, and owns a list of patch renderers built by reflection. Initialize must run first: it
 * sets the bounding box and the root object, and RootedTransform asserts that the root is set.
 * Each frame, Cull may toggle the root's active state and EachFrameUpdate merges the renderers'
 * dirty flags. Unload clears and unloads the renderers and drops the root. Dispose only drops the
 * references.
 */
using Cyrotor;
using System;
using System.Collections.Generic;
using UnityEngine;

public class WorldPatch : WorldSector, IDisposable
{
    public int ColumnIndex
    {
        get;
        private set;
    }

    public int RowIndex
    {
        get;
        private set;
    }

    public int UpperHexaRow
    {
        get;
        private set;
    }

    public int UpperHexaColumn
    {
        get;
        private set;
    }

    public int ColumnHexaCount
    {
        get;
        private set;
    }

    public int RowHexaCount
    {
        get;
        private set;
    }

    public bool IsDirty
    {
        get;
        private set;
    }

    /// <summary>
    /// Valid only between Initialize and Unload or Dispose, which both null the transform.
    /// </summary>
    public UnityEngine.Transform RootedTransform
    {
        get
        {
            Diagnostics.Assert(this.rootTransform != null);

            return this.rootTransform;
        }
    }

    public override UnityEngine.Transform Transform
    {
        get
        {
            return this.RootedTransform;
        }
    }

    public WorldColumn WorldColumn
    {
        get
        {
            return this.WorldSectorParent as WorldColumn;
        }
    }

    public Vector3 AbsoluteWorldPosition2D
    {
        get;
        private set;
    }

    protected bool Disposed
    {
        get;
        private set;
    }

    public void AddPatchRenderer(Type patchRendererType, WorldViewTechnique technique)
    {
        // Passing true lets non-public parameterless constructors be used; a type not deriving
        // from PatchRenderer gives null from the cast and is skipped.
        PatchRenderer patchRenderer = Activator.CreateInstance(patchRendererType, true) as PatchRenderer;

        if (patchRenderer != null)
        {
            patchRenderer.Initialize(this, technique);

            // Created on first add; Unload sets it back to null, so later adds start a fresh list.
            if (this.patchRenderers == null)
            {
                this.patchRenderers = new List<PatchRenderer>();
            }

            this.patchRenderers.Add(patchRenderer);
        }
    }

    public override bool Cull(Plane[] planes)
    {
        bool cull = base.Cull(planes);

        // The root's active state is set to the base result, so true makes it active. This happens
        // only for a root supplied from outside, and only when the state would change.
        if ((this.root != null) && (this.root.activeSelf != cull) && this.deactivateWhenNotInView)
        {
            this.root.SetActive(cull);
        }

        return cull;
    }

    public void Dispose()
    {
        this.Dispose(true);
    }

    public override void EachFrameUpdate(Camera camera, Plane[] frustum, ulong layerMask, int frameInfoFlags, List<Primitive.DrawLog> optionalDrawLog)
    {
        if (this.patchRenderers != null)
        {
            // If there are no renderers, IsDirty keeps its old value. Otherwise it ends true if
            // any renderer reports true, and every renderer is still called because |= does not
            // short-circuit.
            this.IsDirty = false;
            for (int i = 0; i < this.patchRenderers.Count; i++)
            {
                this.IsDirty |= this.patchRenderers[i].EachFrameUpdate(camera, frustum, layerMask, frameInfoFlags, optionalDrawLog);
            }
        }
    }

    public void Initialize(int rowIndex, int columnIndex, int rowCount, int columnCount, int upperHexaRow, int upperHexaColumn, Vector3 absoluteWorldPosition2D, Vector3 worldPatchSize, UnityEngine.Transform rootTransform)
    {
        this.RowIndex = rowIndex;
        this.ColumnIndex = columnIndex;
        this.RowHexaCount = rowCount;
        this.ColumnHexaCount = columnCount;
        this.UpperHexaRow = upperHexaRow;
        this.UpperHexaColumn = upperHexaColumn;
        this.AbsoluteWorldPosition2D = absoluteWorldPosition2D;
        float val = -0.05f;
        // The box center sits at least 0.05 below the origin: a height of 10 gives y = -5 with
        // half-height 5, while a height of 0.04 gives y = -0.05.
        float y = Math.Min(val, -worldPatchSize.y * 0.5f);
        Vector3 center = new Vector3(0f, y, 0f);
        Vector3 size = new Vector3(worldPatchSize.x, worldPatchSize.y * 0.5f, worldPatchSize.z);
        this.SetBBox(center, size);

        // Only an external root is hidden when out of view; the patch's own GameObject is never
        // toggled by Cull.
        if (rootTransform != null)
        {
            this.rootTransform = rootTransform;
            this.root = rootTransform.gameObject;
            this.deactivateWhenNotInView = true;
        }
        else
        {
            this.rootTransform = this.gameObject.transform;
            this.root = this.gameObject;
        }

        this.loaded = true;
    }

    public override void Unload()
    {
        base.Unload();

        if (this.patchRenderers != null)
        {
            // Every renderer is cleared before any renderer is unloaded.
            foreach (PatchRenderer patchRenderer in this.patchRenderers)
            {
                patchRenderer.Clear();
            }

            foreach (PatchRenderer patchRenderer in this.patchRenderers)
            {
                patchRenderer.Unload();
            }

            this.patchRenderers.Clear();
            this.patchRenderers = null;
        }

        this.root = null;
        this.rootTransform = null;
        this.loaded = false;
    }

    public void Invalidate(ulong layerMask)
    {
        // Set even when there are no renderers, so callers see the patch as dirty until the next
        // EachFrameUpdate that has renderers.
        this.IsDirty = true;

        if (this.patchRenderers != null)
        {
            for (int i = 0; i < this.patchRenderers.Count; i++)
            {
                this.patchRenderers[i].Invalidate(layerMask);
            }
        }
    }

    /// <summary>
    /// Returns the first renderer, in the order added, whose type is T or derives from it.
    /// </summary>
    internal bool TryGetPatchRenderer<T>(out T patchRenderer) where T : PatchRenderer
    {
        if (this.patchRenderers != null)
        {
            for (int i = 0; i < this.patchRenderers.Count; i++)
            {
                Type type = typeof(T);

                if (type.IsAssignableFrom(this.patchRenderers[i].GetType()))
                {
                    patchRenderer = (this.patchRenderers[i] as T);
                    return true;
                }
            }
        }

        patchRenderer = (default(T));
        return false;
    }

    protected override void Awake()
    {
        base.Awake();
    }

    protected virtual void Dispose(bool disposing)
    {
        // The Disposed flag makes later calls no-ops; references are dropped only if the patch is
        // still loaded.
        if (!this.Disposed)
        {
            if (disposing)
            {
                if (this.loaded)
                {
                    this.patchRenderers = null;
                    this.root = null;
                    this.rootTransform = null;
                    this.loaded = false;
                }
            }

            Disposed = true;
        }
    }

    protected virtual void OnDestroy()
    {
        // Unity calls OnDestroy when the object is destroyed, which routes into Dispose.
        this.Dispose();
    }

    private List<PatchRenderer> patchRenderers;

    private UnityEngine.GameObject root;
    private UnityEngine.Transform rootTransform;
    private bool deactivateWhenNotInView;

    private bool loaded;
}
