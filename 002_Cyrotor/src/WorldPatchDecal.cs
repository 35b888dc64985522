/*
 * Projects a decal onto the terrain of the nearest parent WorldPatch and registers the result as a
 * Primitive with that patch's terrain renderer. Start looks up the patch: without one, the
 * component keeps a flat unit quad in its own MeshFilter; with one, it runs Project, which asks
 * the decal clipper for a clipped mesh and wraps it with this object's materials. The primitive
 * field links creation to ReleasePrimitive, which ClearContentASAP and OnDestroy call to delete it
 * at once or fade it out through the _VisibilityStatus vector that SetPrimitiveMaterialStatus also
 * writes for fade-in.
 */
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Runtime;
using Cyrotor.Utilities.Maps;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class WorldPatchDecal : WorldPatchDependantBehaviour
{
	/// <summary>
	/// Passed unchanged to the decal clipper as its maximum angle.
	/// </summary>
	public float MaximumAngle = 25f;

	/// <summary>
	/// Base offset of the projected mesh, added to the random push; the fallback quad also uses it
	/// as the height of its vertices.
	/// </summary>
	public float PushDistance;

	/// <summary>
	/// Scale of the per-cell extra push from GetRandomPushDistance; zero turns the extra push off.
	/// </summary>
	public float RandomPushDistance = 0.002f;

	/// <summary>
	/// Each ShowOn flag adds one bit to the pick mask passed to the clipper; with all four false
	/// the mask is zero.
	/// </summary>
	public bool ShowOnGround = true;

	public bool ShowOnHole;

	public bool ShowOnWater;

	public bool ShowOnRiverBed;

	/// <summary>
	/// Tiling and Offset feed both the clipper and the fallback quad's UVs.
	/// </summary>
	public Vector2 Tiling = Vector2.one;

	public Vector2 Offset = Vector2.zero;

	/// <summary>
	/// When positive, the primitive fades in on creation and fades out before removal on destroy;
	/// zero or less means no fade.
	/// </summary>
	public float VisibilityTransitionTime;

	/// <summary>
	/// Road, District and Fortress each change how vertex colors are produced in CreateDecalMesh;
	/// any other value gets none of that handling.
	/// </summary>
	public WorldPatchDecalUsage Usage;

	/// <summary>
	/// Time.time at the last timer reset, written into the shader vector as the transition start
	/// time.
	/// </summary>
	private float baseTime;

	/// <summary>
	/// Null until ProjectNoCoroutine builds a mesh, and set back to null once released.
	/// </summary>
	private Primitive primitive;

	private static string visibilityStatusShaderName = "_VisibilityStatus";

	/// <summary>
	/// -1 means not yet resolved; SetPrimitiveMaterialStatus caches the property ID on first use,
	/// shared by all instances.
	/// </summary>
	private static int visibilityStatusShaderId = -1;

	/// <summary>
	/// Set by Start from FindWorldPatch and cleared in OnDestroy; ReleasePrimitive and
	/// ProjectNoCoroutine read it.
	/// </summary>
	protected WorldPatch WorldPatch { get; private set; }

	public override void ClearContentASAP()
	{
		// Base clearing runs first; the zero duration then makes ReleasePrimitive delete the
		// primitive without fading.
		base.ClearContentASAP();
		this.ReleasePrimitive(0f);
	}

	/// <summary>
	/// Searches ancestors only, starting at the parent, and returns the nearest one carrying a
	/// WorldPatch, or null when none does.
	/// </summary>
	protected WorldPatch FindWorldPatch()
	{
		WorldPatch result = null;
		Transform transform = base.transform.parent;
		while (result == null && transform != null)
		{
			result = transform.GetComponent<WorldPatch>();
			transform = transform.parent;
		}
		return result;
	}

	/// <summary>
	/// A decal outside any patch only gets its fallback quad, while one inside a patch is projected
	/// in a separate coroutine; Start itself ends immediately.
	/// </summary>
	protected override IEnumerator Start()
	{
		this.WorldPatch = this.FindWorldPatch();
		if (this.WorldPatch == null)
		{
			this.FillMeshFilterMeshIFN();
		}
		else
		{
			UnityCoroutine.StartCoroutine(this, this.Project(), null);
		}
		yield break;
	}

	protected virtual void OnDestroy()
	{
		// The configured transition time lets a destroyed decal fade out; WorldPatch is cleared
		// only afterwards because ReleasePrimitive needs it to reach the renderer.
		this.ReleasePrimitive(this.VisibilityTransitionTime);
		this.WorldPatch = null;
	}

	/// <summary>
	/// Gives each grid cell a fixed offset from the parity of its row and column, a factor of 0,
	/// 0.33, 0.66 or 0.99. Example: Row 3, Column 4 gives 1*0.33 + 0*0.66 = 0.33, which times the
	/// default 0.002 yields 0.00066.
	/// </summary>
	protected float GetRandomPushDistance(AbstractTerrainPatchRenderer patchRenderer, WorldPosition worldPosition)
	{
		if (this.RandomPushDistance != 0f)
		{
			float factor = worldPosition.Row % 2 * 0.33f + worldPosition.Column % 2 * 0.66f;
			return factor * this.RandomPushDistance;
		}
		return 0f;
	}

	/// <summary>
	/// Sets the push distance, pick mask and color options, gives the clipper a custom color for
	/// District or Fortress, runs the clip, hands the clipper back to the manager, then remaps road
	/// colors. The clipper's result is returned as is, and ProjectNoCoroutine checks it for null.
	/// </summary>
	protected Mesh CreateDecalMesh(AbstractTerrainPatchRenderer patchRenderer, Matrix4x4 projectionMatrix, WorldPosition worldPosition)
	{
		float pushDistance = this.PushDistance + this.GetRandomPushDistance(patchRenderer, worldPosition);
		IDecalManagerService decalManagerService = patchRenderer.WorldViewTechnique.GetService<IDecalManagerService>();
		IDecalClipper decalClipper = decalManagerService.GetOrCreateIDecalClipper();
		int pickMask = ((!this.ShowOnGround) ? 0 : Hx.Geometry.WorldMeshes.EncodingValues.PickMaskGround) | ((!this.ShowOnHole) ? 0 : Hx.Geometry.WorldMeshes.EncodingValues.PickMaskHole) | ((!this.ShowOnWater) ? 0 : Hx.Geometry.WorldMeshes.EncodingValues.PickMaskWater) | ((!this.ShowOnRiverBed) ? 0 : Hx.Geometry.WorldMeshes.EncodingValues.PickMaskRiverBed);
		bool isRoad = this.Usage == WorldPatchDecalUsage.Road;
		bool isDistrict = this.Usage == WorldPatchDecalUsage.District;
		bool isFortress = this.Usage == WorldPatchDecalUsage.Fortress;
		bool useCustomColor = isFortress || isDistrict;
		// District and Fortress ask the clipper for a custom color; Road asks for colors taken
		// from the collidable mesh, which are remapped below.
		int options = ((!useCustomColor) ? 0 : IDecalClipperOptions.OptionAddCustomColor) | ((!isRoad) ? 0 : IDecalClipperOptions.OptionAddColorFromCollidableMesh);
		if (isDistrict)
		{
			WorldViewTechnique worldViewTechnique = patchRenderer.WorldViewTechnique;
			GridMap<short> regionMap = worldViewTechnique.WorldController.WorldAtlas.GetMap(WorldAtlas.Maps.Regions) as GridMap<short>;
			short regionIndex = regionMap.GetValue(worldPosition);
			// Packs the region index into blue (high byte) and alpha (low byte): index 300 gives b
			// = 1, a = 44.
			Color32 customColor = new Color32(0, 0, (byte)(regionIndex / 256), (byte)(regionIndex % 256));
			decalClipper.SetCustomColor(customColor);
		}
		if (isFortress)
		{
			WorldViewTechnique worldViewTechnique = patchRenderer.WorldViewTechnique;
			RegionRenderer regionRenderer = worldViewTechnique.Services.GetService<RegionRenderer>();
			Cyrotor.Diagnostics.Assert(regionRenderer != null);
			GridMap<short> regionMap = worldViewTechnique.WorldController.WorldAtlas.GetMap(WorldAtlas.Maps.Regions) as GridMap<short>;
			short regionIndex = regionMap.GetValue(worldPosition);
			// Finds the fortress at this cell through the region's naval empire, then packs its
			// RegionRenderer pixel index into blue and alpha the same way.
			Region region = worldViewTechnique.WorldController.World.Regions[regionIndex];
			PirateCouncil pirateCouncil = region.NavalEmpire.GetAgency<PirateCouncil>();
			Fortress fortress = pirateCouncil.GetFortressAt(worldPosition);
			int fortressPixelIndex = regionRenderer.GetFortressPixelIndex(fortress);
			Color32 customColor = new Color32(0, 0, (byte)(fortressPixelIndex / 256), (byte)(fortressPixelIndex % 256));
			decalClipper.SetCustomColor(customColor);
		}
		Mesh mesh = decalClipper.Decal(this.WorldPatch, pushDistance, projectionMatrix, this.Tiling, this.Offset, this.MaximumAngle, pickMask, options);
		// The custom color is set on the clipper before Decal runs, and the clipper is handed back
		// as soon as the mesh exists.
		decalManagerService.ReleaseClipper(decalClipper);
		if (isRoad && mesh != null)
		{
			DefaultWorldViewTechnique defaultWorldViewTechnique = patchRenderer.WorldViewTechnique as DefaultWorldViewTechnique;
			// Mesh.colors32 returns a copy, so the edited array is assigned back below. Each red
			// and green byte is used as an index into the terrain-to-road table and replaced by
			// the entry found there.
			Color32[] colors = mesh.colors32;
			byte[] terrainIdInGeometryToRoadIndex = defaultWorldViewTechnique.HxTechniqueGraphicData.TerrainIdInGeometryToRoadIndex;
			for (int i = 0; i < colors.Length; i++)
			{
				colors[i].r = terrainIdInGeometryToRoadIndex[colors[i].r];
				colors[i].g = terrainIdInGeometryToRoadIndex[colors[i].g];
			}
			mesh.colors32 = colors;
		}
		// A non-null Fortress or District mesh is expected to carry vertex colors.
		Cyrotor.Diagnostics.Assert(!(isFortress == true) || !(mesh != null) || mesh.colors32.Length > 0);
		Cyrotor.Diagnostics.Assert(!(isDistrict == true) || !(mesh != null) || mesh.colors32.Length > 0);
		return mesh;
	}

	private void FillMeshFilterMeshIFN()
	{
		MeshFilter meshFilter = base.GetComponent<MeshFilter>();
		if (meshFilter != null && meshFilter.sharedMesh == null)
		{
			// Runs only when the MeshFilter has no mesh yet; the mesh comes from the graphic
			// object pool when it exists, else it is new.
			Mesh mesh = (!(UnityGraphicObjectPool.Singleton != null)) ? new Mesh() : UnityGraphicObjectPool.Singleton.GetOrCreateMesh(PrimitiveLayerMask.Decal);
			Vector3[] vertices = new Vector3[4];
			Vector2[] uv = new Vector2[4];
			Vector4[] tangents = new Vector4[4];
			Vector3[] normals = new Vector3[4];
			int[] triangles = new int[6];
			// Builds a 1x1 quad centred on the origin in the XZ plane at height PushDistance,
			// normals along +Y; index is i*2+j with j along X and i along Z, so vertex 3 sits at
			// (0.5, PushDistance, 0.5) with UV (Tiling.x + Offset.x, Tiling.y + Offset.y).
			for (int i = 0; i <= 1; i++)
			{
				for (int j = 0; j <= 1; j++)
				{
					int index = i * 2 + j;
					vertices[index] = new Vector3(j - 0.5f, this.PushDistance, i - 0.5f);
					uv[index] = new Vector3(j * this.Tiling.x + this.Offset.x, i * this.Tiling.y + this.Offset.y);
					normals[index] = new Vector3(0f, 1f, 0f);
					tangents[index] = new Vector4(1f, 0f, 0f, -1f);
				}
			}
			// Triangles 0-2-3 and 0-3-1 share the 0-3 diagonal and together cover the quad.
			triangles[0] = 0;
			triangles[1] = 2;
			triangles[2] = 3;
			triangles[3] = 0;
			triangles[4] = 3;
			triangles[5] = 1;
			mesh.vertices = vertices;
			mesh.normals = normals;
			mesh.tangents = tangents;
			mesh.uv = uv;
			mesh.triangles = triangles;
			meshFilter.sharedMesh = mesh;
		}
	}

	private void ReleasePrimitive(float transitionDuration)
	{
		if (this.primitive != null)
		{
			// Does nothing when there is no primitive; if the patch has no terrain renderer it
			// returns early and the field keeps its value.
			AbstractTerrainPatchRenderer abstractTerrainPatchRenderer = null;
			if (!this.WorldPatch.TryGetPatchRenderer<AbstractTerrainPatchRenderer>(out abstractTerrainPatchRenderer))
			{
				return;
			}
			// A positive duration only selects the fading branch: the fade and the auto-kill delay
			// both use VisibilityTransitionTime, and the kill is scheduled even when
			// SetPrimitiveMaterialStatus writes nothing.
			if (transitionDuration > 0f)
			{
				this.SetPrimitiveMaterialStatus(false, this.VisibilityTransitionTime, true);
				this.primitive.LaunchAutoKillIn(this.VisibilityTransitionTime);
			}
			else
			{
				abstractTerrainPatchRenderer.DeletePrimitive(this.primitive);
			}
			this.primitive = null;
		}
	}

	private IEnumerator Project()
	{
		// Projects at once, then yields a single frame before ending.
		this.ProjectNoCoroutine();
		yield return null;
		yield break;
	}

	private void ProjectNoCoroutine()
	{
		AbstractTerrainPatchRenderer patchRenderer = null;
		if (!this.WorldPatch.TryGetPatchRenderer<AbstractTerrainPatchRenderer>(out patchRenderer))
		{
			// Without a terrain renderer in the patch, only an error is logged and no primitive is
			// made.
			Cyrotor.Diagnostics.LogError("Could not find the terrain patch renderer in the parent world patch.");
		}
		else
		{
			// The cell under this object's position drives the road, district and fortress lookups
			// and the random push; the local-to-world matrix serves as the projection.
			WorldPosition worldPosition = patchRenderer.GlobalPositionningService.GetWorldPosition(base.transform.position);
			Mesh mesh = this.CreateDecalMesh(patchRenderer, base.transform.localToWorldMatrix, worldPosition);
			if (mesh != null)
			{
				Renderer renderer = base.GetComponent<Renderer>();
				// A primitive is made only when a mesh was produced and this object has a
				// Renderer.
				if (renderer != null)
				{
					this.primitive = new Primitive(PrimitiveLayerMask.Decal, mesh, false);
					// The whole material array is used only when there are several materials, else
					// the single shared material.
					if (renderer.sharedMaterials != null && renderer.sharedMaterials.Length > 1)
					{
						this.primitive.PrimitiveMaterials = renderer.sharedMaterials;
					}
					else
					{
						this.primitive.PrimitiveMaterial = renderer.sharedMaterial;
					}
					this.primitive.CastShadows = false;
					this.primitive.NotClearable = true;
					this.primitive.PrimitiveMatrix = Matrix4x4.identity;
					// The fade-in is set up before the primitive is added to the renderer.
					this.PatchPrimitiveBeforeAddToPatchRenderer(patchRenderer, this.primitive);
					patchRenderer.AddPrimitive(this.primitive);
				}
			}
		}
	}

	private void PatchPrimitiveBeforeAddToPatchRenderer(AbstractTerrainPatchRenderer patchRenderer, Primitive primitive)
	{
		// Both parameters go unused; the method acts on the primitive field and starts a fade-in
		// only for a positive transition time.
		if (this.VisibilityTransitionTime > 0f)
		{
			this.SetPrimitiveMaterialStatus(true, this.VisibilityTransitionTime, true);
		}
	}

	private void SetPrimitiveMaterialStatus(bool visible, float transitionTime, bool resetTimer)
	{
		// Writes a _VisibilityStatus vector of (target, end time, start value, start time) into
		// the primitive's property block; nothing is written unless UseGOTEffect is on and
		// transitionTime is positive.
		if (GameManager.Preferences.GameGraphicSettings.UseGOTEffect && transitionTime > 0f)
		{
			if (WorldPatchDecal.visibilityStatusShaderId == -1)
			{
				WorldPatchDecal.visibilityStatusShaderId = Shader.PropertyToID(WorldPatchDecal.visibilityStatusShaderName);
			}
			if (resetTimer)
			{
				this.baseTime = Time.time;
			}
			float startTime = this.baseTime;
			// Without an earlier vector the transition runs from the opposite status, 0 to 1 when
			// showing.
			float targetStatus = (!visible) ? 0 : 1;
			float currentStatus = 1f - targetStatus;
			if (this.primitive.PrimitiveMaterialPropertyBlock != null)
			{
				Vector4 previousStatus = this.primitive.PrimitiveMaterialPropertyBlock.GetVector(WorldPatchDecal.visibilityStatusShaderId);
				// The start value is read off the earlier transition: its target once it has
				// ended, its start value if it had not begun, else the linear blend at the new
				// start time. Example: earlier (1, 12, 0, 10) and a fade-out at time 11 give ratio
				// 0.5, start value 0.5, and the new vector (0, 11 + transitionTime, 0.5, 11).
				if (startTime >= previousStatus.y)
				{
					currentStatus = previousStatus.x;
				}
				else if (startTime <= previousStatus.w)
				{
					currentStatus = previousStatus.z;
				}
				else
				{
					float ratio = (startTime - previousStatus.w) / (previousStatus.y - previousStatus.w);
					Cyrotor.Diagnostics.Assert(ratio >= 0f);
					Cyrotor.Diagnostics.Assert(ratio <= 1f);
					currentStatus = (1f - ratio) * previousStatus.z + ratio * previousStatus.x;
				}
			}
			// Reuses the primitive's existing block, so any other properties already in it stay.
			MaterialPropertyBlock materialPropertyBlock = (this.primitive.PrimitiveMaterialPropertyBlock != null) ? this.primitive.PrimitiveMaterialPropertyBlock : new MaterialPropertyBlock();
			materialPropertyBlock.SetVector(WorldPatchDecal.visibilityStatusShaderId, new Vector4(targetStatus, startTime + transitionTime, currentStatus, startTime));
			this.primitive.PrimitiveMaterialPropertyBlock = materialPropertyBlock;
		}
	}
}
