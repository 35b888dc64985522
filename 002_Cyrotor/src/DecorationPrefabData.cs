/*
 * Turns one decoration prefab into data for instanced rendering. The constructor walks the
 * prefab's hierarchy and builds a world-space bounding box from its meshes. It sorts mesh filters
 * into ordinary, icon and special ones, then hands the ordinary and icon meshes to caller-supplied
 * delegates that return instanced mesh indices, stored per placement. Prefabs carrying an Animator
 * are checked first and take a separate path that builds no mesh instancing data. When the
 * component tally shows something the instancing data cannot describe, an inactive clone with the
 * instanced renderers stripped is parked under the given parent. GetPrefabDataIndex then picks an
 * entry by weight, and ForgetDataNotUsedInMainRender drops the filter and source object
 * references.
 */
using Cyrotor;
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Being a struct, copies share the arrays but not the fields, so an assignment made through one
/// copy (such as GameObject being set to null) is not seen by the others; act on array elements
/// directly, as the static ForgetDataNotUsedInMainRender does.
/// </summary>
public struct DecorationPrefabData
{
	/// <summary>
	/// The source prefab root; in the Animator path it is swapped for a fresh empty inactive object
	/// under the parent, and ForgetDataNotUsedInMainRender sets it to null.
	/// </summary>
	public GameObject GameObject;
	/// <summary>
	/// Inactive clone of the prefab under the given father, with ordinary and icon renderers
	/// removed; stays null whenever FullyDescribedByFoundComponent holds.
	/// </summary>
	public GameObject GameObjectWithoutMesh;

	/// <summary>
	/// After construction, holds only filters that have a mesh, a MeshRenderer and no extra
	/// components, in hierarchy order; a zero-length array in the Animator path and null for a null
	/// prefab.
	/// </summary>
	public MeshFilter[] MeshFilters;
	public WorldPatchDecal[] WorldPatchDecals;
	
	/// <summary>
	/// One entry per instanced submesh placement; null when no delegate was supplied or no mesh
	/// qualified.
	/// </summary>
	public InstancingMeshInfo[] InstancingMeshInfos;
	/// <summary>
	/// One entry per icon filter; null when there are none or no creation delegate was given.
	/// </summary>
	public InstancingIconInfo[] InstancingIconInfos;

	/// <summary>
	/// World-space box around every filter that has a mesh, including special ones later dropped
	/// from MeshFilters; an empty Bounds at the origin for a null prefab or the Animator path.
	/// </summary>
	public Bounds BBox;
	/// <summary>
	/// Captured from the original root before the Animator path can replace GameObject; identity
	/// for a null prefab.
	/// </summary>
	public Matrix4x4 RootGameObjectMatrix;

	/// <summary>
	/// One converted copy per StartWithTransformation component found anywhere under the root,
	/// inactive ones included.
	/// </summary>
	public StartWithTransformation.StartWithTransformationNotABehaviour[] StartWithTransformations;

	/// <summary>
	/// Relative pick frequency read by GetPrefabDataIndex.
	/// </summary>
	public int Weight;
	/// <summary>
	/// True when the real component count matches what MeshFilters, icons, StartWithTransformations
	/// and Transforms account for; also true for a null prefab, and false in the Animator path.
	/// </summary>
	public bool FullyDescribedByFoundComponent;

	/// <summary>
	/// Reflects only whether a prefab was passed, even if it turns out to hold no meshes.
	/// </summary>
	public bool NotEmpty;

	/// <summary>
	/// Placement of one instanced submesh: Position is the translation, Direction2D the image of
	/// the local X axis (scale included, not normalised), Scale the Y component of the image of the
	/// local Y axis.
	/// </summary>
	public struct InstancingMeshInfo
	{
		public InstancingMeshInfo(int meshIndex, Vector3 position, Vector3 direction2D, float scale)
		{
			MeshIndex = meshIndex;
			Position = position;
			Direction2D = direction2D;
			Scale = scale;
		}

		public int MeshIndex;
		public Vector3 Position;
		public Vector3 Direction2D;
		public float Scale;
	}

	/// <summary>
	/// Placement of one icon quad, taken from the icon component's Offset and Tiling and the
	/// object's world matrix.
	/// </summary>
	public struct InstancingIconInfo
	{
		public InstancingIconInfo(int meshIndex, Vector3 position, Vector2 texCoord, float worldScale, float textureScale)
		{
			MeshIndex = meshIndex;
			Position = position;
			TexCoord = texCoord;
			WorldScale = worldScale;
			TextureScale = textureScale;
		}

		public int MeshIndex;
		public Vector3 Position;
		public Vector2 TexCoord;
		public float WorldScale;
		public float TextureScale;
	}
	
