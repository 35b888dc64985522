using System;
using System.Collections.Generic;
using Cyrotor;
using UnityEngine;

/// <summary>
/// The instanced meshes of a world view technique: the objects that can be instanced (one or more
/// meshes with a material, registered once under a name), and the blocks of instances the patch
/// renderers fill, each filed under a matrix index (0: the world copy nearest the camera, 1: its
/// wrapped neighbour). Each frame the holders are cleared, given the wrapping matrix, closed on the
/// layers the player may see, then drawn in batches of at most the object's batch size.
/// </summary>
public class InstanciedMeshHolders
{
	/// <summary>
	/// The width, in pixels, of a line of instance data: a batch holds as many instances as a line
	/// has room for.
	/// </summary>
	public int BigLineWidthInPixels = 4096;

	private readonly List<InstanciedMeshHolders.ObjectInfos> objectInfos = new List<InstanciedMeshHolders.ObjectInfos>();

	private readonly Dictionary<string, int> objectInfosIndexByName = new Dictionary<string, int>();

	private readonly InstanciedMeshBlock[] blockListHeads = new InstanciedMeshBlock[2];

	private readonly Stack<InstanciedMeshBlock> pool = new Stack<InstanciedMeshBlock>();

	private readonly List<InstanciedMeshBlock> closedBlocks = new List<InstanciedMeshBlock>();

	private readonly Matrix4x4[] matrices = new Matrix4x4[]
	{
		Matrix4x4.identity,
		Matrix4x4.identity
	};

	private Vector3 offset;

	public InstanciedMeshHolders()
	{
		InstanciedMeshBlock.PrepareInstanciedMeshBlockMemoryIFN();
	}

	/// <summary>
	/// The number of draw calls the last Draw made.
	/// </summary>
	public int DrawCall { get; private set; }

	public int MaxPerBigLineInstance(int pixelsPerInstance)
	{
		if (pixelsPerInstance <= 0)
		{
			throw new ArgumentOutOfRangeException("pixelsPerInstance");
		}
		return this.BigLineWidthInPixels / pixelsPerInstance;
	}

	/// <summary>
	/// The index of the object registered under that name with those settings; -1 when there is
	/// none.
	/// </summary>
	public int RetrieveMeshIndex(string name, int pixelsPerInstance, Matrix4x4 transformation, Material material, int maxPerBatch)
	{
		int index;
		if (name == null || !this.objectInfosIndexByName.TryGetValue(InstanciedMeshHolders.MakeKey(name, pixelsPerInstance, material), out index))
		{
			return -1;
		}
		InstanciedMeshHolders.ObjectInfos infos = this.objectInfos[index];
		if (infos.Transformation != transformation || infos.MaxPerBatch < maxPerBatch)
		{
			return -1;
		}
		return index;
	}

	/// <summary>
	/// Registers an object of one mesh, under the mesh's name.
	/// </summary>
	public int AddSmallMesh(InstanciedMeshHolders.MeshAndSubMeshIndex mesh, int pixelsPerInstance, Matrix4x4 transformation, Material material, int maxPerBatch)
	{
		if (mesh.Mesh == null)
		{
			throw new ArgumentNullException("mesh");
		}
		return this.AddSmallMeshes(mesh.Mesh.name, new List<InstanciedMeshHolders.MeshAndSubMeshIndex>
		{
			mesh
		}, pixelsPerInstance, transformation, new List<Matrix4x4>
		{
			Matrix4x4.identity
		}, material, maxPerBatch);
	}

	/// <summary>
	/// Registers an object of several meshes (its parts, each with its own transformation), under
	/// the name given; an object already registered under that name is replaced.
	/// </summary>
	public int AddSmallMeshes(string name, List<InstanciedMeshHolders.MeshAndSubMeshIndex> meshes, int pixelsPerInstance, Matrix4x4 transformation, List<Matrix4x4> transformations, Material material, int maxPerBatch)
	{
		if (string.IsNullOrEmpty(name))
		{
			throw new ArgumentException("An instanced object needs a name.", "name");
		}
		if (meshes == null || meshes.Count == 0)
		{
			throw new ArgumentException("An instanced object needs a mesh.", "meshes");
		}
		if (transformations == null || transformations.Count != meshes.Count)
		{
			throw new ArgumentException("Each mesh needs its transformation.", "transformations");
		}
		InstanciedMeshHolders.ObjectInfos infos = new InstanciedMeshHolders.ObjectInfos
		{
			Name = name,
			PixelsPerInstance = pixelsPerInstance,
			Transformation = transformation,
			InverseTransformation = transformation.inverse,
			Material = material,
			MaxPerBatch = Math.Max(1, maxPerBatch),
			Meshes = new List<InstanciedMeshHolders.MeshAndSubMeshIndex>(meshes),
			MeshTransformations = new List<Matrix4x4>(transformations),
			MeshInverseTransformations = transformations.ConvertAll((Matrix4x4 matrix) => matrix.inverse)
		};
		string key = InstanciedMeshHolders.MakeKey(name, pixelsPerInstance, material);
		int index;
		if (this.objectInfosIndexByName.TryGetValue(key, out index))
		{
			this.objectInfos[index] = infos;
			return index;
		}
		this.objectInfos.Add(infos);
		index = this.objectInfos.Count - 1;
		this.objectInfosIndexByName.Add(key, index);
		return index;
	}

