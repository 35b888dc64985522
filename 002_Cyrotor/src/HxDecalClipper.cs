/*
 * Projects a box-shaped decal onto the collidable world geometry and turns the result into a Unity
 * mesh. AddToMeshCache first derives the box's axes, six clip planes and XZ bounds from the
 * projection matrix. It then walks the world's sub-part grid cells under those bounds and gathers
 * each facing triangle as a pooled polygon. Each polygon is clipped against the six planes, and
 * the survivors are appended to per-instance vertex lists with decal-space UVs and fan-triangle
 * indices. Decal runs that step once, copies the lists into a pooled mesh and clears them; the
 * polygon lists, pool and dedupe list are emptied at the end of each AddToMeshCache call instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// An instance keeps mutable scratch lists and decal state for the length of a call, so one
/// instance serves one decal build at a time.
/// </summary>
public class HxDecalClipper : IDecalClipper
{
	public HxDecalClipper(Hx.Geometry.WorldMeshes worldMesh, Hx.Geometry.WorldData worldData)
	{
		// Six planes, filled by CalculatePlanes in the order binormal max, binormal min, tangent
		// max, tangent min, normal min, normal max.
		this.planes = new Vector4[6];
		this.polygonPool = new HxDecalClipper.PolygonPool();
		this.polygonListCache = new List<HxDecalClipper.Polygon>();
		this.clippedPolygonListCache = new List<HxDecalClipper.Polygon>();
		this.alreadyClippedSubPartData = new List<Hx.Geometry.WorldData.SubPartData>();
		// Ten entries, the length ClipPolygonAgainstPlane asserts; it holds one signed plane
		// distance per polygon vertex, and a polygon holds at most nine.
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

	/// <summary>
	/// Empties and drops every list and the pool; the clipper can't be used afterwards, since
	/// AddToMeshCache writes into planes, which is now null.
	/// </summary>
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

	/// <summary>
	/// Read only when OptionAddCustomColor is set, where FillMeshFromCache gives every vertex this
	/// color.
	/// </summary>
	public void SetCustomColor(Color customColor)
	{
		this.customColor = customColor;
	}

	/// <summary>
	/// Returns null when no triangle survives clipping, because FillMeshFromCache assigns a mesh
	/// only when there are indices; otherwise the mesh comes from the shared object pool under the
	/// Decal layer. The caches are cleared either way, so the next call starts empty.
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
	/// Appends to the vertex caches rather than replacing them. The per-call polygon lists must be
	/// empty on entry, as the asserts check, and are emptied again before returning.
	/// </summary>
	public void AddToMeshCache(WorldPatch worldPatch, Hx.Geometry.WorldMeshes worldMesh, Hx.Geometry.WorldData worldData, float pushDistance, Matrix4x4 projectionMatrix, Vector2 uvTiling, Vector2 uvOffset, float maximumAngle, int pickMask, int options)
	{
		Vector3 absoluteWorldPosition = worldPatch.AbsoluteWorldPosition2D;
		// Offset added to every gathered vertex: the negated absolute patch position, with
		// pushDistance added on Y so each vertex is raised by that amount.
		Hx.Geometry.Vector3 hxWorldPosition2D = new Hx.Geometry.Vector3(-absoluteWorldPosition.x, pushDistance - absoluteWorldPosition.y, -absoluteWorldPosition.z);
		Vector3 position = worldPatch.RootedTransform.position;
		// Translation by the negated rooted position, applied after the projection matrix, so the
		// box is expressed relative to the patch's rooted transform.
		Vector4 translationColumn = new Vector4(-position.x, -position.y, -position.z, 1f);
		Matrix4x4 translationMatrix = Matrix4x4.identity;
		translationMatrix.SetColumn(3, translationColumn);
		Matrix4x4 localMatrix = translationMatrix * projectionMatrix;
		this.CalculatePlanes(localMatrix);
		Hx.Geometry.Vector3 hxDecalBinormal = new Hx.Geometry.Vector3(this.decalBinormal.x, this.decalBinormal.y, this.decalBinormal.z);
		Hx.Geometry.Vector3 hxDecalTangent = new Hx.Geometry.Vector3(this.decalTangent.x, this.decalTangent.y, this.decalTangent.z);
		Hx.Geometry.Vector3 hxDecalTangentNormalized = Hx.Geometry.Vector3.Normalize(hxDecalTangent);
		// Every decal vertex gets this same tangent, the box's unit X axis, with handedness W
		// fixed at -1.
		Hx.Geometry.Vector4 hxTangentA = new Hx.Geometry.Vector4(hxDecalTangentNormalized.X, hxDecalTangentNormalized.Y, hxDecalTangentNormalized.Z, -1f);
		Hx.Geometry.Vector2 hxWorldPositionXZ = hxWorldPosition2D.XZ();
		Hx.Geometry.Vector2 bboxPositionMin = this.bboxMin.XZ();
		Hx.Geometry.Vector2 bboxPositionMax = this.bboxMax.XZ();
		// Decal bounds moved into the mesh data's own frame by subtracting the XZ offset that is
		// later added to vertices; grid cells and sub-part boxes are tested in this frame.
		Hx.Geometry.Vector2 relativeBBoxMin = bboxPositionMin - hxWorldPositionXZ;
		Hx.Geometry.Vector2 relativeBBoxMax = bboxPositionMax - hxWorldPositionXZ;
		Hx.Geometry.Vector3 upNormal = Hx.Geometry.Vector3.Zero;
		upNormal.Y = 1f;
		List<HxDecalClipper.Polygon> polygons = this.polygonListCache;
		Cyrotor.Diagnostics.Assert(polygons.Count == 0);
		// Example: maximumAngle 60 gives 0.5, so a triangle is kept only when its first normal's
		// dot with the decal binormal exceeds 0.5.
		float minimumCosine = Mathf.Cos(maximumAngle * Mathf.Deg2Rad);
		HxDecalClipper.Polygon polygon;
		// Grid cell range covering the bounds, floored and clamped to the grid. Example: grid
		// origin 0, cell size 10 and relative X from 25 to 48 visit cells 2 to 4. If the bounds
		// lie entirely off the grid, the min ends above the max and no cell is visited.
		Hx.Geometry.Vector2 minCellPosition = (relativeBBoxMin - worldData.PosToSubPartBBoxMin) / worldData.PosToSubPartCellSize;
		Hx.Geometry.Vector2 maxCellPosition = (relativeBBoxMax - worldData.PosToSubPartBBoxMin) / worldData.PosToSubPartCellSize;
		int minCellX = Math.Max(0, (int)Math.Floor(minCellPosition.X));
		int minCellY = Math.Max(0, (int)Math.Floor(minCellPosition.Y));
		int maxCellX = Math.Min(worldData.SubPartCountWidth - 1, (int)Math.Floor(maxCellPosition.X));
		int maxCellY = Math.Min(worldData.SubPartCountHeight - 1, (int)Math.Floor(maxCellPosition.Y));
		for (int j = minCellY; j <= maxCellY; j++)
		{
			for (int k = minCellX; k <= maxCellX; k++)
			{
				int cellIndex = k + j * worldData.SubPartCountWidth;
				// PosToSubPartDataIndex holds start offsets, so entry cellIndex + 1 ends this
				// cell's range in PosToSubPartDatas; the array needs one entry past the last cell.
				int firstSubPartDataIndex = (int)worldData.PosToSubPartDataIndex[cellIndex];
				int endSubPartDataIndex = (int)worldData.PosToSubPartDataIndex[cellIndex + 1];
				for (int l = firstSubPartDataIndex; l < endSubPartDataIndex; l++)
				{
					Hx.Geometry.WorldData.SubPartData subPartData = worldData.PosToSubPartDatas[l];
					Hx.Geometry.Mesh mesh = worldMesh.MeshList[(int)subPartData.MeshIndex];
					// Only meshes flagged collidable, and only sub-meshes sharing a bit with
					// pickMask, are considered.
					if ((mesh.OptionMasks & Hx.Geometry.WorldMeshes.EncodingValues.CollidableMeshOptionMask) != 0)
					{
						Hx.Geometry.Vector3[] vertices = mesh.Vertices;
						Hx.Geometry.Vector3[] normals = mesh.Normals;
						Hx.Geometry.Byte4[] colors = mesh.Colors;
						Hx.Geometry.Mesh.SubMesh subMesh = mesh.SubMeshes[(int)subPartData.SubMeshIndex];
						if ((subMesh.PickMask & pickMask) != 0)
						{
							Hx.Geometry.Vector2 subPartBBoxMin = subMesh.SubPartBBox[(int)(subPartData.SubMeshPartIndex * 2)].XZ();
							Hx.Geometry.Vector2 subPartBBoxMax = subMesh.SubPartBBox[(int)(subPartData.SubMeshPartIndex * 2) + 1].XZ();
							// Cheap reject on the sub-part's XZ box before any triangle is read.
							bool subPartTouchesDecal = Hx.Geometry.Vector2.BBoxTouch(relativeBBoxMin, relativeBBoxMax, subPartBBoxMin, subPartBBoxMax);
							if (subPartTouchesDecal)
							{
								bool alreadyClipped = false;
								// A sub-part can be listed in several cells; this linear search
								// over the sub-parts already taken in this call keeps its
								// triangles from being gathered twice.
								for (int m = 0; m < this.alreadyClippedSubPartData.Count; m++)
								{
									if (subPartData == this.alreadyClippedSubPartData[m])
									{
										alreadyClipped = true;
										break;
									}
								}
								if (!alreadyClipped)
								{
									this.alreadyClippedSubPartData.Add(subPartData);
									// SubPartTriangleIndices holds triangle start offsets, so the
									// next entry ends this part's range; each triangle takes three
									// consecutive entries in Indices.
									for (int n = subMesh.SubPartTriangleIndices[(int)subPartData.SubMeshPartIndex]; n < subMesh.SubPartTriangleIndices[(int)(subPartData.SubMeshPartIndex + 1L)]; n++)
									{
										int vertexIndexA = subMesh.Indices[n * 3];
										int vertexIndexB = subMesh.Indices[n * 3 + 1];
										int vertexIndexC = subMesh.Indices[n * 3 + 2];
										Hx.Geometry.Vector3 vertexA = vertices[vertexIndexA] + hxWorldPosition2D;
										Hx.Geometry.Vector3 vertexB = vertices[vertexIndexB] + hxWorldPosition2D;
										Hx.Geometry.Vector3 vertexC = vertices[vertexIndexC] + hxWorldPosition2D;
										Hx.Geometry.Vector3 min = Hx.Geometry.Vector3.Min(vertexA, Hx.Geometry.Vector3.Min(vertexB, vertexC));
										Hx.Geometry.Vector3 max = Hx.Geometry.Vector3.Max(vertexA, Hx.Geometry.Vector3.Max(vertexB, vertexC));
										// The vertices are already shifted, so their XZ box is
										// compared with the unshifted decal bounds.
										bool triangleTouchesDecal = Hx.Geometry.Vector2.BBoxTouch(min.XZ(), max.XZ(), bboxPositionMin, bboxPositionMax);
										if (triangleTouchesDecal)
										{
											Hx.Geometry.Vector3 hxNormalA;
											Hx.Geometry.Vector3 hxNormalB;
											Hx.Geometry.Vector3 hxNormalC;
											// Meshes without normals are treated as facing
											// straight up, so the angle test then compares the
											// binormal's Y with minimumCosine.
											if (normals != null)
											{
												hxNormalA = normals[vertexIndexA];
												hxNormalB = normals[vertexIndexB];
												hxNormalC = normals[vertexIndexC];
											}
											else
											{
												hxNormalA = upNormal;
												hxNormalB = upNormal;
												hxNormalC = upNormal;
											}
											// Only the first vertex's normal decides the facing
											// test for the whole triangle.
											float normalCosine = Hx.Geometry.Vector3.Dot(hxNormalA, hxDecalBinormal);
											if (normalCosine > minimumCosine)
											{
												Hx.Geometry.Vector4 colorA;
												Hx.Geometry.Vector4 colorB;
												Hx.Geometry.Vector4 colorC;
												// Byte colors become floats in 0..255, not 0..1, and
												// FillMeshCache rounds them back; without colors,
												// zeros are stored.
												if (colors != null)
												{
													Hx.Geometry.Byte4 byteColor = colors[vertexIndexA];
													colorA = new Hx.Geometry.Vector4(byteColor.X, byteColor.Y, byteColor.Z, byteColor.W);
													byteColor = colors[vertexIndexB];
													colorB = new Hx.Geometry.Vector4(byteColor.X, byteColor.Y, byteColor.Z, byteColor.W);
													byteColor = colors[vertexIndexC];
													colorC = new Hx.Geometry.Vector4(byteColor.X, byteColor.Y, byteColor.Z, byteColor.W);
												}
												else
												{
													colorA = Hx.Geometry.Vector4.Zero;
													colorB = Hx.Geometry.Vector4.Zero;
													colorC = Hx.Geometry.Vector4.Zero;
												}
												// Pooled polygon, valid only until polygonPool.Clear
												// at the end of this method.
												polygon = this.polygonPool.GetOrCreatePolygon();
												polygon.NumberOfVertices = 3;
												polygon.Vertices[0] = vertexA;
												polygon.Vertices[1] = vertexB;
												polygon.Vertices[2] = vertexC;
												polygon.Normals[0] = hxNormalA;
												polygon.Normals[1] = hxNormalB;
												polygon.Normals[2] = hxNormalC;
												polygon.Tangents[0] = hxTangentA;
												polygon.Tangents[1] = hxTangentA;
												polygon.Tangents[2] = hxTangentA;
												polygon.Colors[0] = colorA;
												polygon.Colors[1] = colorB;
												polygon.Colors[2] = colorC;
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
		// Clipping draws more polygons from the same pool, so the pool is cleared only after
		// FillMeshCache has copied the survivors out.
		this.ClipMesh(polygons, clippedPolygons);
		this.FillMeshCache(clippedPolygons, localMatrix, uvTiling, uvOffset, options);
		this.polygonListCache.Clear();
		this.clippedPolygonListCache.Clear();
		this.polygonPool.Clear();
		this.alreadyClippedSubPartData.Clear();
	}

	/// <summary>
	/// The matrix's first three columns are the box's tangent, binormal and normal axes, their
	/// lengths its full sizes, and its translation its center. Each plane (n, d) keeps points p
	/// with dot(p, n) + d &gt;= 0. A max plane keeps dot(p - center, axis) &lt;= size/2, and a min
	/// plane keeps it &gt;= -size/2. Example: center at origin and binormal length 2 keep binormal
	/// coordinates in -1..1.
	/// </summary>
	private void CalculatePlanes(Matrix4x4 localMatrix)
	{
		this.decalTangent = localMatrix.MultiplyVector(new Vector3(1f, 0f, 0f));
		this.decalBinormal = localMatrix.MultiplyVector(new Vector3(0f, 1f, 0f));
		this.decalNormal = localMatrix.MultiplyVector(new Vector3(0f, 0f, 1f));
		this.decalCenter = localMatrix.MultiplyPoint(new Vector3(0f, 0f, 0f));
		float tangentLength = this.decalTangent.magnitude;
		this.decalTangent = this.decalTangent.normalized;
		float binormalLength = this.decalBinormal.magnitude;
		this.decalBinormal = this.decalBinormal.normalized;
		float normalLength = this.decalNormal.magnitude;
		this.decalNormal = this.decalNormal.normalized;
		this.decalSize = new Vector3(tangentLength, binormalLength, normalLength);
		Vector4 binormalMaxPlane = new Vector4(-this.decalBinormal.x, -this.decalBinormal.y, -this.decalBinormal.z, this.decalSize.y * 0.5f + Vector3.Dot(this.decalCenter, this.decalBinormal));
		Vector4 binormalMinPlane = new Vector4(this.decalBinormal.x, this.decalBinormal.y, this.decalBinormal.z, this.decalSize.y * 0.5f - Vector3.Dot(this.decalCenter, this.decalBinormal));
		Vector4 tangentMaxPlane = new Vector4(-this.decalTangent.x, -this.decalTangent.y, -this.decalTangent.z, this.decalSize.x * 0.5f + Vector3.Dot(this.decalCenter, this.decalTangent));
		Vector4 tangentMinPlane = new Vector4(this.decalTangent.x, this.decalTangent.y, this.decalTangent.z, this.decalSize.x * 0.5f - Vector3.Dot(this.decalCenter, this.decalTangent));
		Vector4 normalMaxPlane = new Vector4(-this.decalNormal.x, -this.decalNormal.y, -this.decalNormal.z, this.decalSize.z * 0.5f + Vector3.Dot(this.decalCenter, this.decalNormal));
		Vector4 normalMinPlane = new Vector4(this.decalNormal.x, this.decalNormal.y, this.decalNormal.z, this.decalSize.z * 0.5f - Vector3.Dot(this.decalCenter, this.decalNormal));
		Vector3 minCornerOffset = -0.5f * (this.decalTangent * this.decalSize.x + this.decalBinormal * this.decalSize.y + this.decalNormal * this.decalSize.z);
		Vector3 bboxMinCorner = minCornerOffset;
		Vector3 bboxMaxCorner = bboxMinCorner;
		// For a positive size each loop runs with step 0 and then the full size, visiting the
		// eight box corners; their min and max give an axis-aligned box around the rotated one.
		for (float tangentStep = 0f; tangentStep <= this.decalSize.x; tangentStep += this.decalSize.x)
		{
			for (float binormalStep = 0f; binormalStep <= this.decalSize.y; binormalStep += this.decalSize.y)
			{
				for (float normalStep = 0f; normalStep <= this.decalSize.z; normalStep += this.decalSize.z)
				{
					Vector3 corner = minCornerOffset + tangentStep * this.decalTangent + binormalStep * this.decalBinormal + normalStep * this.decalNormal;
					bboxMinCorner = Vector3.Min(bboxMinCorner, corner);
					bboxMaxCorner = Vector3.Max(bboxMaxCorner, corner);
				}
			}
		}
		bboxMinCorner += this.decalCenter;
		bboxMaxCorner += this.decalCenter;
		this.bboxMin = new Hx.Geometry.Vector3(bboxMinCorner.x, bboxMinCorner.y, bboxMinCorner.z);
		this.bboxMax = new Hx.Geometry.Vector3(bboxMaxCorner.x, bboxMaxCorner.y, bboxMaxCorner.z);
		this.planes[0] = binormalMaxPlane;
		this.planes[1] = binormalMinPlane;
		this.planes[2] = tangentMaxPlane;
		this.planes[3] = tangentMinPlane;
		this.planes[4] = normalMinPlane;
		this.planes[5] = normalMaxPlane;
	}

	/// <summary>
	/// Each polygon goes through all six planes in turn and stops as soon as one plane leaves
	/// nothing. Survivors are added to clippedPolygons, and the total of their vertex counts is
	/// returned.
	/// </summary>
	private int ClipMesh(List<HxDecalClipper.Polygon> polygons, List<HxDecalClipper.Polygon> clippedPolygons)
	{
		Cyrotor.Diagnostics.Assert(clippedPolygons != null);
		Cyrotor.Diagnostics.Assert(clippedPolygons.Count == 0);
		int vertexCount = 0;
		float[] dots = this.negativesCache;
		for (int i = 0; i < polygons.Count; i++)
		{
			HxDecalClipper.Polygon polygon = polygons[i];
			for (int j = 0; j < this.planes.Length; j++)
			{
				HxDecalClipper.Polygon.ClipPolygonAgainstPlane(ref polygon, this.planes[j], dots, this.polygonPool);
				if (polygon == null)
				{
					break;
				}
			}
			if (polygon != null)
			{
				clippedPolygons.Add(polygon);
				vertexCount += polygon.NumberOfVertices;
			}
		}
		return vertexCount;
	}

	/// <summary>
	/// Converts the clipped polygons to Unity types and appends them to the caches. vertexIndex
	/// starts at the current cache count, so indices stay valid when the caches already hold
	/// vertices from an earlier call.
	/// </summary>
	private void FillMeshCache(List<HxDecalClipper.Polygon> clippedPolygons, Matrix4x4 localMatrix, Vector2 uvTiling, Vector2 uvOffset, int options)
	{
		Matrix4x4 inverseLocalMatrix = localMatrix.inverse;
		int vertexIndex = this.verticesCache.Count;
		// Colors are appended only under this option, one per vertex.
		bool addCollidableMeshColor = (options & IDecalClipperOptions.OptionAddColorFromCollidableMesh) != 0;
		for (int i = 0; i < clippedPolygons.Count; i++)
		{
			HxDecalClipper.Polygon polygon = clippedPolygons[i];
			int firstVertexIndex = vertexIndex;
			for (int j = 0; j < polygon.NumberOfVertices; j++)
			{
				Hx.Geometry.Vector3 hxVertex = polygon.Vertices[j];
				Hx.Geometry.Vector3 hxNormal = polygon.Normals[j];
				Hx.Geometry.Vector4 hxTangent = polygon.Tangents[j];
				Vector3 vertex = new Vector3(hxVertex.X, hxVertex.Y, hxVertex.Z);
				Vector3 normal = new Vector3(hxNormal.X, hxNormal.Y, hxNormal.Z);
				Vector4 tangent = new Vector4(hxTangent.X, hxTangent.Y, hxTangent.Z, hxTangent.W);
				this.verticesCache.Add(vertex);
				this.normalsCache.Add(normal);
				this.tangentsCache.Add(tangent);
				if (addCollidableMeshColor)
				{
					Hx.Geometry.Vector4 color = polygon.Colors[j];
					// Rounded and clamped to a byte. Example: 254.6 becomes 255 and -0.3 becomes
					// 0.
					byte r = (byte)Math.Max(0, Math.Min(255, (int)Math.Round(color.X)));
					byte g = (byte)Math.Max(0, Math.Min(255, (int)Math.Round(color.Y)));
					byte b = (byte)Math.Max(0, Math.Min(255, (int)Math.Round(color.Z)));
					byte a = (byte)Math.Max(0, Math.Min(255, (int)Math.Round(color.W)));
					this.colorCache.Add(new Color32(r, g, b, a));
				}
				// Back into decal space, where the box spans -0.5..0.5, so x and z map to 0..1
				// UVs. For example, decalSpacePosition.x = 0.25 gives u = 0.75 before tiling and offset.
				Vector3 decalSpacePosition = inverseLocalMatrix.MultiplyPoint(vertex);
				float u = 0.5f + decalSpacePosition.x;
				float v = 0.5f + decalSpacePosition.z;
				// The 0.01 slack tolerates rounding at clipped edges.
				Cyrotor.Diagnostics.Assert(u >= -0.01f);
				Cyrotor.Diagnostics.Assert(u <= 1.01f);
				Cyrotor.Diagnostics.Assert(v >= -0.01f);
				Cyrotor.Diagnostics.Assert(v <= 1.01f);
				u *= uvTiling.x;
				v *= uvTiling.y;
				u += uvOffset.x;
				v += uvOffset.y;
				this.uvsCache.Add(new Vector2(u, v));
				// Fan triangulation around the polygon's first vertex. A polygon with n vertices
				// gives n - 2 triangles, for example (firstVertexIndex, firstVertexIndex+1, firstVertexIndex+2).
				if (j < polygon.NumberOfVertices - 2)
				{
					this.indicesCache.Add(firstVertexIndex);
					this.indicesCache.Add(vertexIndex + 1);
					this.indicesCache.Add(vertexIndex + 2);
				}
				vertexIndex++;
			}
		}
	}

	/// <summary>
	/// Leaves mesh untouched, so Decal gets null, when no triangles were produced. The attribute
	/// lists must have equal lengths, as asserted. Triangles are assigned last, after the vertices
	/// they index exist on the mesh.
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
			// The custom color fills one entry per vertex only when no collidable-mesh colors were
			// gathered; both options together reach the failing assert and keep the gathered
			// colors.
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
				// Colors are assigned only when some were gathered or filled in.
				mesh.colors32 = this.colorCache.ToArray();
			}
			mesh.triangles = this.indicesCache.ToArray();
		}
	}

	/// <summary>
	/// Empties the output lists, so a clipper handed back to the manager's pool starts its next
	/// decal with nothing left over.
	/// </summary>
	private void ClearCache()
	{
		this.indicesCache.Clear();
		this.verticesCache.Clear();
		this.normalsCache.Clear();
		this.uvsCache.Clear();
		this.tangentsCache.Clear();
		this.colorCache.Clear();
	}

	/// <summary>
	/// Only grows. Clear resets the used count, and later GetOrCreatePolygon calls hand the same
	/// instances out again after Reset, so polygons fetched before a Clear must not be used
	/// afterwards.
	/// </summary>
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

		public void Clear()
		{
			this.polygonUsedCount = 0;
		}

		private List<HxDecalClipper.Polygon> polygons;
		private int polygonUsedCount;
	}

	/// <summary>
	/// Fixed capacity of nine entries per attribute array; NumberOfVertices says how many are in
	/// use, and Reset only zeroes that count.
	/// </summary>
	private class Polygon
	{
			public Polygon()
			{
				this.NumberOfVertices = 0;
				this.Vertices = new Hx.Geometry.Vector3[9];
				this.Normals = new Hx.Geometry.Vector3[9];
				this.Tangents = new Hx.Geometry.Vector4[9];
				this.Colors = new Hx.Geometry.Vector4[9];
				// Static count of every Polygon constructed across all clippers, read by
				// PolygonCount.
				HxDecalClipper.Polygon.polygonCount++;
			}

		public static int PolygonCount()
		{
			return HxDecalClipper.Polygon.polygonCount;
		}

		/// <summary>
		/// Sutherland-Hodgman clipping against one plane, where vertices at signed distance &gt;= 0
		/// are inside, so a vertex on the plane is kept. All outside sets polygon to null and
		/// returns false. All inside leaves it unchanged. Otherwise a new pooled polygon replaces
		/// it, and the input stays in the pool untouched.
		/// </summary>
		public static bool ClipPolygonAgainstPlane(ref HxDecalClipper.Polygon polygon, Vector4 plane, float[] dots, HxDecalClipper.PolygonPool pool)
		{
			Cyrotor.Diagnostics.Assert(dots != null);
			Cyrotor.Diagnostics.Assert(dots.Length == 10);
			Hx.Geometry.Vector3 planeNormal = new Hx.Geometry.Vector3(plane.x, plane.y, plane.z);
			int negativeCount = 0;
			for (int i = 0; i < polygon.NumberOfVertices; i++)
			{
				dots[i] = Hx.Geometry.Vector3.Dot(polygon.Vertices[i], planeNormal) + plane.w;
				if (dots[i] < 0f)
				{
					negativeCount++;
				}
			}
			bool result;
			if (negativeCount == polygon.NumberOfVertices)
			{
				polygon = null;
				result = false;
			}
			else if (negativeCount == 0)
			{
				result = true;
			}
			else
			{
				HxDecalClipper.Polygon clippedPolygon = pool.GetOrCreatePolygon();
				clippedPolygon.NumberOfVertices = 0;
				// Each edge runs from the previous vertex to vertex j: a sign change emits the
				// crossing point, then vertex j is emitted if inside, keeping the winding order. A
				// convex polygon gains at most one vertex per plane, so a triangle through six
				// planes has at most nine.
				for (int j = 0; j < polygon.NumberOfVertices; j++)
				{
					int previousIndex = (j != 0) ? (j - 1) : (polygon.NumberOfVertices - 1);
					if ((dots[j] < 0f) != (dots[previousIndex] < 0f))
					{
						float currentDot = dots[j];
						float previousDot = dots[previousIndex];
						// Fraction of the way from vertex j toward the previous vertex where the
						// distance reaches zero. Example: currentDot -1 and previousDot 3 give
						// 0.25, and -1 + 0.25 * 4 = 0.
						float fraction = currentDot / (currentDot - previousDot);
						Cyrotor.Diagnostics.Assert(fraction >= 0f);
						Cyrotor.Diagnostics.Assert(fraction <= 1.001f);
						clippedPolygon.Vertices[clippedPolygon.NumberOfVertices] = Hx.Geometry.Vector3.Lerp(polygon.Vertices[j], polygon.Vertices[previousIndex], fraction);
						clippedPolygon.Tangents[clippedPolygon.NumberOfVertices] = Hx.Geometry.Vector4.Lerp(polygon.Tangents[j], polygon.Tangents[previousIndex], fraction);
						// Interpolated normals are renormalized, since lerping two unit vectors
						// can shorten the result.
						clippedPolygon.Normals[clippedPolygon.NumberOfVertices] = Hx.Geometry.Vector3.Lerp(polygon.Normals[j], polygon.Normals[previousIndex], fraction).Normalized();
						clippedPolygon.Colors[clippedPolygon.NumberOfVertices] = Hx.Geometry.Vector4.Lerp(polygon.Colors[j], polygon.Colors[previousIndex], fraction);
						clippedPolygon.NumberOfVertices++;
					}
					if (dots[j] >= 0f)
					{
						clippedPolygon.Tangents[clippedPolygon.NumberOfVertices] = polygon.Tangents[j];
						clippedPolygon.Vertices[clippedPolygon.NumberOfVertices] = polygon.Vertices[j];
						clippedPolygon.Normals[clippedPolygon.NumberOfVertices] = polygon.Normals[j];
						clippedPolygon.Colors[clippedPolygon.NumberOfVertices] = polygon.Colors[j];
						clippedPolygon.NumberOfVertices++;
					}
				}
				polygon = clippedPolygon;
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
	/// <summary>
	/// Set by CalculatePlanes on every call: the unit axes, center and full sizes of the current
	/// decal box.
	/// </summary>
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
	/// <summary>
	/// The XZ part of these bounds drives the grid and triangle culling in AddToMeshCache;
	/// recomputed on every call.
	/// </summary>
	private Hx.Geometry.Vector3 bboxMin = Hx.Geometry.Vector3.Zero;
	private Hx.Geometry.Vector3 bboxMax = Hx.Geometry.Vector3.Zero;
}
