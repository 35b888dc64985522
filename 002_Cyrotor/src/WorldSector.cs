/*
 * Keeps a local axis-aligned bounding box for a sector in a transform hierarchy and tests it
 * against camera frustum planes. Awake caches the transform and takes the parent sector from the
 * parent transform. SetBBox replaces the box and AddBBox grows it. Both pass the incoming box,
 * shifted by the local position, to the parent, so each ancestor's box grows to enclose its
 * descendants. WorldTranslationCount is read up the parent chain, and Unload drops the cached
 * references.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class WorldSector : Cyrotor.Unity.Framework.Behaviour
{
    public virtual Transform Transform { get; private set; }
    /// <summary>
    /// The box is stored as center and size in this sector's local space, not as min and max
    /// corners.
    /// </summary>
    public Bounds LocalBounds { get { return new Bounds(this.localBoundCenter, this.localBoundSize); } }
    public WorldSector WorldSectorParent { get { return this.worldSectorParent; } }
    public virtual int WorldTranslationCount
    {
        get
        {
            if (this.worldSectorParent != null)
            {
                return this.worldSectorParent.WorldTranslationCount;
            }

            // Reached at a parentless sector whose subclass does not override the property; after
            // the assert it returns 0.
            Diagnostics.Assert(false);
            return 0;
        }

        set { Diagnostics.Assert(false); }
    }

    public bool LastFrameVisibility = false;
    public int LastFrameUpdateVisibilityRendererRefreshDate = -1;

    private Vector3 localBoundCenter, localBoundSize;
    private WorldSector worldSectorParent = null;

    public virtual bool Cull(Plane[] planes)
    {
        Vector3 position = this.transform.position;
        // Only the world position offsets the box, so the transform's rotation and scale are not
        // applied to it.
        Bounds bound = new Bounds(this.localBoundCenter + position, this.localBoundSize);
        return GeometryUtility.TestPlanesAABB(planes, bound);
    }

    public void SetBBox(Vector3 bboxMin, Vector3 bboxMax)
    {
        // Example: min (0,0,0) and max (2,4,6) give center (1,2,3) and size (2,4,6).
        this.localBoundCenter = 0.5f * (bboxMax + bboxMin);
        this.localBoundSize = bboxMax - bboxMin;

        if (this.WorldSectorParent != null)
        {
            Vector3 localPosition = this.transform.localPosition;
            // The parent's box lives in the parent's local space, so the child's local position
            // shifts the corners before they are merged there.
            this.WorldSectorParent.AddBBox(localPosition + bboxMin, localPosition + bboxMax);
        }
    }

    public virtual void AddBBox(Vector3 bboxMin, Vector3 bboxMax)
    {
        // Current corners are rebuilt from center and size and united component-wise. Example:
        // center 1 and size 2 span [0,2]; adding [1,5] gives [0,5], center 2.5, size 5. Before any
        // SetBBox the fields are zero, so the union also takes in the local origin.
        Vector3 bMin1 = this.localBoundCenter - 0.5f * this.localBoundSize;
        Vector3 bMax1 = this.localBoundCenter + 0.5f * this.localBoundSize;
        Vector3 bMin = Vector3.Min(bMin1, bboxMin);
        Vector3 bMax = Vector3.Max(bMax1, bboxMax);
        this.localBoundCenter = 0.5f * (bMax + bMin);
        this.localBoundSize = bMax - bMin;

        if (this.WorldSectorParent != null)
        {
            Vector3 localPosition = this.transform.localPosition;
            // Only the added box moves up, not the merged one; earlier contributions already
            // reached the parent when they were added.
            this.WorldSectorParent.AddBBox(localPosition + bboxMin, localPosition + bboxMax);
        }
    }

    public virtual void EachFrameUpdate(Camera camera, Plane[] frustum, ulong layerMask, int frameInfoFlags, List<Primitive.DrawLog> optionalDrawLog) { }

    public virtual void Unload()
    {
        this.Transform = null;
        this.worldSectorParent = null;
    }

    protected override void Awake()
    {
        base.Awake();
        this.Transform = this.transform;
        // A sector at the scene root has no parent transform, so it has no parent sector.
        this.worldSectorParent = this.gameObject.transform.parent != null ? this.gameObject.transform.parent.GetComponent<WorldSector>() : null;
        if (this.worldSectorParent == this)
        {
            this.worldSectorParent = null;
        }
    }
}
