/*
 * Describes one drawable item: a mesh (pooled when none is given), layer mask, material or
 * material array, transform matrix, shadow flags and an optional time at which it should be
 * removed. DrawLog records one drawn item and writes it as a semicolon-separated line below the
 * header from LogDrawedFirstLine.
 */
using System.IO;

using UnityEngine;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class Primitive
{
	// Primitive
	public Primitive(PrimitiveLayerMask layerMask = PrimitiveLayerMask.Default, Mesh mesh = null, bool sharedMesh = false)
	{
		// Without a mesh, one is fetched or created from the pool for the layer mask.
		if (mesh == null)
			mesh = UnityGraphicObjectPool.Singleton.GetOrCreateMesh(layerMask);
		PrimitiveMesh = mesh;
		SubMeshIndex = 0;
		PrimitiveLayerMask = layerMask;
		PrimitiveMatrix = Matrix4x4.identity;
		NotClearable = false;
		CastShadows = true;
		ReceiveShadows = true;
		SharedMesh = sharedMesh;
		primitiveMaterials = null;
		// -1 means no auto-kill time has been set.
		autoKillAtUnityTime = -1f;
	}

	#region Properties
	public PrimitiveLayerMask PrimitiveLayerMask { get; private set; }
	public Mesh PrimitiveMesh { get; set; }

	/// <summary>
	/// Setting the index is only valid while no material array is assigned; the constructor sets it
	/// while primitiveMaterials is still null.
	/// </summary>
	public int SubMeshIndex
	{
		get { return subMeshIndex; }
		set
		{
			subMeshIndex = value;
			Diagnostics.Assert(primitiveMaterials == null);
		}
	}

	public Material PrimitiveMaterial { get; set; }
	public MaterialPropertyBlock PrimitiveMaterialPropertyBlock { get; set; }

	public Material[] PrimitiveMaterials
	{
		get { return primitiveMaterials; }
		set { primitiveMaterials = value; }
	}

	public Matrix4x4 PrimitiveMatrix { get; set; }
	public bool NotClearable { get; set; }
	public bool CastShadows { get; set; }
	public bool ReceiveShadows { get; set; }
	public bool SharedMesh { get; private set; }

	public float AutoKillAtUnityTime
	{
		get { return autoKillAtUnityTime; }
	}
	#endregion

	#region Public methods
	/// <summary>
	/// Uses Unity game time in seconds: at Time.time 12.5, a duration of 3 gives 15.5.
	/// </summary>
	public void LaunchAutoKillIn(float duration)
	{
		Diagnostics.Assert(duration > 0f);
		autoKillAtUnityTime = Time.time + duration;
	}
	#endregion
	#region Private fields
	private Material[] primitiveMaterials;
	private int subMeshIndex;
	private float autoKillAtUnityTime;
	#endregion

	// Primitive.DrawLog
	public struct DrawLog
	{
		public PrimitiveLayerMask LayerMask;
		public int TriangleCount;
		public Material Material;
		public int Row;
		public int Column;
		public int SubMeshIndex;
		public bool CastShadows;
		public bool SharedMesh;
		#region Constructors
		/// <summary>
		/// Material must be non-null because LogDrawed reads its name.
		/// </summary>
		public DrawLog(PrimitiveLayerMask layerMask, int triangleCount, Material material, int subMeshIndex, int row, int column, bool castShadows, bool sharedMesh)
		{
			Diagnostics.Assert(material != null);
			LayerMask = layerMask;
			TriangleCount = triangleCount;
			Material = material;
			SubMeshIndex = subMeshIndex;
			Row = row;
			Column = column;
			CastShadows = castShadows;
			SharedMesh = sharedMesh;
		}
		#endregion
		public static void LogDrawedFirstLine(TextWriter textWriter)
		{
			textWriter.WriteLine("LayerMask; TriangleCount; Material; Row; Column;CastShadows; SharedMesh");
		}
		public void LogDrawed(TextWriter textWriter)
		{
			// Column order matches the header; SubMeshIndex is kept in the struct but not written.
			textWriter.WriteLine(string.Format("{0};{1};{2};{3};{4};{5};{6}", LayerMask.ToString(), TriangleCount, Material.name, Row, Column, CastShadows, SharedMesh));
		}
	}
}
