// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's UnityEngine.Mesh: its vertices,
// vertex attributes and sub-meshes' indices are kept and given back (copies, as the engine gives them).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		private Vector3[] vertexArray = new Vector3[0];
		private Vector3[] normalArray = new Vector3[0];
		private Vector4[] tangentArray = new Vector4[0];
		private Vector2[] uvArray = new Vector2[0];
		private Vector2[] uv2Array = new Vector2[0];
		private Vector2[] uv3Array = new Vector2[0];
		private Vector2[] uv4Array = new Vector2[0];
		private Color[] colorArray = new Color[0];
		private BoneWeight[] boneWeightArray = new BoneWeight[0];
		private Matrix4x4[] bindposeArray = new Matrix4x4[0];
		private List<SubMesh> subMeshes = new List<SubMesh> { new SubMesh(new int[0], MeshTopology.Triangles) };
		private Bounds meshBounds;

		public Mesh()
		{
			this.name = string.Empty;
		}

		public Vector3[] vertices
		{
			get { return (Vector3[])this.vertexArray.Clone(); }
			set { this.vertexArray = Copy(value); }
		}

		public Vector3[] normals
		{
			get { return (Vector3[])this.normalArray.Clone(); }
			set { this.normalArray = Copy(value); }
		}

		public Vector4[] tangents
		{
			get { return (Vector4[])this.tangentArray.Clone(); }
			set { this.tangentArray = Copy(value); }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])this.uvArray.Clone(); }
			set { this.uvArray = Copy(value); }
		}

		public Vector2[] uv2
		{
			get { return (Vector2[])this.uv2Array.Clone(); }
			set { this.uv2Array = Copy(value); }
		}

		public Vector2[] uv3
		{
			get { return (Vector2[])this.uv3Array.Clone(); }
			set { this.uv3Array = Copy(value); }
		}

		public Vector2[] uv4
		{
			get { return (Vector2[])this.uv4Array.Clone(); }
			set { this.uv4Array = Copy(value); }
		}

		public Color[] colors
		{
			get { return (Color[])this.colorArray.Clone(); }
			set { this.colorArray = Copy(value); }
		}

		public Color32[] colors32
		{
			get
			{
				Color32[] result = new Color32[this.colorArray.Length];
				for (int index = 0; index < result.Length; index++)
				{
					result[index] = this.colorArray[index];
				}

				return result;
			}

			set
			{
				Color32[] source = value ?? new Color32[0];
				this.colorArray = new Color[source.Length];
				for (int index = 0; index < source.Length; index++)
				{
					this.colorArray[index] = source[index];
				}
			}
		}

		public BoneWeight[] boneWeights
		{
			get { return (BoneWeight[])this.boneWeightArray.Clone(); }
			set { this.boneWeightArray = Copy(value); }
		}

		public Matrix4x4[] bindposes
		{
			get { return (Matrix4x4[])this.bindposeArray.Clone(); }
			set { this.bindposeArray = Copy(value); }
		}

		/// <summary>The indices of every triangle sub-mesh, one after the other.</summary>
		public int[] triangles
		{
			get
			{
				List<int> result = new List<int>();
				foreach (SubMesh subMesh in this.subMeshes)
				{
					if (subMesh.Topology == MeshTopology.Triangles)
					{
						result.AddRange(subMesh.Indices);
					}
				}

				return result.ToArray();
			}

			set
			{
				// Unlike Unity, which rejects indices that point past the vertex array, this
				// setter stores them unchecked; only SetIndices checks them.
				this.subMeshes = new List<SubMesh> { new SubMesh(Copy(value), MeshTopology.Triangles) };
				this.RecalculateBounds();
			}
		}

		public int vertexCount
		{
			get { return this.vertexArray.Length; }
		}

		public int subMeshCount
		{
			get
			{
				return this.subMeshes.Count;
			}

			set
			{
				while (this.subMeshes.Count < value)
				{
					this.subMeshes.Add(new SubMesh(new int[0], MeshTopology.Triangles));
				}

				if (value >= 0 && this.subMeshes.Count > value)
				{
					this.subMeshes.RemoveRange(value, this.subMeshes.Count - value);
				}
			}
		}

		public Bounds bounds
		{
			get { return this.meshBounds; }
			set { this.meshBounds = value; }
		}

		/// <summary>
		/// Fixed to true in this stub.
		/// </summary>
		public bool isReadable
		{
			get { return true; }
		}

		public void Clear()
		{
			this.Clear(true);
		}

		/// <summary>
		/// keepVertexLayout is ignored. Every attribute array, the sub-meshes and the bounds are
		/// reset either way, while bindposes are kept.
		/// </summary>
		public void Clear(bool keepVertexLayout)
		{
			this.vertexArray = new Vector3[0];
			this.normalArray = new Vector3[0];
			this.tangentArray = new Vector4[0];
			this.uvArray = new Vector2[0];
			this.uv2Array = new Vector2[0];
			this.uv3Array = new Vector2[0];
			this.uv4Array = new Vector2[0];
			this.colorArray = new Color[0];
			this.boneWeightArray = new BoneWeight[0];
			this.subMeshes = new List<SubMesh> { new SubMesh(new int[0], MeshTopology.Triangles) };
			this.meshBounds = default(Bounds);
		}

		public void SetVertices(List<Vector3> inVertices) { this.vertexArray = inVertices.ToArray(); }
		public void SetNormals(List<Vector3> inNormals) { this.normalArray = inNormals.ToArray(); }
		public void SetTangents(List<Vector4> inTangents) { this.tangentArray = inTangents.ToArray(); }
		public void SetColors(List<Color> inColors) { this.colorArray = inColors.ToArray(); }
		public void GetVertices(List<Vector3> vertices) { vertices.Clear(); vertices.AddRange(this.vertexArray); }
		public void GetNormals(List<Vector3> normals) { normals.Clear(); normals.AddRange(this.normalArray); }

		public void SetColors(List<Color32> inColors)
		{
			this.colors32 = inColors.ToArray();
		}

		public void SetUVs(int channel, List<Vector2> uvs)
		{
			switch (channel)
			{
			case 0: this.uvArray = uvs.ToArray(); break;
			case 1: this.uv2Array = uvs.ToArray(); break;
			case 2: this.uv3Array = uvs.ToArray(); break;
			case 3: this.uv4Array = uvs.ToArray(); break;
			default: throw new ArgumentOutOfRangeException("channel");
			}
		}

		public void SetTriangles(int[] triangles, int submesh)
		{
			this.SetIndices(triangles, MeshTopology.Triangles, submesh);
		}

		public void SetTriangles(int[] triangles, int submesh, bool calculateBounds)
		{
			this.SetIndices(triangles, MeshTopology.Triangles, submesh, calculateBounds);
		}

		public void SetTriangles(List<int> triangles, int submesh)
		{
			this.SetIndices(triangles.ToArray(), MeshTopology.Triangles, submesh);
		}

		public int[] GetTriangles(int submesh)
		{
			SubMesh subMesh = this.GetSubMesh(submesh);
			return subMesh.Topology == MeshTopology.Triangles ? (int[])subMesh.Indices.Clone() : new int[0];
		}

		public void SetIndices(int[] indices, MeshTopology topology, int submesh)
		{
			this.SetIndices(indices, topology, submesh, true);
		}

		public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds)
		{
			if (submesh < 0 || submesh >= this.subMeshes.Count)
			{
				throw new IndexOutOfRangeException("Failed setting triangles. Submesh index is out of bounds.");
			}

			foreach (int index in indices)
			{
				if (index < 0 || index >= this.vertexArray.Length)
				{
					throw new ArgumentException("Failed setting triangles. Some indices are referencing out of bounds vertices.");
				}
			}

			this.subMeshes[submesh] = new SubMesh(Copy(indices), topology);
			if (calculateBounds)
			{
				this.RecalculateBounds();
			}
		}

		public int[] GetIndices(int submesh)
		{
			return (int[])this.GetSubMesh(submesh).Indices.Clone();
		}

		public MeshTopology GetTopology(int submesh)
		{
			return this.GetSubMesh(submesh).Topology;
		}

		public void RecalculateBounds()
		{
			if (this.vertexArray.Length == 0)
			{
				this.meshBounds = default(Bounds);
				return;
			}

			Vector3 min = this.vertexArray[0];
			Vector3 max = this.vertexArray[0];
			foreach (Vector3 vertex in this.vertexArray)
			{
				min = Vector3.Min(min, vertex);
				max = Vector3.Max(max, vertex);
			}

			this.meshBounds.SetMinMax(min, max);
		}

		/// <summary>Each vertex's normal: the normalized sum of the normals of the triangles that use it.</summary>
		public void RecalculateNormals()
		{
			Vector3[] result = new Vector3[this.vertexArray.Length];
			foreach (SubMesh subMesh in this.subMeshes)
			{
				if (subMesh.Topology != MeshTopology.Triangles)
				{
					continue;
				}

				for (int index = 0; index + 2 < subMesh.Indices.Length; index += 3)
				{
					int a = subMesh.Indices[index];
					int b = subMesh.Indices[index + 1];
					int c = subMesh.Indices[index + 2];
					Vector3 normal = Vector3.Cross(this.vertexArray[b] - this.vertexArray[a], this.vertexArray[c] - this.vertexArray[a]);
					result[a] += normal;
					result[b] += normal;
					result[c] += normal;
				}
			}

			for (int index = 0; index < result.Length; index++)
			{
				result[index] = result[index].normalized;
			}

			this.normalArray = result;
		}

		/// <summary>
		/// Empty here; in Unity this marks the mesh for frequent updates.
		/// </summary>
		public void MarkDynamic()
		{
		}

		/// <summary>
		/// Empty here. In Unity, passing true frees the mesh's CPU copy and the mesh stops being
		/// readable, but isReadable here stays true.
		/// </summary>
		public void UploadMeshData(bool markNoLongerReadable)
		{
		}

		/// <summary>
		/// Empty here; in Unity this reorders the mesh data for rendering.
		/// </summary>
		public void Optimize()
		{
		}

		/// <summary>Joins the meshes, each moved by its transform, into this one (one sub-mesh, or one each if not merged).</summary>
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
		{
			// Only positions, normals, first UVs and colors are combined. Tangents and uv2 to uv4
			// are dropped, though Unity combines them too. Every resulting sub-mesh is marked as
			// triangles whatever its source topology.
			List<Vector3> combinedVertices = new List<Vector3>();
			List<Vector3> combinedNormals = new List<Vector3>();
			List<Vector2> combinedUvs = new List<Vector2>();
			List<Color> combinedColors = new List<Color>();
			List<int[]> combinedSubMeshes = new List<int[]>();
			List<int> merged = new List<int>();
			foreach (CombineInstance instance in combine)
			{
				Mesh mesh = instance.mesh;
				if (IsNull(mesh))
				{
					continue;
				}

				int offset = combinedVertices.Count;
				Matrix4x4 matrix = useMatrices ? instance.transform : Matrix4x4.identity;
				foreach (Vector3 vertex in mesh.vertexArray)
				{
					combinedVertices.Add(matrix.MultiplyPoint3x4(vertex));
				}

				foreach (Vector3 normal in mesh.normalArray)
				{
					combinedNormals.Add(matrix.MultiplyVector(normal).normalized);
				}

				combinedUvs.AddRange(mesh.uvArray);
				combinedColors.AddRange(mesh.colorArray);
				int[] indices = mesh.GetIndices(instance.subMeshIndex);
				for (int index = 0; index < indices.Length; index++)
				{
					indices[index] += offset;
				}

				if (mergeSubMeshes)
				{
					merged.AddRange(indices);
				}
				else
				{
					combinedSubMeshes.Add(indices);
				}
			}

			this.Clear();
			this.vertexArray = combinedVertices.ToArray();
			this.normalArray = combinedNormals.Count == combinedVertices.Count ? combinedNormals.ToArray() : new Vector3[0];
			this.uvArray = combinedUvs.Count == combinedVertices.Count ? combinedUvs.ToArray() : new Vector2[0];
			this.colorArray = combinedColors.Count == combinedVertices.Count ? combinedColors.ToArray() : new Color[0];
			if (mergeSubMeshes)
			{
				combinedSubMeshes.Add(merged.ToArray());
			}

			this.subMeshes = new List<SubMesh>();
			foreach (int[] indices in combinedSubMeshes)
			{
				this.subMeshes.Add(new SubMesh(indices, MeshTopology.Triangles));
			}

			this.RecalculateBounds();
		}

		internal override void CopyFrom(Object original)
		{
			this.subMeshes = new List<SubMesh>(this.subMeshes);
		}

		private SubMesh GetSubMesh(int submesh)
		{
			if (submesh < 0 || submesh >= this.subMeshes.Count)
			{
				throw new IndexOutOfRangeException("Submesh index is out of bounds.");
			}

			return this.subMeshes[submesh];
		}

		private static T[] Copy<T>(T[] source)
		{
			return source == null ? new T[0] : (T[])source.Clone();
		}

		private struct SubMesh
		{
			public SubMesh(int[] indices, MeshTopology topology)
			{
				this.Indices = indices;
				this.Topology = topology;
			}

			public int[] Indices { get; private set; }

			public MeshTopology Topology { get; private set; }
		}
	}

	public enum MeshTopology
	{
		Triangles = 0,
		Quads = 2,
		Lines = 3,
		LineStrip = 4,
		Points = 5,
	}

	public struct CombineInstance
	{
		public Mesh mesh { get; set; }

		public int subMeshIndex { get; set; }

		public Matrix4x4 transform { get; set; }
	}

	public struct BoneWeight
	{
		public float weight0 { get; set; }
		public float weight1 { get; set; }
		public float weight2 { get; set; }
		public float weight3 { get; set; }
		public int boneIndex0 { get; set; }
		public int boneIndex1 { get; set; }
		public int boneIndex2 { get; set; }
		public int boneIndex3 { get; set; }
	}
}