	public int GetObjectInfosMeshCount(int objectInfosIndex)
	{
		return this.objectInfos[objectInfosIndex].Meshes.Count;
	}

	/// <summary>
	/// The bounds of one part of the object, in the object's space.
	/// </summary>
	public Bounds GetMeshBounds(int objectInfosIndex, int partIndex)
	{
		return this.objectInfos[objectInfosIndex].Meshes[partIndex].Mesh.bounds;
	}

	public void GetMeshInverseTransformation(int objectInfosIndex, out Matrix4x4 inverseTransformation, out List<Matrix4x4> meshInverseTransformations)
	{
		InstanciedMeshHolders.ObjectInfos infos = this.objectInfos[objectInfosIndex];
		inverseTransformation = infos.InverseTransformation;
		meshInverseTransformations = infos.MeshInverseTransformations;
	}

	/// <summary>
	/// A block to fill, taken from the pool when one is free, filed under the matrix index.
	/// </summary>
	public InstanciedMeshBlock GetOrCreateInstanciedMeshBlock(int matrixIndex, ulong layerMask, int pixelsPerInstance)
	{
		InstanciedMeshBlock block;
		if (this.pool.Count > 0)
		{
			block = this.pool.Pop();
			block.PullBackFromPool(pixelsPerInstance);
		}
		else
		{
			block = new InstanciedMeshBlock(pixelsPerInstance);
		}
		block.SetLayerMask(layerMask);
		block.SetNormalMatrixIndex(matrixIndex, this);
		this.AddInstanciedMeshBlock(block);
		return block;
	}

	public void AddInstanciedMeshBlock(InstanciedMeshBlock block)
	{
		if (block == null)
		{
			throw new ArgumentNullException("block");
		}
		int matrixIndex = block.MatrixIndex;
		block.InsertIn(this.blockListHeads[matrixIndex]);
		this.blockListHeads[matrixIndex] = block;
	}

	public void RemoveInstanciedMeshBlock(InstanciedMeshBlock block)
	{
		if (block == null)
		{
			throw new ArgumentNullException("block");
		}
		for (int index = 0; index < this.blockListHeads.Length; index++)
		{
			if (this.blockListHeads[index] == block)
			{
				this.blockListHeads[index] = block.Next;
			}
		}
		block.Remove();
		this.closedBlocks.Remove(block);
	}

	/// <summary>
	/// Takes the block out of the lists and puts it back in the pool.
	/// </summary>
	public void ReleaseInstanciedMeshBlock(InstanciedMeshBlock block)
	{
		if (block == null)
		{
			return;
		}
		if (block.Inserted)
		{
			this.RemoveInstanciedMeshBlock(block);
		}
		block.PutBackInPool();
		this.pool.Push(block);
	}

	/// <summary>
	/// Forgets what the last frame closed; forceCleanAllLine also empties every block.
	/// </summary>
	public void Clear(bool forceCleanAllLine)
	{
		this.closedBlocks.Clear();
		this.DrawCall = 0;
		if (forceCleanAllLine)
		{
			for (int index = 0; index < this.blockListHeads.Length; index++)
			{
				for (InstanciedMeshBlock block = this.blockListHeads[index]; block != null; block = block.Next)
				{
					block.Clear();
				}
			}
		}
	}

	/// <summary>
	/// The matrix of the world copy nearest the camera (matrix index 0), and the offset to its
	/// wrapped neighbour (matrix index 1).
	/// </summary>
	public void SetMatrixAndOffset(Matrix4x4 matrix, Vector3 offset)
	{
		this.offset = offset;
		this.matrices[0] = matrix;
		this.matrices[1] = Matrix4x4.TRS(offset, Quaternion.identity, Vector3.one) * matrix;
	}

	/// <summary>
	/// Closes the blocks that hold instances on a layer of the mask, for Draw.
	/// </summary>
	public void Close(ulong visibilityMask)
	{
		this.closedBlocks.Clear();
		for (int index = 0; index < this.blockListHeads.Length; index++)
		{
			for (InstanciedMeshBlock block = this.blockListHeads[index]; block != null; block = block.Next)
			{
				if (block.Empty || (block.LayerMask & visibilityMask) == 0UL)
				{
					continue;
				}
				if (!block.Closed)
				{
					block.CloseDontSort();
				}
				this.closedBlocks.Add(block);
			}
		}
	}

