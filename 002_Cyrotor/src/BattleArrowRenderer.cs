/*
 * Draws a battle arrow between two points as a textured strip of triangles, and crossfades old and
 * new versions of it whenever its shape or colors change. Awake reads the materials and shadow
 * settings from the MeshRenderer and checks the column and texture settings. Each frame, Update
 * retires the current mesh to a fading list when a property setter has marked it dirty, builds a
 * fresh one with CreateEmptyMesh followed by UpdateMesh, and draws every live mesh through
 * Graphics.DrawMesh with its visibility in the _Status shader vector. Fading meshes go back to the
 * pool once their visibility drops below zero, and the GameObject can switch itself off once
 * nothing is left to show.
 */
using Cyrotor;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

[RequireComponent(typeof(MeshRenderer))]
public class BattleArrowRenderer : Cyrotor.Unity.Framework.Behaviour
{
	public bool Verbose;

	/// <summary>
	/// Copied from the MeshRenderer in Awake; each of these materials draws the mesh once per frame
	/// in DrawOneMesh.
	/// </summary>
	private Material[] sharedMaterials;

	private bool castShadows;

	private bool receiveShadows;

	/// <summary>
	/// Set by the constructor and by the shape and color setters; Update reads it once to decide
	/// whether to retire the current mesh, then clears it.
	/// </summary>
	private bool dirty;

	private Mesh currentMesh;

	/// <summary>
	/// Fade level of currentMesh in [0, 1], sent to the shader; every new mesh starts at 0.
	/// </summary>
	private float currentMeshVisibility;

	private static string arrowStatusShaderParamName = "_Status";

	/// <summary>
	/// Cached on the first Awake of any instance, since -1 marks it as not yet looked up.
	/// </summary>
	private static int arrowStatusShaderParamId = -1;

	/// <summary>
	/// Visibility per second that a new mesh gains (0 to 1 in 0.2 s) and that a hidden or retired
	/// mesh loses (1 to 0 in 0.5 s).
	/// </summary>
	private static float gainPerSecond = 5f;

	private static float loosePerSecond = 2f;

	/// <summary>
	/// Retired meshes with their current visibility; each one keeps fading and drawing until its
	/// value goes below zero.
	/// </summary>
	private List<KeyValuePair<Mesh, float>> previousMeshes;

	private MaterialPropertyBlock materialPropertyBlock;

	/// <summary>
	/// Pixel size of the arrow texture; textureFirstPart and textureSecondPart split it along u
	/// into a start part, a stretched middle and an end part.
	/// </summary>
	[SerializeField]
	private int textureWidth = 512;

	[SerializeField]
	private int textureHeight = 256;

	[SerializeField]
	private int textureFirstPart = 100;

	[SerializeField]
	private int textureSecondPart = 200;

	/// <summary>
	/// Columns along the arrow, each with three vertices across it; Awake raises it to at least 4.
	/// </summary>
	[SerializeField]
	private int vertexCount = 10;

	/// <summary>
	/// Narrow enough for the ends (their texture parts at this width) to fit in an arrow of one unit, the length
	/// that an arrow collapsed onto its start is drawn at (the prefab may set another).
	/// </summary>
	[SerializeField]
	private float width = 0.5f;

	[SerializeField]
	private Color startColor = Color.white;

	[SerializeField]
	private Color endColor = Color.white;

	/// <summary>
	/// When set, the GameObject is deactivated once the arrow has faded out; it is not serialized,
	/// so only code sets it.
	/// </summary>
	private bool autoDeactivateGameObjectAtEndOfAnimation;

	[SerializeField]
	private bool hide;

	/// <summary>
	/// Distance cut off the start of the arrow, along the start-to-end direction, before the mesh
	/// is built; endDistanceToRemove does the same at the end.
	/// </summary>
	[SerializeField]
	private float startDistanceToRemove;

	[SerializeField]
	private float endDistanceToRemove;

	[SerializeField]
	private Vector3 startPos;

	[SerializeField]
	private Vector3 endPos;

	/// <summary>
	/// Peak height as a fraction of the trimmed length: 0.25 on a length of 4 gives 1.
	/// </summary>
	[SerializeField]
	private float heightProportion;