	/// <summary>
	/// Registers a group of submeshes that share one material under a name and returns a single
	/// index, which every resulting InstancingMeshInfo of that group uses.
	/// </summary>
	public delegate int AddSmallMeshesDelegate(string idName, List<InstanciedMeshHolders.MeshAndSubMeshIndex> meshes, int pixelsPerInstance, Matrix4x4 transformation, List<Matrix4x4> transformations, Material material, int maxPerBatchSmallMeshInstance);
	/// <summary>
	/// Returns an index for one submesh with a given material; used for ordinary meshes and for
	/// newly built icon quads.
	/// </summary>
	public delegate int GetOrCreateInstanciedMeshIndexDelegate(Mesh mesh, int pixelsPerInstance, int subMeshIndex, Matrix4x4 matrix, Material material, int additionalMaxPerBatchSmallMeshInstance);
	/// <summary>
	/// Looks up an entry by name; a negative result is taken as not found and triggers creation
	/// through the other delegate.
	/// </summary>
	public delegate int RetrieveInstanciedMeshIndexDelegate(string name, int pixelsPerInstance, Matrix4x4 matrix, Material material, int additionalMaxPerBatchSmallMeshInstance);
	/// <summary>
	/// Order matters: the Animator check runs first, and when it applies the whole exploration
	/// below is skipped. Otherwise filters are classified and bounds gathered in one pass, the
	/// array is compacted and instancing data built. Only then is the component tally compared to
	/// decide whether a stripped clone is needed.
	/// </summary>
	public DecorationPrefabData(int weight, string prefabName, GameObject gameObject, Matrix4x4 instanciedMeshBaseTransformationMatrix, Matrix4x4 inverseInstanciedMeshBaseTransformationMatrix, GetOrCreateInstanciedMeshIndexDelegate getOrCreateInstanciedMeshIndexDelegate, RetrieveInstanciedMeshIndexDelegate retrieveInstanciedMeshIndexDelegate, string idNameIfUsingAddSmallMeshesDelegate, AddSmallMeshesDelegate addSmallMeshesDelegate, GameObject fatherOfInstanciedGameObject, bool verbose , int additionalMaxPerBatchSmallMeshInstance = 0)
	{
		Diagnostics.Assert(fatherOfInstanciedGameObject != null);
		Diagnostics.Assert(fatherOfInstanciedGameObject.transform != null);
		// The creation and lookup delegates come as a pair; icon building calls the lookup without
		// a null check.
		Diagnostics.Assert((getOrCreateInstanciedMeshIndexDelegate == null) == (retrieveInstanciedMeshIndexDelegate == null));
		// The small-meshes path builds group names from this id, so it must not be empty when that
		// delegate is given.
		Diagnostics.Assert(addSmallMeshesDelegate == null || idNameIfUsingAddSmallMeshesDelegate != string.Empty);
		NotEmpty = gameObject != null;
		RootGameObjectMatrix = (gameObject != null) ? gameObject.transform.localToWorldMatrix : Matrix4x4.identity;
		Weight = weight;
		GameObject = gameObject;
		GameObjectWithoutMesh = null;

		MeshFilters = null;
		WorldPatchDecals = null;

		InstancingMeshInfos = null;
		InstancingIconInfos = null;
		
		StartWithTransformations = null;

		// Default for a null prefab; recomputed below or cleared by the Animator path.
		FullyDescribedByFoundComponent = true;
		BBox = new Bounds();

		// HandleAnimator reads the GameObject field assigned just above, so that assignment must
		// stay before this call.
		bool explorationHasBeenHandled = HandleAnimator(gameObject, verbose, fatherOfInstanciedGameObject, getOrCreateInstanciedMeshIndexDelegate, retrieveInstanciedMeshIndexDelegate, additionalMaxPerBatchSmallMeshInstance);
		if (gameObject != null && !explorationHasBeenHandled)
		{
			// Counted on the untouched prefab, inactive children and Transforms included, for the
			// completeness check further down.
			int components = GameObject.GetComponentsInChildren<Component>(true).Length;
			Transform[] transforms = GameObject.GetComponentsInChildren<Transform>(true);
	
			StartWithTransformation[] startWithTransforms = GameObject.GetComponentsInChildren<StartWithTransformation>(true);
			if (startWithTransforms != null && startWithTransforms.Length > 0)
			{
				StartWithTransformations = new StartWithTransformation.StartWithTransformationNotABehaviour[startWithTransforms.Length];
				for (int iterStartWith = 0; iterStartWith < startWithTransforms.Length; iterStartWith++)
				{
					StartWithTransformations[iterStartWith] = startWithTransforms[iterStartWith].CreateStartWithTransformationNotABehaviourInstance();
				}
			}

			List<MeshFilter> iconMeshFilters = null;
			// Icon and special filters are nulled in place during the loop and compacted
			// afterwards.
			MeshFilters = GameObject.GetComponentsInChildren<MeshFilter>(true);

			int nullifiedFilterCount = 0;
			bool neverInitialized = true;
			// These zero seeds survive only if no filter has a mesh; otherwise
			// AddTransformedBounds reseeds them on its first call.
			Vector3 minBBox = Vector3.zero;
			Vector3 maxBBox = Vector3.zero;

			for (int iterFilter = 0; iterFilter < MeshFilters.Length; iterFilter++)
			{
				if (MeshFilters[iterFilter].sharedMesh != null)
				{
					UnityGraphicObjectPool.Singleton.AddExternalMeshIFN(MeshFilters[iterFilter].sharedMesh);
					// Bounds are taken before classification, so special filters with meshes still
					// widen the box.
					AddTransformedBounds(MeshFilters[iterFilter].transform.localToWorldMatrix, MeshFilters[iterFilter].sharedMesh.bounds, ref neverInitialized, ref minBBox, ref maxBBox);
				}
				// Icon filters are split out only when a creation delegate exists; otherwise their
				// null mesh makes them special and they are just dropped.
				if (IsAnIconMeshFilter(MeshFilters[iterFilter]) && getOrCreateInstanciedMeshIndexDelegate != null)
				{
					if (iconMeshFilters == null)
					{
						iconMeshFilters = new List<MeshFilter>();
					}
					iconMeshFilters.Add(MeshFilters[iterFilter]);
					MeshFilters[iterFilter] = null;
					nullifiedFilterCount++;
				}
				else if (IsASpecialMeshFilter(MeshFilters[iterFilter]))
				{
					MeshFilters[iterFilter] = null;
					nullifiedFilterCount++;
				}
			}

			// With no meshes both corners stay at zero, giving a zero-size box at the origin.
			BBox = new Bounds((maxBBox + minBBox) * 0.5f, maxBBox - minBBox);

			// Copies the surviving filters in order; e.g. 5 filters with 2 nulled give a 3-slot
			// array, and the assert checks that every slot was filled.
			if (nullifiedFilterCount > 0)
			{
				MeshFilter[] meshFilters = new MeshFilter[MeshFilters.Length - nullifiedFilterCount];
				int offset = 0;
				for (int iterFilter = 0; iterFilter < MeshFilters.Length; iterFilter++)
				{
					if (MeshFilters[iterFilter] != null)
					{
						meshFilters[offset] = MeshFilters[iterFilter];
						offset++;
					}
				}
				Diagnostics.Assert(offset == meshFilters.Length);
				MeshFilters = meshFilters;
			}

			// The small-meshes delegate takes priority; the per-submesh delegate is used only
			// without it.
			if (addSmallMeshesDelegate != null)
			{
				InstancingMeshInfos = BuildInstancingMeshInfosIFN(MeshFilters, instanciedMeshBaseTransformationMatrix, inverseInstanciedMeshBaseTransformationMatrix, idNameIfUsingAddSmallMeshesDelegate, addSmallMeshesDelegate, additionalMaxPerBatchSmallMeshInstance);
			}
			else if (getOrCreateInstanciedMeshIndexDelegate != null)
			{
				InstancingMeshInfos = BuildInstancingMeshInfosIFN(MeshFilters, instanciedMeshBaseTransformationMatrix, inverseInstanciedMeshBaseTransformationMatrix, getOrCreateInstanciedMeshIndexDelegate, additionalMaxPerBatchSmallMeshInstance);
			}

			// Built from the list collected above, which stays null when no icon was found and
			// then yields null.
			if (getOrCreateInstanciedMeshIndexDelegate != null)
			{
				InstancingIconInfos = BuildInstancingIconInfosIFN(iconMeshFilters, getOrCreateInstanciedMeshIndexDelegate, retrieveInstanciedMeshIndexDelegate, additionalMaxPerBatchSmallMeshInstance);
			}
			
			int instancingIconArraySize = (InstancingIconInfos != null) ? InstancingIconInfos.Length : 0;

			// Expected tally: 2 per kept filter (MeshFilter, MeshRenderer), 3 per icon (adding
			// WorldPatch2DViewIcon), 1 per StartWithTransformation, 1 per Transform. E.g. a root
			// with one meshed child expects 2 Transforms plus 2 = 4, matching the 4 real
			// components; adding a collider anywhere makes the count 5 and fails the check.
			// Special filters are left out of the tally, so any of them forces the clone.
			FullyDescribedByFoundComponent =	components ==   2 * MeshFilters.Length 
											+	3 * instancingIconArraySize
											+ (StartWithTransformations == null ? 0 : StartWithTransformations.Length)
											+ transforms.Length;

			if (!FullyDescribedByFoundComponent)
			{
				if (verbose)
				{
					Diagnostics.Log("DecorationPrefabData {0} FullyDecribedByFoundComponent {1}, components.Length = {2}, MeshFilters.Length = {3} StartWithTransformations.Length = {4} tranforms.Length = {5}", gameObject.name, FullyDescribedByFoundComponent, components, MeshFilters.Length, (StartWithTransformations == null ? 0 : StartWithTransformations.Length), transforms.Length);
				}

				// The clone keeps whatever the instancing data cannot reproduce; it is parented
				// under the given father and deactivated.
				GameObjectWithoutMesh = UnityEngine.Object.Instantiate<GameObject>(GameObject);
				GameObjectWithoutMesh.transform.parent = fatherOfInstanciedGameObject.transform;
				GameObjectWithoutMesh.SetActive(false);

				MeshFilter[] nonInstanciableMeshFilters = GameObjectWithoutMesh.GetComponentsInChildren<MeshFilter>(true);
				foreach (MeshFilter nonInstanciableMeshFilter in nonInstanciableMeshFilters)
				{
					// Same classification as above, recomputed on the clone's own components; the
					// assert holds because an icon filter has no mesh, which also makes it
					// special.
					bool isIconMeshFilter = IsAnIconMeshFilter(nonInstanciableMeshFilter) && getOrCreateInstanciedMeshIndexDelegate != null;
					bool isSpecialMeshFilter = IsASpecialMeshFilter(nonInstanciableMeshFilter);
					Diagnostics.Assert(!isIconMeshFilter || isSpecialMeshFilter);

					// Ordinary filters, which the instancing data was built from, and icon filters
					// lose their renderer and filter (icons also their icon component); other
					// special filters stay whole in the clone.
					if (!isSpecialMeshFilter || isIconMeshFilter)
					{
						MeshRenderer meshRenderer = nonInstanciableMeshFilter.transform.GetComponent<MeshRenderer>();
						UnityEngine.Object.DestroyImmediate(meshRenderer);

						if (isIconMeshFilter)
						{
							UnityEngine.Object.DestroyImmediate(nonInstanciableMeshFilter.transform.GetComponent<WorldPatch2DViewIcon>());
						}

						UnityEngine.Object.DestroyImmediate(nonInstanciableMeshFilter);
					}
				}

				// Destroying a childless object that holds only a Transform can leave its parent
				// childless in turn, so passes repeat until one removes nothing.
				bool anotherPassRequired = true;
				while (anotherPassRequired)
				{
					anotherPassRequired = false;
					foreach (Transform transform in GameObjectWithoutMesh.GetComponentsInChildren<Transform>(true))
					{
						if (transform.gameObject == GameObjectWithoutMesh) continue; // On ne doit pas supprimer le root.
						if (transform.childCount > 0) continue;

						int transformComponentCount = transform.GetComponents<Component>().Length;
						if (transformComponentCount == 1) // On ne veut pas supprimer les TransformHierarchyAABB, il n'y a pas de doublons dans ce cas donc on regarde.
						{
							UnityEngine.Object.DestroyImmediate(transform.gameObject);
							anotherPassRequired = true;
						}
					}
				}
			}
		}
		else
		{
			BBox = new Bounds();
		}
	}

