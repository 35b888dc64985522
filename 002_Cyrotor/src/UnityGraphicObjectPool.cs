using System.Collections.Generic;
using Cyrotor;
using UnityEngine;

/// <summary>
/// The pool of the meshes the world view builds each time a patch or an entity is regenerated:
/// a mesh handed back is emptied and kept, one stack for each primitive layer, and given again
/// to the next primitive of that layer. Meshes that belong to prefabs (external meshes) are
/// known to the pool so that they are never emptied or pooled when a primitive that shares them
/// hands them back.
/// </summary>
public class UnityGraphicObjectPool
{
	private static readonly UnityGraphicObjectPool singleton = new UnityGraphicObjectPool();

	private readonly Dictionary<PrimitiveLayerMask, Stack<Mesh>> freeMeshesByLayer = new Dictionary<PrimitiveLayerMask, Stack<Mesh>>();

	private readonly HashSet<Mesh> pooledMeshes = new HashSet<Mesh>();

	private readonly HashSet<Mesh> externalMeshes = new HashSet<Mesh>();

	private int createdMeshCount;

	public static UnityGraphicObjectPool Singleton
	{
		get
		{
			return UnityGraphicObjectPool.singleton;
		}
	}

	/// <summary>
	/// An empty mesh for a primitive of that layer: one handed back earlier when there is one,
	/// a new one otherwise.
	/// </summary>
	public Mesh GetOrCreateMesh(PrimitiveLayerMask layerMask)
	{
		Stack<Mesh> freeMeshes;
		if (this.freeMeshesByLayer.TryGetValue(layerMask, out freeMeshes) && freeMeshes.Count > 0)
		{
			Mesh pooledMesh = freeMeshes.Pop();
			this.pooledMeshes.Remove(pooledMesh);
			return pooledMesh;
		}

		Mesh mesh = new Mesh();
		mesh.name = string.Format("Pooled {0} #{1}", layerMask, this.createdMeshCount);
		this.createdMeshCount++;
		return mesh;
	}

	/// <summary>
	/// Hands a mesh back: it is emptied and kept for the next primitive of that layer. External
	/// meshes (prefab meshes) and meshes already handed back are left as they are.
	/// </summary>
	public void Release(Mesh mesh, PrimitiveLayerMask layerMask)
	{
		if (mesh == null || this.externalMeshes.Contains(mesh))
		{
			return;
		}

		if (!this.pooledMeshes.Add(mesh))
		{
			Diagnostics.LogWarning("The mesh '{0}' has been released twice.", mesh.name);
			return;
		}

		mesh.Clear(false);
		Stack<Mesh> freeMeshes;
		if (!this.freeMeshesByLayer.TryGetValue(layerMask, out freeMeshes))
		{
			freeMeshes = new Stack<Mesh>();
			this.freeMeshesByLayer.Add(layerMask, freeMeshes);
		}

		freeMeshes.Push(mesh);
	}

	/// <summary>
	/// Records a mesh the pool did not create (a prefab's shared mesh), if it is not known yet,
	/// so that releasing it later leaves it whole.
	/// </summary>
	public void AddExternalMeshIFN(Mesh mesh)
	{
		if (mesh == null)
		{
			return;
		}

		this.externalMeshes.Add(mesh);
	}
}