	/// <summary>
	/// The columns where the texture's second and third parts begin: with the texture laid evenly along the
	/// default ten columns, at 100 / 512 and 200 / 512 of the arrow (the prefab may set others).
	/// </summary>
	[SerializeField]
	private int firstPartVertexIndex = 2;

	[SerializeField]
	private int secondPartVertexIndex = 4;

	/// <summary>
	/// When true, positions are world coordinates drawn with the identity matrix; otherwise they go
	/// through the transform.
	/// </summary>
	[SerializeField]
	private bool useWorldSpace;

	/// <summary>
	/// Each setter that changes shape or color marks the arrow dirty only on a real change, so
	/// assigning the same value causes no rebuild or crossfade.
	/// </summary>
	public float Width
	{
		get
		{
			return this.width;
		}
		set
		{
			if (this.width != value)
			{
				this.width = value;
				this.dirty = true;
			}
		}
	}

	public Color StartColor
	{
		get
		{
			return this.startColor;
		}
		set
		{
			if (this.startColor != value)
			{
				this.startColor = value;
				this.dirty = true;
			}
		}
	}

	public Color EndColor
	{
		get
		{
			return this.endColor;
		}
		set
		{
			if (this.endColor != value)
			{
				this.endColor = value;
				this.dirty = true;
			}
		}
	}

	public Vector3 StartPos
	{
		get
		{
			return this.startPos;
		}
		set
		{
			if (this.startPos != value)
			{
				this.startPos = value;
				this.dirty = true;
			}
		}
	}

	public Vector3 EndPos
	{
		get
		{
			return this.endPos;
		}
		set
		{
			if (this.endPos != value)
			{
				this.endPos = value;
				this.dirty = true;
			}
		}
	}

	public float HeightProportion
	{
		get
		{
			return this.heightProportion;
		}
		set
		{
			if (this.heightProportion != value)
			{
				this.heightProportion = value;
				this.dirty = true;
			}
		}
	}

	/// <summary>
	/// Hiding does not mark the arrow dirty: Update fades the current mesh out at loosePerSecond
	/// and fades it back in when it is shown again, without rebuilding it.
	/// </summary>
	public bool Hide
	{
		get
		{
			return this.hide;
		}
		set
		{
			if (this.hide != value)
			{
				this.hide = value;
			}
		}
	}

	public bool AutoDeactivateGameObjectAtEndOfAnimation
	{
		get
		{
			return this.autoDeactivateGameObjectAtEndOfAnimation;
		}
		// Checked at once, so an arrow that has already faded out is switched off without waiting
		// for Update.
		set
		{
			if (this.autoDeactivateGameObjectAtEndOfAnimation != value)
			{
				this.autoDeactivateGameObjectAtEndOfAnimation = value;
				this.AutoDeactivateGameObjectIFN();
			}
		}
	}

	/// <summary>
	/// Starts dirty, but with no current mesh yet the first Update just builds one.
	/// </summary>
	public BattleArrowRenderer()
	{
		this.dirty = true;
	}

	/// <summary>
	/// Every mesh here, current or fading, goes back to the shared pool under the BattleArrow
	/// layer (or is destroyed when there is no pool), and the fading list ends up empty.
	/// </summary>
	private void DestroyMesh()
	{
		if (this.currentMesh != null)
		{
			BattleArrowRenderer.ReleaseMesh(this.currentMesh);
			this.currentMesh = null;
		}
		int index = 0;
		while (index < this.previousMeshes.Count)
		{
			BattleArrowRenderer.ReleaseMesh(this.previousMeshes[index].Key);
			index++;
		}
		this.previousMeshes.Clear();
	}

	/// <summary>
	/// CreateEmptyMesh makes the mesh with new Mesh() when there is no pool, so it is destroyed then.
	/// </summary>
	private static void ReleaseMesh(Mesh mesh)
	{
		if (UnityGraphicObjectPool.Singleton == null)
		{
			UnityEngine.Object.Destroy(mesh);
		}
		else
		{
			UnityGraphicObjectPool.Singleton.Release(mesh, PrimitiveLayerMask.BattleArrow);
		}
	}

	/// <summary>
	/// Hands every mesh back and drops the material references taken from the MeshRenderer.
	/// </summary>
	public void Dispose()
	{
		this.DestroyMesh();
		this.sharedMaterials = null;
	}

