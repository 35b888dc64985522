using System;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// Projects a decal box onto collidable world meshes. One instance is reused, so every working list
/// is cleared after each call and AddToMeshCache must start with empty polygon lists.
/// </summary>
public class HxDecalClipper : IDecalClipper
{
	public HxDecalClipper(Hx.Geometry.WorldMeshes worldMesh, Hx.Geometry.WorldData worldData)
	{
		this.planes = new Vector4[6];
		this.polygonPool = new HxDecalClipper.PolygonPool();
		this.polygonListCache = new List<HxDecalClipper.Polygon>();
		this.clippedPolygonListCache = new List<HxDecalClipper.Polygon>();
		this.alreadyClippedSubPartData = new List<Hx.Geometry.WorldData.SubPartData>();
		this.negativesCache = new float[10];
		this.worldMesh = worldMesh;
		this.worldData = worldData;
		this.indicesCache = new List<int>();
		this.verticesCache = new List<Vector3>();
		this.normalsCache = new List<Vector3>();
		this.uvsCache = new List<Vector2>();
		this.tangentsCache = new List<Vector4>();
		this.colorCache = new List<Color32>();
	}

	public void Unload()
	{
		this.planes = null;
		this.polygonListCache.Clear();
		this.polygonListCache = null;
		this.clippedPolygonListCache.Clear();
		this.clippedPolygonListCache = null;
		this.alreadyClippedSubPartData.Clear();
		this.alreadyClippedSubPartData = null;
		this.polygonPool.Clear();
		this.polygonPool = null;
		this.negativesCache = null;
		this.indicesCache.Clear();
		this.indicesCache = null;
		this.verticesCache.Clear();
		this.verticesCache = null;
		this.normalsCache.Clear();
		this.normalsCache = null;
		this.uvsCache.Clear();
		this.uvsCache = null;
		this.tangentsCache.Clear();
		this.tangentsCache = null;
		this.colorCache.Clear();
		this.colorCache = null;
	}

	public void SetCustomColor(Color customColor)
	{
		this.customColor = customColor;
	}

	/// <summary>
	/// Builds one mesh from a single projection. Returns null when no triangle survives clipping,
	/// because FillMeshFromCache only assigns the mesh when indices exist.
	/// </summary>
	public Mesh Decal(WorldPatch worldPatch, float pushDistance, Matrix4x4 projectionMatrix, Vector2 uvTiling, Vector2 uvOffset, float maximumAngle, int pickMask, int options)
	{
		this.AddToMeshCache(worldPatch, this.worldMesh, this.worldData, pushDistance, projectionMatrix, uvTiling, uvOffset, maximumAngle, pickMask, options);
		Mesh result = null;
		this.FillMeshFromCache(ref result, options);
		this.ClearCache();
		return result;
	}