	/// <summary>
	/// Scrambles randomValue by multiplying it by 467, reduces it modulo the weight sum, then walks
	/// the cumulative weights. E.g. weights [1, 3] (sum 4): randomValue 1 gives 467 % 4 = 3, which
	/// passes 1 and stops at 4, so index 1; randomValue 0 gives 0 and index 0. A negative product,
	/// from negative input or int wrap-around, leaves a negative remainder and selects index 0. If
	/// the loop runs out, the last index is returned, which is -1 for an empty array.
	/// </summary>
	public static int GetPrefabDataIndex(int randomValue, DecorationPrefabData[] prefabData, int prefabDataWeightSum)
	{
		Diagnostics.Assert(prefabDataWeightSum > 0);
		int localRandomValue = (randomValue * 467) % prefabDataWeightSum; // Petit melange : 1001 peut etre statiquement resolu en 0; probleme avec une lineariee du random (on veut des famille alternant ATTATT etc..)
		
		int weightSum = 0;
		for (int iterPrefab = 0; iterPrefab < prefabData.Length; iterPrefab++)
		{
			weightSum += prefabData[iterPrefab].Weight;
			if (localRandomValue < weightSum)
			{
				return iterPrefab;
			}
		}
		
		return prefabData.Length - 1;
	}
	