	private void DrawOneMesh(Mesh mesh, Matrix4x4 matrix, float visibilityStatus)
	{
		// Cleared and refilled for each mesh, so that each draw carries that mesh's visibility in
		// the x of _Status.
		this.materialPropertyBlock.Clear();
		this.materialPropertyBlock.SetVector(BattleArrowRenderer.arrowStatusShaderParamId, new Vector4(visibilityStatus, 0f, 0f, 0f));
		// Graphics.DrawMesh draws for the current frame only, which is why Update calls this every
		// frame; each material draws submesh 0, on layer 0, for all cameras.
		for (int i = 0; i < this.sharedMaterials.Length; i++)
		{
			UnityEngine.Graphics.DrawMesh(mesh, matrix, this.sharedMaterials[i], 0, null, 0, this.materialPropertyBlock, this.castShadows, this.receiveShadows);
		}
	}

	private Mesh CreateEmptyMesh()
	{
		// Pooled meshes come from the BattleArrow layer; with no pool a new Mesh is made, and
		// ReleaseMesh later destroys it.
		Mesh mesh = (!(UnityGraphicObjectPool.Singleton == null) ? UnityGraphicObjectPool.Singleton.GetOrCreateMesh(PrimitiveLayerMask.BattleArrow) : new Mesh());
		// Vertices stay at zero here, and only uv and triangles are final; UpdateMesh fills in
		// positions, normals and colors. With 10 columns this gives 30 vertices and 9 segments of
		// 12 indices, 108 in all.
		Vector3[] vertices = new Vector3[this.vertexCount * 3];
		Vector3[] normals = new Vector3[vertices.Length];
		Vector2[] uvs = new Vector2[vertices.Length];
		Color[] colors = new Color[vertices.Length];
		int[] indices = new int[12 * (this.vertexCount - 1)];
		Vector3 defaultNormal = new Vector3(0f, 0f, 0f);
		for (int i = 0; i < vertices.Length; i++)
		{
			vertices[i] = Vector3.zero;
			normals[i] = defaultNormal;
			colors[i] = Color.white;
		}
		float firstPartU = this.textureFirstPart / (float)this.textureWidth;
		float secondPartU = this.textureSecondPart / (float)this.textureWidth;
		// u runs from 0 to firstPartU over the columns up to firstPartVertexIndex, then to
		// secondPartU at secondPartVertexIndex, then to 1 at the last column. With the defaults,
		// firstPartU ≈ 0.195 and secondPartU ≈ 0.391; column 3 gets 0.293, and column 7 (ratio
		// 3/5) gets 0.391 × 0.4 + 0.6 ≈ 0.756.
		for (int j = 0; j < this.vertexCount; j++)
		{
			float u = 0f;
			if (j > this.firstPartVertexIndex)
			{
				if (j <= this.secondPartVertexIndex)
				{
					float ratio = (j - this.firstPartVertexIndex) / (float)(this.secondPartVertexIndex - this.firstPartVertexIndex);
					u = firstPartU * (1f - ratio) + secondPartU * ratio;
				}
				else
				{
					float ratio = (j - this.secondPartVertexIndex) / (float)(this.vertexCount - 1 - this.secondPartVertexIndex);
					u = secondPartU * (1f - ratio) + ratio;
				}
			}
			else
			{
				float ratio = j / (float)this.firstPartVertexIndex;
				u = ratio * firstPartU;
			}
			// A column's three vertices share its u and take v values of 0, 0.5 and 1 across the
			// width.
			uvs[j * 3] = new Vector2(u, 0f);
			uvs[j * 3 + 1] = new Vector2(u, 0.5f);
			uvs[j * 3 + 2] = new Vector2(u, 1f);
		}
		// Each segment joins column k (vertices 3k to 3k+2) to column k+1 with four triangles that
		// all meet at the next column's center, 3k+4: two on the left half and two on the right.
		for (int k = 0; k + 1 < this.vertexCount; k++)
		{
			int indexOffset = k * 6 * 2;
			int vertexOffset = k * 3;
			indices[indexOffset] = vertexOffset;
			indices[indexOffset + 1] = vertexOffset + 3;
			indices[indexOffset + 2] = vertexOffset + 4;
			indices[indexOffset + 3] = vertexOffset;
			indices[indexOffset + 4] = vertexOffset + 4;
			indices[indexOffset + 5] = vertexOffset + 1;
			indices[indexOffset + 6] = vertexOffset + 1;
			indices[indexOffset + 7] = vertexOffset + 4;
			indices[indexOffset + 8] = vertexOffset + 2;
			indices[indexOffset + 9] = vertexOffset + 2;
			indices[indexOffset + 10] = vertexOffset + 4;
			indices[indexOffset + 11] = vertexOffset + 5;
		}
		mesh.vertices = vertices;
		mesh.normals = normals;
		mesh.uv = uvs;
		mesh.colors = colors;
		mesh.SetIndices(indices, MeshTopology.Triangles, 0);
		return mesh;
	}