	/// <summary>
	/// Draws the closed blocks' instances: for each object and matrix, one call for each part
	/// and batch of at most the object's batch size (grouped by material when asked).
	/// </summary>
	public void Draw(Camera camera, bool sortPerMaterial)
	{
		Dictionary<int, int>[] instanceCounts = new Dictionary<int, int>[]
		{
			new Dictionary<int, int>(),
			new Dictionary<int, int>()
		};
		foreach (InstanciedMeshBlock block in this.closedBlocks)
		{
			Dictionary<int, int> counts = instanceCounts[block.MatrixIndex];
			foreach (int objectInfosIndex in block.MeshIndices)
			{
				int count;
				counts.TryGetValue(objectInfosIndex, out count);
				counts[objectInfosIndex] = count + 1;
			}
		}
		this.DrawCall = 0;
		for (int matrixIndex = 0; matrixIndex < instanceCounts.Length; matrixIndex++)
		{
			List<int> objectInfosIndices = new List<int>(instanceCounts[matrixIndex].Keys);
			if (sortPerMaterial)
			{
				objectInfosIndices.Sort((int left, int right) => InstanciedMeshHolders.MaterialOrder(this.objectInfos[left].Material).CompareTo(InstanciedMeshHolders.MaterialOrder(this.objectInfos[right].Material)));
			}
			foreach (int objectInfosIndex in objectInfosIndices)
			{
				if (objectInfosIndex < 0 || objectInfosIndex >= this.objectInfos.Count)
				{
					continue;
				}
				InstanciedMeshHolders.ObjectInfos infos = this.objectInfos[objectInfosIndex];
				// A block holds one entry for each part of an instance.
				int instanceCount = (instanceCounts[matrixIndex][objectInfosIndex] + infos.Meshes.Count - 1) / infos.Meshes.Count;
				int batchCount = (instanceCount + infos.MaxPerBatch - 1) / infos.MaxPerBatch;
				Matrix4x4 matrix = this.matrices[matrixIndex] * infos.Transformation;
				for (int batch = 0; batch < batchCount; batch++)
				{
					for (int part = 0; part < infos.Meshes.Count; part++)
					{
						Graphics.DrawMesh(infos.Meshes[part].Mesh, matrix * infos.MeshTransformations[part], infos.Material, 0, camera, infos.Meshes[part].SubMeshIndex);
						this.DrawCall++;
					}
				}
			}
		}
	}

	/// <summary>
	/// Gives the material the values the instancing shaders read (the wrapping matrices and
	/// offset, the line width), under names prefixed as asked.
	/// </summary>
	public void ApplyParametersToMaterial(Material material, string prefix)
	{
		if (material == null)
		{
			throw new ArgumentNullException("material");
		}
		material.SetMatrix(prefix + "_Matrix0", this.matrices[0]);
		material.SetMatrix(prefix + "_Matrix1", this.matrices[1]);
		material.SetVector(prefix + "_Offset", new Vector4(this.offset.x, this.offset.y, this.offset.z, 0f));
		material.SetFloat(prefix + "_BigLineWidthInPixels", this.BigLineWidthInPixels);
		material.SetFloat(prefix + "_ObjectCount", this.objectInfos.Count);
	}

	private static string MakeKey(string name, int pixelsPerInstance, Material material)
	{
		return string.Format("{0}|{1}|{2}", name, pixelsPerInstance, (material != null) ? material.GetInstanceID() : 0);
	}

	private static int MaterialOrder(Material material)
	{
		return (material != null) ? material.GetInstanceID() : 0;
	}

	/// <summary>
	/// A part of an instanced object: a mesh and the sub-mesh drawn.
	/// </summary>
	public struct MeshAndSubMeshIndex
	{
		public Mesh Mesh;

		public int SubMeshIndex;

		public MeshAndSubMeshIndex(Mesh mesh, int subMeshIndex)
		{
			this.Mesh = mesh;
			this.SubMeshIndex = subMeshIndex;
		}
	}

	private class ObjectInfos
	{
		public string Name;

		public int PixelsPerInstance;

		public Matrix4x4 Transformation;

		public Matrix4x4 InverseTransformation;

		public Material Material;

		public int MaxPerBatch;

		public List<InstanciedMeshHolders.MeshAndSubMeshIndex> Meshes;

		public List<Matrix4x4> MeshTransformations;

		public List<Matrix4x4> MeshInverseTransformations;
	}
}