	/// <summary>
	/// Appends the clipped geometry to the vertex caches without clearing them, so several calls
	/// can be merged before FillMeshFromCache. Indices are offset by the current vertex count for
	/// that reason.
	/// </summary>
	public void AddToMeshCache(WorldPatch worldPatch, Hx.Geometry.WorldMeshes worldMesh, Hx.Geometry.WorldData worldData, float pushDistance, Matrix4x4 projectionMatrix, Vector2 uvTiling, Vector2 uvOffset, float maximumAngle, int pickMask, int options)
	{
		Vector3 absoluteWorldPosition = worldPatch.AbsoluteWorldPosition2D;
		// Offset that moves world mesh vertices into the patch frame and lifts them by
		// pushDistance along Y, so the decal sits slightly above the terrain.
		Hx.Geometry.Vector3 hxWorldPosition2D = new Hx.Geometry.Vector3(-absoluteWorldPosition.x, pushDistance - absoluteWorldPosition.y, -absoluteWorldPosition.z);
		Vector3 position = worldPatch.RootedTransform.position;
		// Translation by minus the rooted transform position, applied before the projection, so
		// the planes are expressed in the same frame as the offset vertices.
		Vector4 vector = new Vector4(-position.x, -position.y, -position.z, 1f);
		Matrix4x4 identity = Matrix4x4.identity;
		identity.SetColumn(3, vector);
		Matrix4x4 localMatrix = identity * projectionMatrix;
		this.CalculatePlanes(localMatrix);
		Hx.Geometry.Vector3 hxDecalBinormal = new Hx.Geometry.Vector3(this.decalBinormal.x, this.decalBinormal.y, this.decalBinormal.z);
		Hx.Geometry.Vector3 a = new Hx.Geometry.Vector3(this.decalTangent.x, this.decalTangent.y, this.decalTangent.z);
		Hx.Geometry.Vector3 vector2 = Hx.Geometry.Vector3.Normalize(a);
		// W of -1 sets the tangent handedness. Every source vertex gets this same tangent, and
		// clipping only interpolates it.
		Hx.Geometry.Vector4 hxTangentA = new Hx.Geometry.Vector4(vector2.X, vector2.Y, vector2.Z, -1f);
		Hx.Geometry.Vector2 bboxPositionMin = hxWorldPosition2D.XZ();
		Hx.Geometry.Vector2 bboxPositionMin2 = this.bboxMin.XZ();
		Hx.Geometry.Vector2 bboxPositionMax = this.bboxMax.XZ();
		// Decal bounds relative to the patch position, in the XZ space used by the subpart grid.
		Hx.Geometry.Vector2 pt = bboxPositionMin2 - bboxPositionMin;
		Hx.Geometry.Vector2 pt2 = bboxPositionMax - bboxPositionMin;
		Hx.Geometry.Vector3 zero = Hx.Geometry.Vector3.Zero;
		// Fallback normal pointing straight up, used when a mesh has no normals.
		zero.Y = 1f;
		List<HxDecalClipper.Polygon> polygons = this.polygonListCache;
		Cyrotor.Diagnostics.Assert(polygons.Count == 0);
		// Converts degrees to radians. A triangle is kept only if its normal's cosine to the decal
		// binormal exceeds this value; for example, 60 degrees gives 0.5.
		float num = Mathf.Cos(maximumAngle * 0.0174532924f);
		HxDecalClipper.Polygon polygon;
		Hx.Geometry.Vector2 vector5 = (pt - worldData.PosToSubPartBBoxMin) / worldData.PosToSubPartCellSize;
		Hx.Geometry.Vector2 vector6 = (pt2 - worldData.PosToSubPartBBoxMin) / worldData.PosToSubPartCellSize;
		// Grid cell range covered by the bounds, clamped to the grid. A box fully outside yields
		// an empty range and no loop runs.
		int num6 = Math.Max(0, (int)Math.Floor(vector5.X));
		int num7 = Math.Max(0, (int)Math.Floor(vector5.Y));
		int val = Math.Min(worldData.SubPartCountWidth - 1, (int)Math.Floor(vector6.X));
		int num8 = Math.Min(worldData.SubPartCountHeight - 1, (int)Math.Floor(vector6.Y));
		for (int j = num7; j <= num8; j++)
		{
			for (int k = num6; k <= val; k++)
			{
				int num9 = k + j * worldData.SubPartCountWidth;
				// The index table holds start offsets per cell, and the next entry ends the range,
				// so it needs one more entry than there are cells.
				int num10 = (int)worldData.PosToSubPartDataIndex[num9];
				int num11 = (int)worldData.PosToSubPartDataIndex[num9 + 1];
				for (int l = num10; l < num11; l++)
				{
					Hx.Geometry.WorldData.SubPartData subPartData = worldData.PosToSubPartDatas[l];
					Hx.Geometry.Mesh mesh = worldMesh.MeshList[(int)subPartData.MeshIndex];
					if ((mesh.OptionMasks & Hx.Geometry.WorldMeshes.EncodingValues.CollidableMeshOptionMask) != 0)
					{
						Hx.Geometry.Vector3[] vertices = mesh.Vertices;
						Hx.Geometry.Vector3[] normals = mesh.Normals;
						Hx.Geometry.Byte4[] colors = mesh.Colors;
						Hx.Geometry.Mesh.SubMesh subMesh = mesh.SubMeshes[(int)subPartData.SubMeshIndex];
						if ((subMesh.PickMask & pickMask) != 0)
						{
							Hx.Geometry.Vector2 vector7 = subMesh.SubPartBBox[(int)(subPartData.SubMeshPartIndex * 2)].XZ();
							Hx.Geometry.Vector2 vector8 = subMesh.SubPartBBox[(int)(subPartData.SubMeshPartIndex * 2) + 1].XZ();
							bool flag = Hx.Geometry.Vector2.BBoxTouch(pt, pt2, vector7, vector8);
							if (flag)
							{
								// A subpart can be listed in several grid cells. Without this
								// check, its triangles would be emitted twice and produce
								// overlapping decal geometry.
								bool flag2 = false;
								for (int m = 0; m < this.alreadyClippedSubPartData.Count; m++)
								{
									if (subPartData == this.alreadyClippedSubPartData[m])
									{
										flag2 = true;
										break;
									}
								}
								if (!flag2)
								{
									this.alreadyClippedSubPartData.Add(subPartData);
									for (int n = (int)subMesh.SubPartTriangleIndices[(int)subPartData.SubMeshPartIndex]; n < (int)subMesh.SubPartTriangleIndices[(int)(subPartData.SubMeshPartIndex + 1L)]; n++)
									{
										int a2 = (int)subMesh.Indices[n * 3];
										int num12 = (int)subMesh.Indices[n * 3 + 1];
										int num13 = (int)subMesh.Indices[n * 3 + 2];
										Hx.Geometry.Vector3 vector9 = vertices[a2] + hxWorldPosition2D;
										Hx.Geometry.Vector3 vector10 = vertices[num12] + hxWorldPosition2D;
										Hx.Geometry.Vector3 vector11 = vertices[num13] + hxWorldPosition2D;
										Hx.Geometry.Vector3 min = Hx.Geometry.Vector3.Min(vector9, Hx.Geometry.Vector3.Min(vector10, vector11));
										Hx.Geometry.Vector3 max = Hx.Geometry.Vector3.Max(vector9, Hx.Geometry.Vector3.Max(vector10, vector11));
										// Per-triangle XZ rejection done before the more costly
										// plane clipping.
										bool flag3 = Hx.Geometry.Vector2.BBoxTouch(min.XZ(), max.XZ(), bboxPositionMin2, bboxPositionMax);
										if (flag3)
										{
											Hx.Geometry.Vector3 hxNormalA;
											Hx.Geometry.Vector3 hxNormalA2;
											Hx.Geometry.Vector3 hxNormalA3;
											if (normals != null)
											{
												hxNormalA = normals[a2];
												hxNormalA2 = normals[num12];
												hxNormalA3 = normals[num13];
											}
											else
											{
												hxNormalA = zero;
												hxNormalA2 = zero;
												hxNormalA3 = zero;
											}
											// Only the first vertex normal is tested, so the whole
											// triangle is accepted or rejected by that one vertex.
											float num14 = Hx.Geometry.Vector3.Dot(hxNormalA, hxDecalBinormal);
											if (num14 > num)
											{
												Hx.Geometry.Vector4 vector12 = hxTangentA;
												Hx.Geometry.Vector4 vector13 = vector12;
												Hx.Geometry.Vector4 vector14 = vector12;
												Hx.Geometry.Vector4 value;
												Hx.Geometry.Vector4 value2;
												Hx.Geometry.Vector4 value3;
												if (colors != null)
												{
													Hx.Geometry.Byte4 byte2 = colors[a2];
													// Colours stay in 0..255 float range through
													// interpolation and are rounded and clamped back to
													// bytes in FillMeshCache.
													value = new Hx.Geometry.Vector4((float)byte2.X, (float)byte2.Y, (float)byte2.Z, (float)byte2.W);
													byte2 = colors[num12];
													value2 = new Hx.Geometry.Vector4((float)byte2.X, (float)byte2.Y, (float)byte2.Z, (float)byte2.W);
													byte2 = colors[num13];
													value3 = new Hx.Geometry.Vector4((float)byte2.X, (float)byte2.Y, (float)byte2.Z, (float)byte2.W);
												}
												else
												{
													value = Hx.Geometry.Vector4.Zero;
													value2 = Hx.Geometry.Vector4.Zero;
													value3 = Hx.Geometry.Vector4.Zero;
												}
												polygon = this.polygonPool.GetOrCreatePolygon();
												polygon.NumberOfVertices = 3;
												polygon.Vertices[0] = vector9;
												polygon.Vertices[1] = vector10;
												polygon.Vertices[2] = vector11;
												polygon.Normals[0] = hxNormalA;
												polygon.Normals[1] = hxNormalA2;
												polygon.Normals[2] = hxNormalA3;
												polygon.Tangents[0] = vector12;
												polygon.Tangents[1] = vector13;
												polygon.Tangents[2] = vector14;
												polygon.Colors[0] = value;
												polygon.Colors[1] = value2;
												polygon.Colors[2] = value3;
												polygons.Add(polygon);
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
		List<HxDecalClipper.Polygon> clippedPolygons = this.clippedPolygonListCache;
		Cyrotor.Diagnostics.Assert(clippedPolygons.Count == 0);
		this.ClipMesh(polygons, clippedPolygons);
		this.FillMeshCache(clippedPolygons, localMatrix, uvTiling, uvOffset, options);
		// Pool polygons are reused, so the lists referencing them must be cleared together with
		// the pool.
		this.polygonListCache.Clear();
		this.clippedPolygonListCache.Clear();
		this.polygonPool.Clear();
		this.alreadyClippedSubPartData.Clear();
	}

	/// <summary>
	/// Derives the decal axes and size from the matrix columns. Each plane is (n, d) with n·p + d
	/// &gt;= 0 inside, and half the size on each side of the centre. Also computes a world-aligned
	/// bounding box of the box's eight corners.
	/// </summary>
	private void CalculatePlanes(Matrix4x4 localMatrix)
	{
		this.decalTangent = localMatrix.MultiplyVector(new Vector3(1f, 0f, 0f));
		this.decalBinormal = localMatrix.MultiplyVector(new Vector3(0f, 1f, 0f));
		this.decalNormal = localMatrix.MultiplyVector(new Vector3(0f, 0f, 1f));
		this.decalCenter = localMatrix.MultiplyPoint(new Vector3(0f, 0f, 0f));
		float magnitude = this.decalTangent.magnitude;
		this.decalTangent = this.decalTangent.normalized;
		float magnitude2 = this.decalBinormal.magnitude;
		this.decalBinormal = this.decalBinormal.normalized;
		float magnitude3 = this.decalNormal.magnitude;
		this.decalNormal = this.decalNormal.normalized;
		this.decalSize = new Vector3(magnitude, magnitude2, magnitude3);
		Vector4 vector = new Vector4(-this.decalBinormal.x, -this.decalBinormal.y, -this.decalBinormal.z, this.decalSize.y * 0.5f + Vector3.Dot(this.decalCenter, this.decalBinormal));
		Vector4 vector2 = new Vector4(this.decalBinormal.x, this.decalBinormal.y, this.decalBinormal.z, this.decalSize.y * 0.5f - Vector3.Dot(this.decalCenter, this.decalBinormal));
		Vector4 vector3 = new Vector4(-this.decalTangent.x, -this.decalTangent.y, -this.decalTangent.z, this.decalSize.x * 0.5f + Vector3.Dot(this.decalCenter, this.decalTangent));
		Vector4 vector4 = new Vector4(this.decalTangent.x, this.decalTangent.y, this.decalTangent.z, this.decalSize.x * 0.5f - Vector3.Dot(this.decalCenter, this.decalTangent));
		Vector4 vector5 = new Vector4(-this.decalNormal.x, -this.decalNormal.y, -this.decalNormal.z, this.decalSize.z * 0.5f + Vector3.Dot(this.decalCenter, this.decalNormal));
		Vector4 vector6 = new Vector4(this.decalNormal.x, this.decalNormal.y, this.decalNormal.z, this.decalSize.z * 0.5f - Vector3.Dot(this.decalCenter, this.decalNormal));
		Vector3 vector7 = -0.5f * (this.decalTangent * this.decalSize.x + this.decalBinormal * this.decalSize.y + this.decalNormal * this.decalSize.z);
		Vector3 vector8 = vector7;
		Vector3 vector9 = vector8;
		// Steps 0 then size, visiting the two extremes of each axis. A zero size on an axis would
		// never advance this loop.
		for (float num = 0f; num <= this.decalSize.x; num += this.decalSize.x)
		{
			for (float num2 = 0f; num2 <= this.decalSize.y; num2 += this.decalSize.y)
			{
				for (float num3 = 0f; num3 <= this.decalSize.z; num3 += this.decalSize.z)
				{
					Vector3 vector10 = vector7 + num * this.decalTangent + num2 * this.decalBinormal + num3 * this.decalNormal;
					vector8 = Vector3.Min(vector8, vector10);
					vector9 = Vector3.Max(vector9, vector10);
				}
			}
		}
		vector8 += this.decalCenter;
		vector9 += this.decalCenter;
		this.bboxMin = new Hx.Geometry.Vector3(vector8.x, vector8.y, vector8.z);
		this.bboxMax = new Hx.Geometry.Vector3(vector9.x, vector9.y, vector9.z);
		this.planes[0] = vector;
		this.planes[1] = vector2;
		this.planes[2] = vector3;
		this.planes[3] = vector4;
		// Normal planes are stored in reverse order. All six are applied, so order only affects
		// the intermediate polygons.
		this.planes[4] = vector6;
		this.planes[5] = vector5;
	}

	/// <summary>
	/// Clips each polygon by every plane in turn and keeps the survivors. Returns the total vertex
	/// count of the survivors.
	/// </summary>
	private int ClipMesh(List<HxDecalClipper.Polygon> polygons, List<HxDecalClipper.Polygon> clippedPolygons)
	{
		Cyrotor.Diagnostics.Assert(clippedPolygons != null);
		Cyrotor.Diagnostics.Assert(clippedPolygons.Count == 0);
		int num = 0;
		float[] dots = this.negativesCache;
		for (int i = 0; i < polygons.Count; i++)
		{
			HxDecalClipper.Polygon polygon = polygons[i];
			for (int j = 0; j < this.planes.Length; j++)
			{
				HxDecalClipper.Polygon.ClipPolygonAgainstPlane(ref polygon, this.planes[j], dots, this.polygonPool);
				// Fully outside a plane; later planes are skipped.
				if (polygon == null)
				{
					break;
				}
			}
			if (polygon != null)
			{
				clippedPolygons.Add(polygon);
				num += polygon.NumberOfVertices;
			}
		}
		return num;
	}

	private void FillMeshCache(List<HxDecalClipper.Polygon> clippedPolygons, Matrix4x4 localMatrix, Vector2 uvTiling, Vector2 uvOffset, int options)
	{
		Matrix4x4 inverse = localMatrix.inverse;
		int count = this.verticesCache.Count;
		bool flag = (options & IDecalClipperOptions.OptionAddColorFromCollidableMesh) != 0;
		for (int i = 0; i < clippedPolygons.Count; i++)
		{
			HxDecalClipper.Polygon polygon = clippedPolygons[i];
			int num = count;
			for (int j = 0; j < polygon.NumberOfVertices; j++)
			{
				Hx.Geometry.Vector3 vector = polygon.Vertices[j];
				Hx.Geometry.Vector3 vector2 = polygon.Normals[j];
				Hx.Geometry.Vector4 vector3 = polygon.Tangents[j];
				Vector3 item = new Vector3(vector.X, vector.Y, vector.Z);
				Vector3 item2 = new Vector3(vector2.X, vector2.Y, vector2.Z);
				Vector4 item3 = new Vector4(vector3.X, vector3.Y, vector3.Z, vector3.W);
				this.verticesCache.Add(item);
				this.normalsCache.Add(item2);
				this.tangentsCache.Add(item3);
				if (flag)
				{
					Hx.Geometry.Vector4 vector4 = polygon.Colors[j];
					byte r = (byte)Math.Max(0, Math.Min(255, (int)Math.Round(vector4.X)));
					byte g = (byte)Math.Max(0, Math.Min(255, (int)Math.Round(vector4.Y)));
					byte b = (byte)Math.Max(0, Math.Min(255, (int)Math.Round(vector4.Z)));
					byte a = (byte)Math.Max(0, Math.Min(255, (int)Math.Round(vector4.W)));
					this.colorCache.Add(new Color32(r, g, b, a));
				}
				// Back into decal space, where the box spans -0.5..0.5, so x and z map to 0..1
				// UVs. For example, v.x = 0.25 gives u = 0.75 before tiling and offset.
				Vector3 v = inverse.MultiplyPoint(item);
				float num2 = 0.5f + v.x;
				float num3 = 0.5f + v.z;
				Cyrotor.Diagnostics.Assert(num2 >= -0.01f);
				Cyrotor.Diagnostics.Assert(num2 <= 1.01f);
				Cyrotor.Diagnostics.Assert(num3 >= -0.01f);
				Cyrotor.Diagnostics.Assert(num3 <= 1.01f);
				num2 *= uvTiling.x;
				num3 *= uvTiling.y;
				num2 += uvOffset.x;
				num3 += uvOffset.y;
				this.uvsCache.Add(new Vector2(num2, num3));
				// Fan triangulation around the polygon's first vertex. A polygon with n vertices
				// gives n - 2 triangles, for example (num, num+1, num+2).
				if (j < polygon.NumberOfVertices - 2)
				{
					this.indicesCache.Add(num);
					this.indicesCache.Add(count + 1);
					this.indicesCache.Add(count + 2);
				}
				count++;
			}
		}
	}

	/// <summary>
	/// Takes a pooled mesh only when there is geometry. The custom colour is used only when no
	/// collidable-mesh colours were gathered, since both options fill the same colour list.
	/// </summary>
	private void FillMeshFromCache(ref Mesh mesh, int options)
	{
		if (this.indicesCache.Count > 0)
		{
			Cyrotor.Diagnostics.Assert(this.verticesCache.Count > 0);
			Cyrotor.Diagnostics.Assert(this.normalsCache.Count == this.verticesCache.Count);
			Cyrotor.Diagnostics.Assert(this.uvsCache.Count == this.verticesCache.Count);
			Cyrotor.Diagnostics.Assert(this.tangentsCache.Count == this.verticesCache.Count);
			mesh = UnityGraphicObjectPool.Singleton.GetOrCreateMesh(PrimitiveLayerMask.Decal);
			mesh.vertices = this.verticesCache.ToArray();
			mesh.normals = this.normalsCache.ToArray();
			mesh.uv = this.uvsCache.ToArray();
			mesh.tangents = this.tangentsCache.ToArray();
			if ((options & IDecalClipperOptions.OptionAddCustomColor) != 0)
			{
				if (this.colorCache.Count == 0)
				{
					for (int i = 0; i < this.verticesCache.Count; i++)
					{
						this.colorCache.Add(this.customColor);
					}
				}
				else
				{
					Cyrotor.Diagnostics.Assert(false);
				}
			}
			if (this.colorCache.Count > 0)
			{
				mesh.colors32 = this.colorCache.ToArray();
			}
			mesh.triangles = this.indicesCache.ToArray();
		}
	}

	private void ClearCache()
	{
		this.indicesCache.Clear();
		this.verticesCache.Clear();
		this.normalsCache.Clear();
		this.uvsCache.Clear();
		this.tangentsCache.Clear();
		this.colorCache.Clear();
	}

	private class PolygonPool
	{
		public PolygonPool()
		{
			this.polygons = new List<HxDecalClipper.Polygon>();
			this.polygonUsedCount = 0;
		}
		public int Count
		{
			get
			{
				return this.polygons.Count;
			}
		}

		public int PolygonUsedCount
		{
			get
			{
				return this.polygonUsedCount;
			}
		}

		/// <summary>
		/// Reuses polygons up to the used count and grows the list only when exhausted. Reset
		/// zeroes the vertex count, but the arrays keep stale data.
		/// </summary>
		public HxDecalClipper.Polygon GetOrCreatePolygon()
		{
			if (this.polygonUsedCount >= this.polygons.Count)
			{
				this.polygons.Add(new HxDecalClipper.Polygon());
			}
			HxDecalClipper.Polygon polygon = this.polygons[this.polygonUsedCount];
			polygon.Reset();
			this.polygonUsedCount++;
			Cyrotor.Diagnostics.Assert(polygon.NumberOfVertices == 0);
			return polygon;
		}

		/// <summary>
		/// Only rewinds the counter. Polygons handed out earlier remain referenced until
		/// overwritten.
		/// </summary>
		public void Clear()
		{
			this.polygonUsedCount = 0;
		}

		private List<HxDecalClipper.Polygon> polygons;
		private int polygonUsedCount;
	}

	private class Polygon
	{
			/// <summary>
			/// Nine slots cover the worst case, a triangle clipped by six planes, where each plane
			/// can add at most one vertex.
			/// </summary>
			public Polygon()
			{
				this.NumberOfVertices = 0;
				this.Vertices = new Hx.Geometry.Vector3[9];
				this.Normals = new Hx.Geometry.Vector3[9];
				this.Tangents = new Hx.Geometry.Vector4[9];
				this.Colors = new Hx.Geometry.Vector4[9];
				HxDecalClipper.Polygon.polygonCount++;
			}

		public static int PolygonCount()
		{
			return HxDecalClipper.Polygon.polygonCount;
		}

		/// <summary>
		/// Sutherland-Hodgman clip against one plane. Sets polygon to null when it is fully
		/// outside, leaves it untouched when it is fully inside, and otherwise replaces it with a
		/// new pooled polygon.
		/// </summary>
		public static bool ClipPolygonAgainstPlane(ref HxDecalClipper.Polygon polygon, Vector4 plane, float[] dots, HxDecalClipper.PolygonPool pool)
		{
			Cyrotor.Diagnostics.Assert(dots != null);
			// dots must hold at least nine entries, one per possible vertex.
			Cyrotor.Diagnostics.Assert(dots.Length == 10);
			Hx.Geometry.Vector3 hxNormalA = new Hx.Geometry.Vector3(plane.x, plane.y, plane.z);
			int num = 0;
			for (int i = 0; i < polygon.NumberOfVertices; i++)
			{
				dots[i] = Hx.Geometry.Vector3.Dot(polygon.Vertices[i], hxNormalA) + plane.w;
				if (dots[i] < 0f)
				{
					num++;
				}
			}
			bool result;
			if (num == polygon.NumberOfVertices)
			{
				polygon = null;
				result = false;
			}
			else if (num == 0)
			{
				result = true;
			}
			else
			{
				HxDecalClipper.Polygon orCreatePolygon = pool.GetOrCreatePolygon();
				orCreatePolygon.NumberOfVertices = 0;
				for (int j = 0; j < polygon.NumberOfVertices; j++)
				{
					int num2 = (j != 0) ? (j - 1) : (polygon.NumberOfVertices - 1);
					if ((dots[j] < 0f) != (dots[num2] < 0f))
					{
						float num3 = dots[j];
						float num4 = dots[num2];
						// Fraction from vertex j toward the previous vertex where the signed
						// distance is zero. For example, distances 2 and -2 give 0.5.
						float num5 = num3 / (num3 - num4);
						Cyrotor.Diagnostics.Assert(num5 >= 0f);
						Cyrotor.Diagnostics.Assert(num5 <= 1.001f);
						orCreatePolygon.Vertices[orCreatePolygon.NumberOfVertices] = Hx.Geometry.Vector3.Lerp(polygon.Vertices[j], polygon.Vertices[num2], num5);
						orCreatePolygon.Tangents[orCreatePolygon.NumberOfVertices] = Hx.Geometry.Vector4.Lerp(polygon.Tangents[j], polygon.Tangents[num2], num5);
						// Renormalized because interpolating between two unit normals shortens the
						// result.
						orCreatePolygon.Normals[orCreatePolygon.NumberOfVertices] = Hx.Geometry.Vector3.Lerp(polygon.Normals[j], polygon.Normals[num2], num5).Normalized();
						orCreatePolygon.Colors[orCreatePolygon.NumberOfVertices] = Hx.Geometry.Vector4.Lerp(polygon.Colors[j], polygon.Colors[num2], num5);
						orCreatePolygon.NumberOfVertices++;
					}
					if (dots[j] >= 0f)
					{
						orCreatePolygon.Tangents[orCreatePolygon.NumberOfVertices] = polygon.Tangents[j];
						orCreatePolygon.Vertices[orCreatePolygon.NumberOfVertices] = polygon.Vertices[j];
						orCreatePolygon.Normals[orCreatePolygon.NumberOfVertices] = polygon.Normals[j];
						orCreatePolygon.Colors[orCreatePolygon.NumberOfVertices] = polygon.Colors[j];
						orCreatePolygon.NumberOfVertices++;
					}
				}
				polygon = orCreatePolygon;
				result = true;
			}
			return result;
		}

		public void Reset()
		{
			this.NumberOfVertices = 0;
		}

		public int NumberOfVertices;
		public Hx.Geometry.Vector3[] Normals;
		public Hx.Geometry.Vector3[] Vertices;
		public Hx.Geometry.Vector4[] Tangents;
		public Hx.Geometry.Vector4[] Colors;
		private static int polygonCount = 0;
	}

	private Color customColor;
	private Vector4[] planes;
	private Vector3 decalNormal;
	private Vector3 decalBinormal;
	private Vector3 decalCenter;
	private Vector3 decalTangent;
	private Vector3 decalSize;
	private HxDecalClipper.PolygonPool polygonPool;
	private Hx.Geometry.WorldMeshes worldMesh;
	private Hx.Geometry.WorldData worldData;
	private List<HxDecalClipper.Polygon> polygonListCache;
	private List<HxDecalClipper.Polygon> clippedPolygonListCache;
	private List<Hx.Geometry.WorldData.SubPartData> alreadyClippedSubPartData;
	private float[] negativesCache;
	private List<int> indicesCache;
	private List<Vector3> verticesCache;
	private List<Vector3> normalsCache;
	private List<Vector2> uvsCache;
	private List<Vector4> tangentsCache;
	private List<Color32> colorCache;
	private Hx.Geometry.Vector3 bboxMin = Hx.Geometry.Vector3.Zero;
	private Hx.Geometry.Vector3 bboxMax = Hx.Geometry.Vector3.Zero;
}