	/// <summary>
	/// Indexes the array directly so each element's own fields are cleared rather than a copy's; a
	/// null array is ignored.
	/// </summary>
	public static void ForgetDataNotUsedInMainRender(DecorationPrefabData[] prefabDatas)
	{
		if (prefabDatas == null)
		{
			return;
		}
		
		for (int iterPrefab = 0; iterPrefab < prefabDatas.Length; iterPrefab++)
		{
			prefabDatas[iterPrefab].ForgetDataNotUsedInMainRender();
		}
	}

	/// <summary>
	/// Empties the slots before dropping the reference, so any other copy of this struct sharing
	/// the same MeshFilters array also sees nulls; GameObjectWithoutMesh and the instancing arrays
	/// are kept.
	/// </summary>
	public void ForgetDataNotUsedInMainRender()
	{
		for (int iterFilter = 0; iterFilter < (MeshFilters == null ? 0 : MeshFilters.Length); iterFilter++)
		{
			MeshFilters[iterFilter] = null;
		}
		MeshFilters = null;
		GameObject = null;
	}

	/// <summary>
	/// An icon filter has no mesh, has a MeshRenderer, and has exactly one WorldPatch2DViewIcon on
	/// the same object; a null filter is not an icon.
	/// </summary>
	private static bool IsAnIconMeshFilter(MeshFilter meshFilter)
	{
		if (meshFilter == null)
		{
			return false;
		}
		if (meshFilter.sharedMesh != null)
		{
			return false;
		}
		
		Transform transform = meshFilter.transform;
		MeshRenderer meshRenderer = transform.GetComponent<MeshRenderer>();
		if (meshRenderer == null)
		{
			return false;
		}
		
		int worldPatchIconCount = meshFilter.transform.GetComponents<WorldPatch2DViewIcon>().Length;
		if (worldPatchIconCount == 1)
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Special means not instanceable as-is: null, meshless, without a MeshRenderer, or sharing its
	/// object with anything beyond the three standard components. Every icon filter is therefore
	/// special too.
	/// </summary>
	private static bool IsASpecialMeshFilter(MeshFilter meshFilter)
	{
		if (meshFilter == null)
		{
			return true;
		}
		if (meshFilter.sharedMesh == null)
		{
			return true;
		}
		
		Transform transform = meshFilter.transform;
		MeshRenderer meshRenderer = transform.GetComponent<MeshRenderer>();
		if (meshRenderer == null)
		{
			return true;
		}
		
		int componentCount = meshFilter.transform.GetComponents<Component>().Length;
		int stdComponentCount = 3; // MeshFilter + MeshRenderer + Transform
		// E.g. a collider next to the filter brings the count to four and marks it special.
		if (componentCount > stdComponentCount)
		{
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Grows a world-space box by the eight transformed corners of a local box. The first call
	/// seeds min and max with the transformed center, so the caller's initial zeros are never
	/// included. E.g. a unit cube at the origin under scale 2 and translation (10,0,0) spans x from
	/// 9 to 11.
	/// </summary>
	private static void AddTransformedBounds(Matrix4x4 matrix, Bounds bounds, ref bool neverInitialized, ref Vector3 minBBox, ref Vector3 maxBBox)
	{
		if (neverInitialized)
		{
			minBBox = matrix.MultiplyPoint(bounds.center);
			maxBBox = minBBox;
			neverInitialized = false;
		}
		Vector3 localMinBBox = bounds.center - 0.5f * bounds.size;
		for (int iterZCorner = 0; iterZCorner <= 1; iterZCorner += 1)
		{
			for (int iterYCorner = 0; iterYCorner <= 1; iterYCorner += 1)
			{
				for (int iterXCorner = 0; iterXCorner <= 1; iterXCorner += 1)
				{
					Vector3 vectorCorner = localMinBBox + new Vector3(iterXCorner * bounds.size.x, iterYCorner * bounds.size.y, iterZCorner * bounds.size.z);
					Vector3 worldVectorCorner = matrix.MultiplyPoint(vectorCorner);
					minBBox = Vector3.Min(worldVectorCorner, minBBox);
					maxBBox = Vector3.Max(worldVectorCorner, maxBBox);
				}
			}
		}
	}

	/// <summary>
	/// Per-submesh variant: a first pass counts submeshes to size the result, and a second writes
	/// one entry per submesh. All entries for a filter share its placement, but each gets its own
	/// index from the delegate. Both passes skip the same null filters and meshes, so the offsets
	/// line up.
	/// </summary>
	private InstancingMeshInfo[] BuildInstancingMeshInfosIFN(MeshFilter[] meshFilters, Matrix4x4 instanciedMeshBaseTransformationMatrix, Matrix4x4 inverseInstanciedMeshBaseTransformationMatrix, GetOrCreateInstanciedMeshIndexDelegate getOrCreateInstanciedMeshIndexDelegate, int additionalMaxPerBatchSmallMeshInstance)
	{
		Diagnostics.Assert(getOrCreateInstanciedMeshIndexDelegate != null);
		if (meshFilters == null || meshFilters.Length == 0)
		{
			return null;
		}
		
		int meshFilterCount = 0;
		for (int iterFilter = 0; iterFilter < meshFilters.Length; iterFilter++)
		{
			MeshFilter meshFilter = meshFilters[iterFilter];
			if (meshFilter == null)
			{
				continue;
			}
			if (meshFilter.sharedMesh == null)
			{
				continue;
			}

			int subMeshCount = meshFilter.sharedMesh.subMeshCount;
			Diagnostics.Assert(subMeshCount >= 1);

			if (subMeshCount > 1)
			{
				Diagnostics.Assert(meshFilter.gameObject.GetComponent<Renderer>().sharedMaterials != null);
				Diagnostics.Assert(meshFilter.gameObject.GetComponent<Renderer>().sharedMaterials.Length == subMeshCount);
			}

			meshFilterCount += meshFilter.sharedMesh.subMeshCount;
		}

		InstancingMeshInfo[] res = null;
		if (meshFilterCount > 0)
		{
			res = new InstancingMeshInfo[meshFilterCount];

			int matrixOffset = 0;
			for (int iterFilter = 0; iterFilter < meshFilters.Length; iterFilter++)
			{
				MeshFilter meshFilter = meshFilters[iterFilter];
				if (meshFilter == null)
				{
					continue;
				}
				if (meshFilter.sharedMesh == null)
				{
					continue;
				}
				
				Mesh mesh = meshFilter.sharedMesh;
				
				Renderer renderer = meshFilter.gameObject.GetComponent<Renderer>();
				Diagnostics.Assert(mesh.subMeshCount >= 1);

				Transform meshFilterTransform = meshFilters[iterFilter].transform;
				Matrix4x4 matrix = meshFilterTransform.localToWorldMatrix; // Pas sUR : les prefabs sont inits en world
				// Placement relative to the base transformation; e.g. with an identity base and a
				// uniform scale of 2, direction2D is (2,0,0) and scale is 2.
				Matrix4x4 localMatrix = matrix * inverseInstanciedMeshBaseTransformationMatrix;
				
				Vector3 position = localMatrix.MultiplyPoint(Vector3.zero);
				Vector3 direction2D = localMatrix.MultiplyVector(new Vector3(1.0f, 0.0f, 0.0f));
				Vector3 yaxiVector = localMatrix.MultiplyVector(new Vector3(0.0f, 1.0f, 0.0f));
				float scale = yaxiVector.y; // Espérons qu'il n'y a pas de shear et que teh X vector before and after align is (1.0f, 0.0f, 0.0f).
				for (int subMeshIndex = 0; subMeshIndex < mesh.subMeshCount; subMeshIndex++)
				{
					// Falls back to the single sharedMaterial when the array is null; otherwise
					// takes one material per submesh, as asserted for multi-submesh meshes.
					Material material = (renderer.sharedMaterials == null) ? renderer.sharedMaterial : renderer.sharedMaterials[subMeshIndex];
					Diagnostics.Assert(material != null);

					int meshIndex = getOrCreateInstanciedMeshIndexDelegate(mesh, InstanciedMeshHelpers.PositionForwardScaleZPixelsPerInstance, subMeshIndex, instanciedMeshBaseTransformationMatrix, material, additionalMaxPerBatchSmallMeshInstance);
					res[matrixOffset] = new InstancingMeshInfo(meshIndex, position, direction2D, scale);
					matrixOffset++;
				}
			}
		}

		return res;
	}

	/// <summary>
	/// Per-material variant: submeshes of all filters are grouped by material, each group is
	/// registered once, and every entry in a group gets that group's index. The result follows
	/// dictionary enumeration order, not filter order. Filters reaching here all have meshes,
	/// because special ones were compacted out.
	/// </summary>
	private InstancingMeshInfo[] BuildInstancingMeshInfosIFN(MeshFilter[] meshFilters, Matrix4x4 instanciedMeshBaseTransformationMatrix, Matrix4x4 inverseInstanciedMeshBaseTransformationMatrix, string idName, AddSmallMeshesDelegate addSmallMeshDelegate, int additionalMaxPerBatchSmallMeshInstance)
	{
		Dictionary<Material, List<CombineInstance>> meshFilterByMaterial = new Dictionary<Material, List<CombineInstance>>();

		int filterCount = 0;
		for (int iterFilter = 0; iterFilter < meshFilters.Length; iterFilter++)
		{
			MeshFilter meshFilter = meshFilters[iterFilter];
			if (meshFilter == null)
			{
				continue;
			}
			Diagnostics.Assert(meshFilter != null);
			Diagnostics.Assert(meshFilter.sharedMesh != null);
			
			Transform meshFilterTransform = meshFilter.transform;
			MeshRenderer meshRenderer = meshFilterTransform.GetComponent<MeshRenderer>();
			Diagnostics.Assert(meshRenderer != null);
			
			int subMeshCount = meshFilter.sharedMesh.subMeshCount;
			// On a mismatch the smaller count is used, so indexing sharedMaterials stays in range;
			// e.g. 3 submeshes and 2 materials keep only submeshes 0 and 1.
			if (meshRenderer.sharedMaterials.Length != subMeshCount)
			{
				Diagnostics.LogError("Incoherent Material Count ({0}) with SubMeshCount ({1}) in GameObject ({2}). Son of ({3})", meshRenderer.sharedMaterials.Length, subMeshCount, meshFilter.gameObject.name, idName);
				for (int iterMaterial = 0; iterMaterial < meshRenderer.sharedMaterials.Length; iterMaterial++)
				{
					Diagnostics.Log("Material Name {0} = {1}", iterMaterial, meshRenderer.sharedMaterials[iterMaterial].name);
				}
				subMeshCount = Math.Min(subMeshCount, meshRenderer.sharedMaterials.Length);
			}
			
			for (int iterSubMesh = 0; iterSubMesh < subMeshCount; iterSubMesh++)
			{
				CombineInstance combineInstance = new CombineInstance();
				combineInstance.mesh = meshFilter.sharedMesh;
				combineInstance.subMeshIndex = iterSubMesh;
				// The world matrix travels with each submesh and is later handed to the delegate.
				combineInstance.transform = meshFilterTransform.localToWorldMatrix;
				
				List<CombineInstance> meshFilterList;
				if (!meshFilterByMaterial.TryGetValue(meshRenderer.sharedMaterials[iterSubMesh], out meshFilterList)) // Pas de dictionaire and list sur thread.
				{
					meshFilterList = new List<CombineInstance>();
					meshFilterByMaterial.Add(meshRenderer.sharedMaterials[iterSubMesh], meshFilterList);
				}
				meshFilterList.Add(combineInstance);
				
				filterCount++;
			}
		}

		if (filterCount == 0)
		{
			return null;
		}

		InstancingMeshInfo[] res = new InstancingMeshInfo[filterCount];
		int resOffset = 0;
	
		foreach (KeyValuePair<Material, List<CombineInstance>> pair in meshFilterByMaterial)
		{
			Diagnostics.Assert(pair.Value.Count > 0);
			// The name encodes the group size; e.g. id "rock" with three submeshes in this
			// material becomes "rock-3".
			string idNameWithSubInstanceCount = string.Format("{0}-{1}", idName, pair.Value.Count);

			List<InstanciedMeshHolders.MeshAndSubMeshIndex> meshes = new List<InstanciedMeshHolders.MeshAndSubMeshIndex>(); // Pour des raisons d'ordonnacement...
			List<Matrix4x4> matrices = new List<Matrix4x4>(); // Idem
			List<Matrix4x4> inverseMatrices = new List<Matrix4x4>(); // Idem
			for (int iter = 0; iter < pair.Value.Count; iter++)
			{
				meshes.Add(new InstanciedMeshHolders.MeshAndSubMeshIndex(pair.Value[iter].mesh, pair.Value[iter].subMeshIndex));
				CombineInstance combineInstance = pair.Value[iter];
				Matrix4x4 matrix = combineInstance.transform;
				matrices.Add(matrix);
				inverseMatrices.Add(Matrix4x4.Inverse(matrix));
			}
			
			// Registered with an identity base and the per-submesh world matrices; the returned
			// index is shared by the whole group.
			int meshIndex = addSmallMeshDelegate(idNameWithSubInstanceCount, meshes, InstanciedMeshHelpers.PositionForwardScaleZPixelsPerInstance, Matrix4x4.identity, matrices, pair.Key, additionalMaxPerBatchSmallMeshInstance); // On le crée pour toute la game et pas que de cette logical screen.
			
			for (int iterSubInstance = 0; iterSubInstance < pair.Value.Count; iterSubInstance++)
			{
				Matrix4x4 matrix = pair.Value[iterSubInstance].transform;
				// A matrix times its own inverse is the identity up to rounding, so each entry
				// gets a position near zero, a direction near (1,0,0) and a scale near 1; the
				// actual placements go to the delegate in the matrices list.
				Matrix4x4 localMatrix = matrix * inverseMatrices[iterSubInstance];
				Vector3 position = localMatrix.MultiplyPoint(Vector3.zero);
				Vector3 direction2D = localMatrix.MultiplyVector(new Vector3(1.0f, 0.0f, 0.0f));
				Vector3 yaxiVector = localMatrix.MultiplyVector(new Vector3(0.0f, 1.0f, 0.0f));
				float scale = yaxiVector.y; // Espérons qu'il n'y a pas de shear et que teh X vector before and after align is (1.0f, 0.0f, 0.0f).
				Diagnostics.Assert(scale > 0.0f);
				res[resOffset] = new InstancingMeshInfo(meshIndex, position, direction2D, scale);
				resOffset++;
			}
		}

		Diagnostics.Assert(res.Length == resOffset);
		return res;
	}

	/// <summary>
	/// One icon entry per filter, in list order. A quad named after the material is looked up first
	/// and created only when the lookup returns a negative index.
	/// </summary>
	private InstancingIconInfo[] BuildInstancingIconInfosIFN(List<MeshFilter> meshFilters, GetOrCreateInstanciedMeshIndexDelegate getOrCreateInstanciedMeshIndexDelegate, RetrieveInstanciedMeshIndexDelegate retrieveInstanciedMeshIndexDelegate, int additionalMaxPerBatchSmallMeshInstance)
	{
		Diagnostics.Assert(getOrCreateInstanciedMeshIndexDelegate != null);
		if (meshFilters == null || meshFilters.Count == 0)
		{
			return null;
		}

		InstancingIconInfo[] res = new InstancingIconInfo[meshFilters.Count];
		for (int iter = 0; iter < meshFilters.Count; iter++)
		{
			Diagnostics.Assert(meshFilters[iter] != null);
			Diagnostics.Assert(meshFilters[iter].sharedMesh == null);
			
			MeshFilter meshFilter = meshFilters[iter];
			Transform transform = meshFilter.transform;
			MeshRenderer meshRenderer = transform.GetComponent<MeshRenderer>();
			WorldPatch2DViewIcon worldPatch2DViewIcon = transform.GetComponent<WorldPatch2DViewIcon>();

			Diagnostics.Assert(worldPatch2DViewIcon != null);
			Diagnostics.Assert(meshRenderer != null);
			Diagnostics.Assert(meshRenderer.sharedMaterial != null);
			Diagnostics.Assert(worldPatch2DViewIcon.Tiling.x == worldPatch2DViewIcon.Tiling.y);

			// E.g. a material named "Leaf" gives "ICON_Leaf".
			string name = string.Format("ICON_{0}", meshRenderer.sharedMaterial.name);
			Diagnostics.Assert(meshRenderer.sharedMaterial.name != string.Empty);
			int meshIndex = retrieveInstanciedMeshIndexDelegate(name, InstanciedMeshHelpers.PositionTexCoordWorldScaleTextureScalePixelsPerInstance, Matrix4x4.identity, meshRenderer.sharedMaterial, additionalMaxPerBatchSmallMeshInstance);
			if (meshIndex < 0)
			{
				// A unit-size quad with zero offset, given the lookup name and registered as
				// submesh 0.
				Mesh mesh = WorldPatch2DViewIcon.CreateMesh(Vector2.one, Vector2.zero, 1.0f);
				mesh.name = name;
				meshIndex = getOrCreateInstanciedMeshIndexDelegate(mesh, InstanciedMeshHelpers.PositionTexCoordWorldScaleTextureScalePixelsPerInstance, 0, Matrix4x4.identity, meshRenderer.sharedMaterial, additionalMaxPerBatchSmallMeshInstance);
			}

			Matrix4x4 matrix = transform.localToWorldMatrix; // Pas sUR : les prefabs sont inits en world
			Matrix4x4 localMatrix = matrix * Matrix4x4.identity;

			Vector3 position = localMatrix.MultiplyPoint(Vector3.zero);
			Vector3 direction2D = localMatrix.MultiplyVector(new Vector3(1.0f, 0.0f, 0.0f));
			// WorldScale is the length of the transformed X axis, e.g. 3 under a uniform scale of
			// 3; TextureScale uses Tiling.x, which the assert above requires to equal Tiling.y.
			res[iter] = new InstancingIconInfo(meshIndex, position, worldPatch2DViewIcon.Offset, direction2D.magnitude, worldPatch2DViewIcon.Tiling.x);
		}
			
		return res;
	}

	/// <summary>
	/// Returns true when any Animator sits under the prefab, inactive ones included. In that case
	/// icons are still built but no mesh instancing data is produced. The full prefab becomes the
	/// inactive clone, with ordinary and icon renderers stripped as in the main path, and
	/// GameObject is replaced by an empty inactive object.
	/// </summary>
	private bool HandleAnimator(GameObject gameObject, bool verbose, GameObject fatherOfInstanciedGameObject, GetOrCreateInstanciedMeshIndexDelegate getOrCreateInstanciedMeshIndexDelegate, RetrieveInstanciedMeshIndexDelegate retrieveInstanciedMeshIndexDelegate, int additionalMaxPerBatchSmallMeshInstance)
	{
		bool explorationHasBeenHandled = false;

		if (gameObject != null)
		{
			Animator[] animators = gameObject.GetComponentsInChildren<Animator>(true);

			explorationHasBeenHandled = animators != null && animators.Length > 0;
			if (explorationHasBeenHandled)
			{
				// Uses the GameObject field, which still points at the original prefab here
				// because it is only replaced further down.
				MeshFilter[] meshFilters = GameObject.GetComponentsInChildren<MeshFilter>(true);
				List<MeshFilter> iconMeshFilters = new List<MeshFilter>();
				for (int iterFilter = 0; iterFilter < meshFilters.Length; iterFilter++)
				{
					// Icons are gathered whatever delegates were given; they are built only when
					// the creation delegate exists.
					if (IsAnIconMeshFilter(meshFilters[iterFilter]))
					{
						iconMeshFilters.Add(meshFilters[iterFilter]);
					}
				}
				InstancingIconInfos = (getOrCreateInstanciedMeshIndexDelegate != null) ? BuildInstancingIconInfosIFN(iconMeshFilters, getOrCreateInstanciedMeshIndexDelegate, retrieveInstanciedMeshIndexDelegate, additionalMaxPerBatchSmallMeshInstance) : null;

				if (verbose)
				{
					Diagnostics.Log("Anomaly {0} has an Animator", gameObject.name);
				}

				// The clone is taken from the original before GameObject is reassigned below.
				GameObjectWithoutMesh = UnityEngine.Object.Instantiate<GameObject>(GameObject);
				GameObjectWithoutMesh.transform.parent = fatherOfInstanciedGameObject.transform;
				GameObjectWithoutMesh.SetActive(false);

				GameObject = new GameObject();
				GameObject.transform.parent = fatherOfInstanciedGameObject.transform;
				GameObject.SetActive(false);
				// An empty array, not null, so MeshFilters.Length reads as zero.
				MeshFilters = new MeshFilter[0];

				FullyDescribedByFoundComponent = false;

				MeshFilter[] nonInstanciableMeshFilters = GameObjectWithoutMesh.GetComponentsInChildren<MeshFilter>(true);
				foreach (MeshFilter nonInstanciableMeshFilter in nonInstanciableMeshFilters)
				{
					bool isIconMeshFilter = IsAnIconMeshFilter(nonInstanciableMeshFilter) && getOrCreateInstanciedMeshIndexDelegate != null;
					bool isSpecialMeshFilter = IsASpecialMeshFilter(nonInstanciableMeshFilter);
					Diagnostics.Assert(!isIconMeshFilter || isSpecialMeshFilter);
					
					if (!isSpecialMeshFilter || isIconMeshFilter)
					{
						MeshRenderer meshRenderer = nonInstanciableMeshFilter.transform.GetComponent<MeshRenderer>();
						UnityEngine.Object.DestroyImmediate(meshRenderer);
						
						if (isIconMeshFilter)
						{
							UnityEngine.Object.DestroyImmediate(nonInstanciableMeshFilter.transform.GetComponent<WorldPatch2DViewIcon>());
						}
						
						UnityEngine.Object.DestroyImmediate(nonInstanciableMeshFilter);
					}
				}
			}
		}

		return explorationHasBeenHandled;
	}
}