	protected override IEnumerator Start()
	{
		yield return base.Start();
	}

	private void AutoDeactivateGameObjectIFN()
	{
		// Switches off only when nothing is left to draw: either no current mesh or one that is
		// hidden and fully faded, and no retired mesh still fading.
		if (this.autoDeactivateGameObjectAtEndOfAnimation && (this.currentMesh == null || this.hide && this.currentMeshVisibility == 0f) && this.previousMeshes.Count == 0)
		{
			base.gameObject.SetActive(false);
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// Fewer than 4 columns cannot hold the three texture parts; the index checks below only
		// log errors and leave the values as they are.
		if (this.vertexCount < 4)
		{
			this.vertexCount = 4;
		}
		if (this.firstPartVertexIndex < 1 || this.firstPartVertexIndex >= this.secondPartVertexIndex)
		{
			object[] firstPartArgs = new object[] { this.name, this.firstPartVertexIndex, this.secondPartVertexIndex };
			Diagnostics.LogError("In BattleArroRenderer [{0}] firstPartVertexIndex [{1}] should be greater than [0] and lesser than secondPartVertexIndex[{2}]", firstPartArgs);
		}
		if (this.secondPartVertexIndex <= this.firstPartVertexIndex || this.secondPartVertexIndex >= this.vertexCount)
		{
			object[] secondPartArgs = new object[] { this.name, this.secondPartVertexIndex, this.firstPartVertexIndex, this.vertexCount };
			Diagnostics.LogError("In BattleArroRenderer [{0}] secondPartVertexIndex [{1}] should be greater than [{2}] and lesser than vertexCount[{3}]", secondPartArgs);
		}
		if (this.textureFirstPart < 0 || this.textureFirstPart > this.textureSecondPart)
		{
			object[] textureFirstPartArgs = new object[] { this.name, this.textureFirstPart, this.textureSecondPart };
			Diagnostics.LogError("In BattleArroRenderer [{0}] textureFirstPart [{1}] should be between [0] and textureSecondPart[{2}]", textureFirstPartArgs);
		}
		if (this.textureSecondPart < this.textureFirstPart || this.textureSecondPart > this.textureWidth)
		{
			object[] textureSecondPartArgs = new object[] { this.name, this.textureSecondPart, this.textureFirstPart, this.textureWidth };
			Diagnostics.LogError("In BattleArroRenderer [{0}] textureSecondPart [{1}] should be between [{2}] and textureWidth[{3}]", textureSecondPartArgs);
		}
		if (this.textureWidth <= 0)
		{
			Diagnostics.LogError("In BattleArroRenderer [{0}] textureWidth [{1}] should be greater than [0]", new object[] { this.name, this.textureWidth });
		}
		if (this.textureHeight <= 0)
		{
			Diagnostics.LogError("In BattleArroRenderer [{0}] textureHeight [{1}] should be greater than [0]", new object[] { this.name, this.textureHeight });
		}
		MeshRenderer meshRenderer = base.GetComponent<MeshRenderer>();
		// Drawing goes through Graphics.DrawMesh, so the MeshRenderer is only read here for its
		// materials and shadow settings.
		this.sharedMaterials = meshRenderer.sharedMaterials;
		this.castShadows = meshRenderer.shadowCastingMode == ShadowCastingMode.On;
		this.receiveShadows = meshRenderer.receiveShadows;
		// Created here, so DestroyMesh and Update depend on Awake having run.
		this.previousMeshes = new List<KeyValuePair<Mesh, float>>();
		this.materialPropertyBlock = new MaterialPropertyBlock();
		if (BattleArrowRenderer.arrowStatusShaderParamId == -1)
		{
			BattleArrowRenderer.arrowStatusShaderParamId = Shader.PropertyToID(BattleArrowRenderer.arrowStatusShaderParamName);
		}
	}

	protected void Update()
	{
		float deltaTime = UnityEngine.Time.deltaTime;
		// A shape or color change retires the current mesh with its visibility, so it fades out
		// while the new one fades in.
		if (this.dirty && this.dirty && this.currentMesh != null)
		{
			this.previousMeshes.Add(new KeyValuePair<Mesh, float>(this.currentMesh, this.currentMeshVisibility));
			this.currentMesh = null;
		}
		// While the arrow is hidden no mesh is built; a change made during that time shows on the
		// mesh built once Hide is cleared.
		if (this.currentMesh == null && !this.hide)
		{
			this.currentMeshVisibility = 0f;
			this.currentMesh = this.CreateEmptyMesh();
			this.UpdateMesh(this.currentMesh);
		}
		this.dirty = false;
		Matrix4x4 matrix = (!this.useWorldSpace ? base.transform.localToWorldMatrix : Matrix4x4.identity);
		int index = 0;
		// index moves on only when a mesh is kept, because RemoveAt shifts the next mesh into its
		// place. At 60 fps a mesh at 1 loses about 0.033 per frame and is released after about 30
		// frames.
		while (index < this.previousMeshes.Count)
		{
			KeyValuePair<Mesh, float> previous = this.previousMeshes[index];
			KeyValuePair<Mesh, float> faded = new KeyValuePair<Mesh, float>(previous.Key, previous.Value - BattleArrowRenderer.loosePerSecond * deltaTime);
			if (faded.Value >= 0f)
			{
				this.previousMeshes[index] = faded;
				this.DrawOneMesh(faded.Key, matrix, faded.Value);
				index++;
			}
			else
			{
				BattleArrowRenderer.ReleaseMesh(previous.Key);
				this.previousMeshes.RemoveAt(index);
			}
		}
		if (this.currentMesh != null)
		{
			if (!this.hide)
			{
				// At 5 per second a new mesh reaches full visibility in 0.2 s; while hidden it
				// falls at 2 per second and is no longer drawn once it reaches 0.
				this.currentMeshVisibility = Math.Min(1f, this.currentMeshVisibility + deltaTime * BattleArrowRenderer.gainPerSecond);
			}
			else
			{
				this.currentMeshVisibility = Math.Max(0f, this.currentMeshVisibility - deltaTime * BattleArrowRenderer.loosePerSecond);
			}
			if (this.currentMeshVisibility > 0f)
			{
				this.DrawOneMesh(this.currentMesh, matrix, this.currentMeshVisibility);
			}
		}
		this.AutoDeactivateGameObjectIFN();
	}

	private void UpdateMesh(Mesh mesh)
	{
		// The ends are trimmed along the normalized direction. Start (0,0,0) and end (10,0,0) with
		// trims of 1 and 2 give 1 to 8, a length of 7, and with heightProportion 0.2 a height of
		// 1.4. When start equals end, the direction stays zero, nothing is trimmed and the length
		// falls back to 1.
		Vector3 direction = this.EndPos - this.StartPos;
		if (direction.sqrMagnitude > 0f)
		{
			direction = direction.normalized;
		}
		Vector3 start = this.startPos + direction * this.startDistanceToRemove;
		Vector3 end = this.endPos - direction * this.endDistanceToRemove;
		float length = (end - start).magnitude;
		if (length == 0f)
		{
			length = 1f;
		}
		float height = length * this.heightProportion;
		this.UpdateMesh(mesh, start, end, this.StartColor, this.EndColor, this.width, height);
	}

	private void UpdateMesh(Mesh mesh, Vector3 startPosToUse, Vector3 endPosToUse, Color startColorToUse, Color endColorToUse, float widthToUse, float heightToUse)
	{
		Diagnostics.Assert(this.textureWidth > 0);
		Diagnostics.Assert(this.textureHeight > 0);
		Diagnostics.Assert(this.firstPartVertexIndex > 0);
		Diagnostics.Assert(this.firstPartVertexIndex < this.secondPartVertexIndex);
		Diagnostics.Assert(this.secondPartVertexIndex + 1 < this.textureWidth);
		Vector3[] vertices = mesh.vertices;
		Color[] colors = mesh.colors;
		Vector3[] normals = mesh.normals;
		Diagnostics.Assert(vertices.Length == this.vertexCount * 3);
		Vector3 direction = endPosToUse - startPosToUse;
		if (direction.sqrMagnitude > 0f)
		{
			direction = direction.normalized;
		}
		float length = (endPosToUse - startPosToUse).magnitude;
		if (length == 0f)
		{
			length = 1f;
		}
		// The end parts keep the texture's aspect ratio at the arrow's width, so only the middle
		// part stretches. At width 0.5 with the defaults, the first part is 0.5 × 100/256 ≈ 0.195
		// and the last part is 0.5 × 312/256 ≈ 0.609.
		float firstPartLength = widthToUse * this.textureFirstPart / this.textureHeight;
		float lastPartLength = widthToUse * (this.textureWidth - this.textureSecondPart) / this.textureHeight;
		// For a direction in the XZ plane this is the horizontal perpendicular, so (1,0,0) gives
		// (0,0,1); the vertices are spread along it by the width field.
		Vector3 side = new Vector3(-direction.z, direction.y, direction.x);
		// progress places each column as a fraction of the length, matching the u split in
		// CreateEmptyMesh. With length 4 and the part lengths above, column 2 sits at 0.195/4 ≈
		// 0.049 and column 4 at (4 − 0.609)/4 ≈ 0.848.
		for (int i = 0; i < this.vertexCount; i++)
		{
			float progress = 0f;
			if (i > this.firstPartVertexIndex)
			{
				if (i <= this.secondPartVertexIndex)
				{
					float ratio = (i - this.firstPartVertexIndex) / (float)(this.secondPartVertexIndex - this.firstPartVertexIndex);
					Diagnostics.Assert(ratio >= 0f);
					Diagnostics.Assert(ratio <= 1f);
					progress = (firstPartLength * (1f - ratio) + ratio * (length - lastPartLength)) / length;
				}
				else
				{
					float ratio = (i - this.secondPartVertexIndex) / (float)(this.vertexCount - this.secondPartVertexIndex - 1);
					Diagnostics.Assert(ratio >= 0f);
					Diagnostics.Assert(ratio <= 1f);
					progress = ((length - lastPartLength) * (1f - ratio) + ratio * length) / length;
				}
			}
			else
			{
				float ratio = i / (float)this.firstPartVertexIndex;
				Diagnostics.Assert(ratio >= 0f);
				Diagnostics.Assert(ratio <= 1f);
				progress = ratio * firstPartLength / length;
			}
			Diagnostics.Assert(progress >= 0f);
			Diagnostics.Assert(progress <= 1f);
			Color color = startColorToUse * (1f - progress) + endColorToUse * progress;
			Vector3 center = startPosToUse * (1f - progress) + progress * endPosToUse;
			// Vertex positions stay flat; the arc height 4h·p(1 − p), which is 0 at both ends and
			// h at p = 0.5, is stored in the normal's y.
			Vector3 normal = new Vector3(0f, (4f * heightToUse) * (progress - progress * progress), 0f);
			vertices[i * 3] = center - 0.5f * this.width * side;
			vertices[i * 3 + 1] = center;
			vertices[i * 3 + 2] = center + 0.5f * this.width * side;
			normals[i * 3] = normal;
			normals[i * 3 + 1] = normal;
			normals[i * 3 + 2] = normal;
			colors[i * 3] = color;
			colors[i * 3 + 1] = color;
			colors[i * 3 + 2] = color;
		}
		// The bounds are set by hand from the min and max of the flat vertex positions.
		Vector3 min = vertices[0];
		Vector3 max = vertices[0];
		for (int j = 1; j < vertices.Length; j++)
		{
			min.x = Math.Min(min.x, vertices[j].x);
			min.y = Math.Min(min.y, vertices[j].y);
			min.z = Math.Min(min.z, vertices[j].z);
			max.x = Math.Max(max.x, vertices[j].x);
			max.y = Math.Max(max.y, vertices[j].y);
			max.z = Math.Max(max.z, vertices[j].z);
		}
		mesh.vertices = vertices;
		mesh.colors = colors;
		mesh.normals = normals;
		mesh.bounds = new Bounds((min + max) * 0.5f, max - min);
	}
}
