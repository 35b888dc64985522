/*
 * Turns the mesh hierarchy of a world entity into patch-renderer data and records it in a
 * WorldEntityHelperContent, so it can be shown, hidden or released as one unit. The public entry
 * points apply any StartWithTransformation first. When instancing is allowed, they then turn
 * WorldPatch2DViewIcon objects into instances. They then gather MeshFilters, group submeshes by
 * material, merge or instance them, and destroy the GameObjects that only carried those meshes.
 * CloseContentHolder registers the leftover children and closes the instancing blocks. While the
 * content is visible, every added item goes straight to the renderer; Hide and Show remove and
 * re-add it all.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Graphics.Archiving;
using Cyrotor.Graphics.Culling;
using UnityEngine;

/// <summary>
/// Holds no state of its own; all per-entity state lives in the WorldEntityHelperContent passed to
/// each call.
/// </summary>
public static class WorldEntityHelper
{
	/// <summary>
	/// Records everything one entity registered with a patch renderer: primitives, child
	/// GameObjects, up to two instancing blocks, one circular protection and one winter-protection
	/// position. Assertions in the add methods tie a content to a single patch renderer until Clear
	/// resets the reference.
	/// </summary>
	public class WorldEntityHelperContent
	{
		/// <summary>
		/// Remembers where a child GameObject was added and with which mask, so Show can add it
		/// again after Hide.
		/// </summary>
		private struct WEHCGameObjectHolder
		{
			public int Row;

			public int Column;

			/// <summary>
			/// Weak, so the holder does not keep the GameObject reachable. Show and Hide check
			/// IsAlive and also use Unity's null comparison, which treats destroyed objects as
			/// null.
			/// </summary>
			public WeakReference GameObject;

			public PrimitiveLayerMask LayerMask;

			public WEHCGameObjectHolder(int row, int column, GameObject gameObject, PrimitiveLayerMask layerMask)
			{
				Row = row;
				Column = column;
				GameObject = new WeakReference(gameObject);
				LayerMask = layerMask;
			}

			/// <summary>
			/// Drops the target before the holder list is cleared.
			/// </summary>
			public void Clear()
			{
				if (GameObject != null)
				{
					GameObject.Target = null;
				}
			}
		}

		private PatchRenderer patchRenderer;

		private AbstractTerrainPatchRenderer terrainPatchRenderer;

		private List<Primitive> createdPrimitives;

		/// <summary>
		/// Cached 3-pixel-per-instance block, created lazily by GetOrCreateInstanciedMeshBlock.
		/// Clear releases it unless AddAnimatorToInstanciedMeshBlockAndForgetIt has already handed
		/// it off.
		/// </summary>
		private InstanciedMeshBlock instanciedMeshBlock3;

		private InstanciedMeshBlock instanciedMeshBlock4;

		private List<WEHCGameObjectHolder> addedObjects;

		/// <summary>
		/// At most one circular protection per content; AddProtection asserts that none is set yet.
		/// </summary>
		private AbstractTerrainPatchRenderer.Protection protection;

		/// <summary>
		/// WorldPosition.Invalid means no winter protection; Empty, Show and Hide all test IsValid.
		/// </summary>
		private WorldPosition winterProtection;

		/// <summary>
		/// Starts true, so adds register immediately. Hide sets it to false, and Clear calls Hide
		/// without restoring it. A content reused after Clear therefore keeps its new items hidden
		/// until Show is called.
		/// </summary>
		private bool visible;

		/// <summary>
		/// True only when the content holds no primitive, child object, block or protection and no
		/// valid winter position, for example right after Clear.
		/// </summary>
		public bool Empty
		{
			get
			{
				if ((createdPrimitives != null && createdPrimitives.Count != 0) || instanciedMeshBlock3 != null || instanciedMeshBlock4 != null || (addedObjects != null && addedObjects.Count != 0) || protection != null)
				{
					return false;
				}
				return !winterProtection.IsValid;
			}
		}

		/// <summary>
		/// Requires patchRenderer to be set and its WorldViewTechnique to be a
		/// DefaultWorldViewTechnique, because the as-cast result is dereferenced directly.
		/// </summary>
		public InstanciedMeshHolders InstanciedMeshHolders => (patchRenderer.WorldViewTechnique as DefaultWorldViewTechnique).HxTechniqueGraphicData.InstanciedMeshHolders;

		public InstanciedMeshBlock InstanciedMeshBlock3 => instanciedMeshBlock3;

		public InstanciedMeshBlock InstanciedMeshBlock4 => instanciedMeshBlock4;

		public WorldEntityHelperContent()
		{
			patchRenderer = null;
			terrainPatchRenderer = null;
			visible = true;
			winterProtection = WorldPosition.Invalid;
			Diagnostics.Assert(!winterProtection.IsValid);
		}

		/// <summary>
		/// Hide runs first, while patchRenderer is still set, so every registered item is removed
		/// from the renderer. The renderer references are reset last because the block releases
		/// above also use them.
		/// </summary>
		public void Clear()
		{
			Hide();
			if (createdPrimitives != null)
			{
				createdPrimitives.Clear();
			}
			if (addedObjects != null)
			{
				for (int i = 0; i < addedObjects.Count; i++)
				{
					addedObjects[i].Clear();
				}
				addedObjects.Clear();
			}
			if (protection != null)
			{
				protection = null;
			}
			if (instanciedMeshBlock3 != null)
			{
				Diagnostics.Assert(patchRenderer != null);
				patchRenderer.ReleaseInstanciedMeshBlock(instanciedMeshBlock3, false);
				instanciedMeshBlock3 = null;
			}
			if (instanciedMeshBlock4 != null)
			{
				Diagnostics.Assert(patchRenderer != null);
				patchRenderer.ReleaseInstanciedMeshBlock(instanciedMeshBlock4, false);
				instanciedMeshBlock4 = null;
			}
			winterProtection = WorldPosition.Invalid;
			patchRenderer = null;
			terrainPatchRenderer = null;
		}

		/// <summary>
		/// Routes to Show or Hide, whose own visible checks make repeated calls with the same value
		/// do nothing.
		/// </summary>
		public void SetVisible(bool visible)
		{
			if (visible)
			{
				Show();
			}
			else
			{
				Hide();
			}
		}

		/// <summary>
		/// The early return keeps items from being added twice. Child objects are reactivated
		/// before being added. Holders whose GameObject was collected or destroyed are skipped but
		/// stay in the list.
		/// </summary>
		public void Show()
		{
			if (visible)
			{
				return;
			}
			if (createdPrimitives != null)
			{
				Diagnostics.Assert(patchRenderer != null);
				for (int i = 0; i < createdPrimitives.Count; i++)
				{
					patchRenderer.AddPrimitive(createdPrimitives[i]);
				}
			}
			if (addedObjects != null)
			{
				Diagnostics.Assert(patchRenderer != null);
				for (int j = 0; j < addedObjects.Count; j++)
				{
					WEHCGameObjectHolder wEHCGameObjectHolder = addedObjects[j];
					if (wEHCGameObjectHolder.GameObject.IsAlive)
					{
						GameObject gameObject = wEHCGameObjectHolder.GameObject.Target as GameObject;
						if (gameObject != null)
						{
							gameObject.SetActive(value: true);
							patchRenderer.AddGameObject(wEHCGameObjectHolder.Row, wEHCGameObjectHolder.Column, gameObject, false, wEHCGameObjectHolder.LayerMask);
						}
					}
				}
			}
			if (protection != null)
			{
				Diagnostics.Assert(terrainPatchRenderer != null);
				terrainPatchRenderer.AddProtection(protection);
			}
			if (instanciedMeshBlock3 != null)
			{
				Diagnostics.Assert(patchRenderer != null);
				patchRenderer.AddInstanciedMeshBlock(instanciedMeshBlock3, false);
			}
			if (instanciedMeshBlock4 != null)
			{
				Diagnostics.Assert(patchRenderer != null);
				patchRenderer.AddInstanciedMeshBlock(instanciedMeshBlock4, false);
			}
			if (winterProtection.IsValid)
			{
				Diagnostics.Assert(patchRenderer != null);
				patchRenderer.VisibilityRendererService.AddWinterProtection(winterProtection);
			}
			visible = true;
		}

		/// <summary>
		/// Removes each held item from its renderer and deactivates child objects. The early return
		/// prevents a second removal. Nothing is released, so a later Show restores the same set.
		/// </summary>
		public void Hide()
		{
			if (!visible)
			{
				return;
			}
			if (createdPrimitives != null)
			{
				Diagnostics.Assert(patchRenderer != null);
				for (int i = 0; i < createdPrimitives.Count; i++)
				{
					patchRenderer.RemovePrimitive(createdPrimitives[i]);
				}
			}
			if (addedObjects != null)
			{
				Diagnostics.Assert(patchRenderer != null);
				for (int j = 0; j < addedObjects.Count; j++)
				{
					WEHCGameObjectHolder wEHCGameObjectHolder = addedObjects[j];
					if (wEHCGameObjectHolder.GameObject.IsAlive)
					{
						GameObject gameObject = wEHCGameObjectHolder.GameObject.Target as GameObject;
						if (gameObject != null)
						{
							patchRenderer.RemoveGameObject(gameObject, false);
							gameObject.SetActive(value: false);
						}
					}
				}
				// The object list is kept on Hide, so a later Show brings these objects back.
			}
			if (protection != null)
			{
				Diagnostics.Assert(terrainPatchRenderer != null);
				terrainPatchRenderer.RemoveProtection(protection);
			}
			if (instanciedMeshBlock3 != null)
			{
				Diagnostics.Assert(patchRenderer != null);
				patchRenderer.RemoveInstanciedMeshBlock(instanciedMeshBlock3, false);
			}
			if (instanciedMeshBlock4 != null)
			{
				Diagnostics.Assert(patchRenderer != null);
				patchRenderer.RemoveInstanciedMeshBlock(instanciedMeshBlock4, false);
			}
			if (winterProtection.IsValid)
			{
				Diagnostics.Assert(patchRenderer != null);
				patchRenderer.VisibilityRendererService.RemoveWinterProtection(winterProtection);
			}
			visible = false;
		}

		/// <summary>
		/// The first assertion allows only a first binding or a rebinding to the same renderer.
		/// terrainPatchRenderer is null when the renderer is not an AbstractTerrainPatchRenderer,
		/// and protections need that reference in Show and Hide.
		/// </summary>
		public void SetPatchRenderer(PatchRenderer patchRenderer)
		{
			Diagnostics.Assert(patchRenderer == this.patchRenderer || this.patchRenderer == null);
			this.patchRenderer = patchRenderer;
			terrainPatchRenderer = patchRenderer as AbstractTerrainPatchRenderer;
			Diagnostics.Assert(patchRenderer != null);
		}

		/// <summary>
		/// Stores the primitive so Hide and Show can toggle it; it is registered now only while the
		/// content is visible.
		/// </summary>
		public void AddPrimitive(Primitive primitive, PatchRenderer patchRenderer)
		{
			if (createdPrimitives == null)
			{
				createdPrimitives = new List<Primitive>();
			}
			Diagnostics.Assert(patchRenderer == this.patchRenderer || this.patchRenderer == null);
			this.patchRenderer = patchRenderer;
			terrainPatchRenderer = patchRenderer as AbstractTerrainPatchRenderer;
			Diagnostics.Assert(patchRenderer != null);
			createdPrimitives.Add(primitive);
			if (visible)
			{
				this.patchRenderer.AddPrimitive(primitive);
			}
		}

		/// <summary>
		/// The object's active state is set to match the content's visibility before it is stored,
		/// so a hidden content never leaves a newly added child active.
		/// </summary>
		public void AddGameObject(int row, int column, GameObject gameObject, PrimitiveLayerMask layerMask, PatchRenderer patchRenderer)
		{
			Diagnostics.Assert(patchRenderer == this.patchRenderer || this.patchRenderer == null);
			Diagnostics.Assert(patchRenderer != null);
			this.patchRenderer = patchRenderer;
			terrainPatchRenderer = patchRenderer as AbstractTerrainPatchRenderer;
			if (visible)
			{
				gameObject.SetActive(value: true);
				this.patchRenderer.AddGameObject(row, column, gameObject, false, layerMask);
			}
			else
			{
				gameObject.SetActive(value: false);
			}
			if (addedObjects == null)
			{
				addedObjects = new List<WEHCGameObjectHolder>();
			}
			addedObjects.Add(new WEHCGameObjectHolder(row, column, gameObject, layerMask));
		}

		/// <summary>
		/// A second call on the same content trips the null assertion. While visible, the
		/// protection goes to the terrain renderer at once.
		/// </summary>
		public void AddProtection(AbstractTerrainPatchRenderer.Protection protection, AbstractTerrainPatchRenderer patchRenderer)
		{
			Diagnostics.Assert(patchRenderer == this.patchRenderer || this.patchRenderer == null);
			this.patchRenderer = patchRenderer;
			terrainPatchRenderer = patchRenderer;
			Diagnostics.Assert(this.protection == null);
			this.protection = protection;
			if (visible)
			{
				patchRenderer.AddProtection(this.protection);
			}
		}

		/// <summary>
		/// Replaces any earlier winter-protection position with (row, column); only this one
		/// position is kept and toggled by Hide and Show.
		/// </summary>
		public void AddWinterProtection(int row, int column, AbstractTerrainPatchRenderer patchRenderer)
		{
			Diagnostics.Assert(patchRenderer == this.patchRenderer || this.patchRenderer == null);
			this.patchRenderer = patchRenderer;
			winterProtection = new WorldPosition(row, column);
			Diagnostics.Assert(winterProtection.IsValid);
			if (visible)
			{
				this.patchRenderer.VisibilityRendererService.AddWinterProtection(winterProtection);
			}
		}

		/// <summary>
		/// Does nothing unless the graphic setting is on and duration is positive; for example, a
		/// duration of 0 is skipped. For each cached block, the floor height is converted into the
		/// holders' encoded value. An appearing effect sets the animator and the content keeps the
		/// block. A die animation hands the block off, so the content stops tracking it.
		/// </summary>
		public void LaunchAnimationGOTEffectIFN(float duration, bool dieAnimation, float floorHeight)
		{
			if (GameManager.Preferences.GameGraphicSettings.UseGOTEffect && duration > 0f)
			{
				if (InstanciedMeshBlock3 != null)
				{
					int floorEncodingValue = InstanciedMeshHelpers.ConvertAbsoluteWorldPosYToEncodingValues(InstanciedMeshHolders, floorHeight);
					if (!dieAnimation)
					{
						InstanciedMeshBlock3.SetAnimator(new InstanciedMeshBlockAnimatorGOT(InstanciedMeshHolders, duration, floorEncodingValue, dieAnimation), Time.time, true);
					}
					else
					{
						// After this call instanciedMeshBlock3 is null, so the check for block 4
						// below is unaffected and Clear will no longer release this block.
						AddAnimatorToInstanciedMeshBlockAndForgetIt(InstanciedMeshBlock3, new InstanciedMeshBlockAnimatorGOT(InstanciedMeshHolders, duration, floorEncodingValue, dieAnimation), Time.time, false);
					}
				}
				if (InstanciedMeshBlock4 != null)
				{
					int floorEncodingValue = InstanciedMeshHelpers.ConvertAbsoluteWorldPosYToEncodingValues(InstanciedMeshHolders, floorHeight);
					if (!dieAnimation)
					{
						InstanciedMeshBlock4.SetAnimator(new InstanciedMeshBlockAnimatorGOT(InstanciedMeshHolders, duration, floorEncodingValue, dieAnimation), Time.time, true);
					}
					else
					{
						AddAnimatorToInstanciedMeshBlockAndForgetIt(InstanciedMeshBlock4, new InstanciedMeshBlockAnimatorGOT(InstanciedMeshHolders, duration, floorEncodingValue, dieAnimation), Time.time, false);
					}
				}
			}
		}

		/// <summary>
		/// Creates the block for the given pixel count from the holders on first use and returns
		/// the cached one afterwards. The assertions check that a cached block matches the
		/// requested mask. For example, a second call with pixelsPerInstance 3 and a different mask
		/// returns the first block and fails the mask assertion, so a content holds at most one
		/// block per pixel count.
		/// </summary>
		public InstanciedMeshBlock GetOrCreateInstanciedMeshBlock(InstanciedMeshHolders instanciedMeshHolders, PrimitiveLayerMask layerMask, int pixelsPerInstance)
		{
			Diagnostics.Assert(instanciedMeshHolders != null);
			Diagnostics.Assert(pixelsPerInstance == 3 || pixelsPerInstance == 4);
			InstanciedMeshBlock instanciedMeshBlock = null;
			if (pixelsPerInstance == 3)
			{
				if (instanciedMeshBlock3 == null)
				{
					instanciedMeshBlock3 = instanciedMeshHolders.GetOrCreateInstanciedMeshBlock(0, (ulong)layerMask, pixelsPerInstance);
				}
				instanciedMeshBlock = instanciedMeshBlock3;
			}
			else
			{
				Diagnostics.Assert(pixelsPerInstance == 4);
				if (instanciedMeshBlock4 == null)
				{
					instanciedMeshBlock4 = instanciedMeshHolders.GetOrCreateInstanciedMeshBlock(0, (ulong)layerMask, pixelsPerInstance);
				}
				instanciedMeshBlock = instanciedMeshBlock4;
			}
			Diagnostics.Assert(instanciedMeshBlock.LayerMask == (ulong)layerMask);
			Diagnostics.Assert(instanciedMeshBlock.PixelsPerInstance == pixelsPerInstance);
			return instanciedMeshBlock;
		}

		/// <summary>
		/// Called after all instances have been added. It finalizes each cached block and registers
		/// it with the renderer only if visible, because GetOrCreateInstanciedMeshBlock never
		/// registers a block. A block closed while the content is hidden is registered later by
		/// Show.
		/// </summary>
		public void CloseInstanciedMeshBlockIFN(AbstractTerrainPatchRenderer patchRenderer)
		{
			Diagnostics.Assert(patchRenderer == this.patchRenderer || this.patchRenderer == null);
			this.patchRenderer = patchRenderer;
			if (instanciedMeshBlock3 != null)
			{
				instanciedMeshBlock3.CloseAndBuildPerTypeIndice();
				if (visible)
				{
					patchRenderer.AddInstanciedMeshBlock(instanciedMeshBlock3, false);
				}
			}
			if (instanciedMeshBlock4 != null)
			{
				instanciedMeshBlock4.CloseAndBuildPerTypeIndice();
				if (visible)
				{
					patchRenderer.AddInstanciedMeshBlock(instanciedMeshBlock4, false);
				}
			}
		}

		/// <summary>
		/// The assertion requires the block to belong to this content. Once its field is cleared,
		/// Hide, Show and Clear no longer touch the block, and the addAtEnd flag is passed through
		/// to SetAnimator.
		/// </summary>
		public void AddAnimatorToInstanciedMeshBlockAndForgetIt(InstanciedMeshBlock instanciedMeshBlock, InstanciedMeshBlockAnimator instanciedMeshBlockAnimator, float currentTime, bool addAtEnd)
		{
			Diagnostics.Assert(instanciedMeshBlockAnimator != null);
			Diagnostics.Assert(instanciedMeshBlock3 == instanciedMeshBlock || instanciedMeshBlock4 == instanciedMeshBlock);
			instanciedMeshBlock.SetAnimator(instanciedMeshBlockAnimator, currentTime, addAtEnd);
			if (instanciedMeshBlock3 == instanciedMeshBlock)
			{
				instanciedMeshBlock3 = null;
			}
			if (instanciedMeshBlock4 == instanciedMeshBlock)
			{
				instanciedMeshBlock4 = null;
			}
		}
	}

	/// <summary>
	/// Passes 0 as maxInstancingCount and skips the icon pass, so this path always merges meshes
	/// into primitives.
	/// </summary>
	public static void CombinesMeshIFP(Component component, WorldPosition worldPosition, PrimitiveLayerMask batchedPartLayerMask, PrimitiveLayerMask notBatchedPartLayerMask, WorldEntityHelperContent contentHolder)
	{
		CallStartWithTransformationIFN(component, null, worldPosition);
		InternalCombinesMeshOrInstanciateIFP(component.name, component, null, worldPosition, 0, batchedPartLayerMask, notBatchedPartLayerMask, contentHolder);
		CloseContentHolder(component, null, batchedPartLayerMask, notBatchedPartLayerMask, worldPosition, contentHolder);
	}

	public static void CombinesMeshIFP(GameObject gameObject, WorldPosition worldPosition, PrimitiveLayerMask batchedPartLayerMask, PrimitiveLayerMask notBatchedPartLayerMask, WorldEntityHelperContent contentHolder)
	{
		CallStartWithTransformationIFN(null, gameObject, worldPosition);
		InternalCombinesMeshOrInstanciateIFP(gameObject.name, null, gameObject, worldPosition, 0, batchedPartLayerMask, notBatchedPartLayerMask, contentHolder);
		CloseContentHolder(null, gameObject, batchedPartLayerMask, notBatchedPartLayerMask, worldPosition, contentHolder);
	}

	/// <summary>
	/// Icons are instanced first. Icon objects without children are destroyed immediately in that
	/// pass, so their MeshFilters are gone when meshes are collected. With a positive
	/// maxInstancingCount the meshes go into an instancing block; otherwise they are merged into
	/// primitives.
	/// </summary>
	public static void CombinesMeshOrInstanciateIFP(string idName, Component component, WorldPosition worldPosition, int maxInstancingCount, PrimitiveLayerMask batchedPartLayerMask, PrimitiveLayerMask notBatchedPartLayerMask, WorldEntityHelperContent contentHolder)
	{
		CallStartWithTransformationIFN(component, null, worldPosition);
		if (!GameManager.Preferences.GameGraphicSettings.DisableInstancing)
		{
			InternalInstanciateIconsIFP(idName, component, null, worldPosition, maxInstancingCount, batchedPartLayerMask, notBatchedPartLayerMask, contentHolder);
		}
		InternalCombinesMeshOrInstanciateIFP(idName, component, null, worldPosition, maxInstancingCount, batchedPartLayerMask, notBatchedPartLayerMask, contentHolder);
		CloseContentHolder(component, null, batchedPartLayerMask, notBatchedPartLayerMask, worldPosition, contentHolder);
	}

	/// <summary>
	/// GameObject overload of the method above, with the same order of steps.
	/// </summary>
	public static void CombinesMeshOrInstanciateIFP(string idName, GameObject gameObject, WorldPosition worldPosition, int maxInstancingCount, PrimitiveLayerMask batchedPartLayerMask, PrimitiveLayerMask notBatchedPartLayerMask, WorldEntityHelperContent contentHolder)
	{
		CallStartWithTransformationIFN(null, gameObject, worldPosition);
		if (!GameManager.Preferences.GameGraphicSettings.DisableInstancing)
		{
			InternalInstanciateIconsIFP(idName, null, gameObject, worldPosition, maxInstancingCount, batchedPartLayerMask, notBatchedPartLayerMask, contentHolder);
		}
		InternalCombinesMeshOrInstanciateIFP(idName, null, gameObject, worldPosition, maxInstancingCount, batchedPartLayerMask, notBatchedPartLayerMask, contentHolder);
		CloseContentHolder(null, gameObject, batchedPartLayerMask, notBatchedPartLayerMask, worldPosition, contentHolder);
	}

	/// <summary>
	/// These overloads only choose whether a component or a GameObject supplies the transform used
	/// to find the world patch.
	/// </summary>
	public static void AddCircularProtection(GameObject gameObject, WorldPosition worldPosition, float radius, WorldEntityHelperContent contentHolder)
	{
		InternalAddCircularProtection(null, gameObject, worldPosition, radius, contentHolder);
	}

	public static void AddCircularProtection(Component component, WorldPosition worldPosition, float radius, WorldEntityHelperContent contentHolder)
	{
		InternalAddCircularProtection(component, null, worldPosition, radius, contentHolder);
	}

	public static void AddWinterProtection(GameObject gameObject, WorldPosition worldPosition, WorldEntityHelperContent contentHolder)
	{
		InternalAddWinterProtection(null, gameObject, worldPosition, contentHolder);
	}

	public static void AddWinterProtection(Component component, WorldPosition worldPosition, WorldEntityHelperContent contentHolder)
	{
		InternalAddWinterProtection(component, null, worldPosition, contentHolder);
	}

	/// <summary>
	/// Walks up from parentTransform, itself included, until a transform carries a WorldPatch,
	/// multiplying each local TRS on the left. ownerMatrix thus maps the start transform's local
	/// space into the patch's space. Example: a start at local (2,0,0), under a parent at (10,0,0)
	/// that sits directly under the patch, with no rotation or scale, gives a translation of
	/// (12,0,0). If the start itself has a WorldPatch, the matrix stays identity. If none is found,
	/// worldPatch is null and the matrix covers the whole chain.
	/// </summary>
	public static void FindWorldPatch(Transform parentTransform, out WorldPatch worldPatch, out Matrix4x4 ownerMatrix)
	{
		worldPatch = null;
		ownerMatrix = Matrix4x4.identity;
		for (Transform transform = parentTransform; transform != null; transform = transform.parent)
		{
			worldPatch = transform.GetComponent<WorldPatch>();
			if (worldPatch != null)
			{
				break;
			}
			Matrix4x4 localMatrix = Matrix4x4.TRS(transform.localPosition, transform.localRotation, transform.localScale);
			ownerMatrix = localMatrix * ownerMatrix;
		}
	}

	/// <summary>
	/// Collects the MeshFilters of the hierarchy, inactive ones included, and drops those that
	/// cannot be merged. It groups the remaining submeshes by material and hands them to instancing
	/// or combining. It then destroys the GameObjects that existed only to carry those meshes and
	/// strips the renderer and filter from the rest.
	/// </summary>
	private static void InternalCombinesMeshOrInstanciateIFP(string idName, Component component, GameObject gameObject, WorldPosition worldPosition, int maxInstancingCount, PrimitiveLayerMask batchedPartLayerMask, PrimitiveLayerMask notBatchedPartLayerMask, WorldEntityHelperContent contentHolder)
	{
		MeshFilter[] meshFilters = (!(component != null)) ? gameObject.GetComponentsInChildren<MeshFilter>(includeInactive: true) : component.GetComponentsInChildren<MeshFilter>(includeInactive: true);
		Transform transform = (!(component != null)) ? gameObject.transform : component.transform;
		// Counts excluded entries; each excluded slot is set to null so the later loops skip it.
		int nullEntryCount = 0;
		for (int i = 0; i < meshFilters.Length; i++)
		{
			MeshFilter meshFilter = meshFilters[i];
			if (meshFilter == null)
			{
				nullEntryCount++;
				continue;
			}
			if (meshFilter.sharedMesh == null)
			{
				meshFilters[i] = null;
				nullEntryCount++;
				continue;
			}
			// Skinned, Animation-driven, Animator-driven and decal-carrying objects are left out
			// of the merge. Their slots are nulled, so the cleanup loops below also leave them in
			// place.
			SkinnedMeshRenderer skinnedMeshRenderer = meshFilter.transform.GetComponent<SkinnedMeshRenderer>();
			if (skinnedMeshRenderer != null)
			{
				meshFilters[i] = null;
				nullEntryCount++;
				continue;
			}
			Animation animation = meshFilter.transform.GetComponent<Animation>();
			if (animation != null)
			{
				meshFilters[i] = null;
				nullEntryCount++;
				continue;
			}
			Animator animator = meshFilter.transform.GetComponent<Animator>();
			if (animator != null)
			{
				meshFilters[i] = null;
				nullEntryCount++;
				continue;
			}
			int decalCount = meshFilter.transform.GetComponents<WorldPatchDecal>().Length;
			if (decalCount > 0)
			{
				meshFilters[i] = null;
				nullEntryCount++;
			}
			UnityGraphicObjectPool.Singleton.AddExternalMeshIFN(meshFilter.sharedMesh);
		}
		// If every filter was excluded, nothing is merged and the hierarchy is left untouched.
		if (meshFilters.Length - nullEntryCount <= 0)
		{
			return;
		}
		// Each CombineInstance transform is relative to the root transform; FindWorldPatch's
		// ownerMatrix later carries that into patch space.
		Matrix4x4 worldToLocalMatrix = transform.worldToLocalMatrix;
		Dictionary<Material, List<CombineInstance>> dictionary = new Dictionary<Material, List<CombineInstance>>();
		for (int j = 0; j < meshFilters.Length; j++)
		{
			MeshFilter meshFilter = meshFilters[j];
			if (meshFilter == null)
			{
				continue;
			}
			Diagnostics.Assert(meshFilter != null);
			Diagnostics.Assert(meshFilter.sharedMesh != null);
			Transform meshTransform = meshFilter.transform;
			MeshRenderer meshRenderer = meshTransform.GetComponent<MeshRenderer>();
			Diagnostics.Assert(meshRenderer != null);
			int subMeshCount = meshFilter.sharedMesh.subMeshCount;
			// When a renderer's material count differs from its submesh count, only the smaller
			// number is used. For example, 3 submeshes with 2 materials merge only submeshes 0 and
			// 1.
			if (meshRenderer.sharedMaterials.Length != subMeshCount)
			{
				string ownerName = ((!(gameObject != null)) ? component.name : gameObject.name);
				Diagnostics.LogError("Incoherent Material Count ({0}) with SubMeshCount ({1}) in GameObject ({2}). Son of ({3})", meshRenderer.sharedMaterials.Length, subMeshCount, meshFilter.gameObject.name, ownerName);
				for (int k = 0; k < meshRenderer.sharedMaterials.Length; k++)
				{
					Diagnostics.Log("Material Name {0} = {1}", k, meshRenderer.sharedMaterials[k].name);
				}
				subMeshCount = Math.Min(subMeshCount, meshRenderer.sharedMaterials.Length);
			}
			for (int l = 0; l < subMeshCount; l++)
			{
				CombineInstance combineInstance = default(CombineInstance);
				combineInstance.mesh = meshFilter.sharedMesh;
				combineInstance.subMeshIndex = l;
				combineInstance.transform = worldToLocalMatrix * meshTransform.localToWorldMatrix;
				// A null material drops only that submesh, because groups are keyed by material.
				if (meshRenderer.sharedMaterials[l] == null)
				{
					Diagnostics.LogWarning("[CombineMesh] Invalid null material (index: {0}) in mesh renderer (name: '{1}') of prefab (name: '{2}').", l, meshRenderer.name, idName);
					continue;
				}
				if (!dictionary.TryGetValue(meshRenderer.sharedMaterials[l], out var combineInstances))
				{
					combineInstances = new List<CombineInstance>();
					dictionary.Add(meshRenderer.sharedMaterials[l], combineInstances);
				}
				combineInstances.Add(combineInstance);
			}
		}
		FindWorldPatch(transform, out var worldPatch, out var ownerMatrix);
		// Instancing needs a positive limit and the global setting enabled; otherwise each
		// material group becomes one Primitive.
		if (maxInstancingCount > 0 && !GameManager.Preferences.GameGraphicSettings.DisableInstancing)
		{
			AddMeshInInstanciedMeshBlock(idName, worldPatch, ownerMatrix, transform, worldPosition, dictionary, maxInstancingCount, batchedPartLayerMask, contentHolder);
		}
		else
		{
			CombineMeshes(worldPatch, ownerMatrix, transform, dictionary, batchedPartLayerMask, contentHolder);
		}
		// Passes repeat because destroying a child can leave an already-visited parent with no
		// children, and that parent only qualifies on the next pass. Removed objects are gone
		// immediately, so the child scan in CloseContentHolder no longer sees them.
		int passDestroyedCount;
		do
		{
			passDestroyedCount = 0;
			for (int m = 0; m < meshFilters.Length; m++)
			{
				MeshFilter meshFilter = meshFilters[m];
				if (meshFilters[m] == null)
				{
					continue;
				}
				int componentCount = meshFilter.transform.GetComponents<Component>().Length;
				MeshRenderer meshRenderer = meshFilter.transform.GetComponent<MeshRenderer>();
				// Allowed components are Transform and MeshFilter, plus the MeshRenderer when one
				// exists.
				int maxComponentCount = ((meshRenderer != null) ? 3 : 2);
				int childCount = meshFilter.transform.childCount;
				if (componentCount <= maxComponentCount && childCount == 0)
				{
					meshFilters[m] = null;
					UnityEngine.Object.DestroyImmediate(meshFilter.gameObject);
					passDestroyedCount++;
				}
			}
			// nullEntryCount already counts the filters skipped in the first loop, so once it reaches the
			// array length every entry is null and the cleanup below is skipped.
			nullEntryCount += passDestroyedCount;
		}
		while (passDestroyedCount > 0);
		if (nullEntryCount >= meshFilters.Length)
		{
			return;
		}
		// Filter objects that survive, because they hold other components or children, lose their
		// MeshRenderer and MeshFilter instead. Their geometry is then drawn only through the
		// merged or instanced result. Destroy takes effect at the end of the frame, unlike
		// DestroyImmediate above.
		for (int n = 0; n < meshFilters.Length; n++)
		{
			MeshFilter meshFilter = meshFilters[n];
			if (meshFilters[n] != null)
			{
				MeshRenderer meshRenderer = meshFilter.transform.GetComponent<MeshRenderer>();
				if (meshRenderer != null)
				{
					UnityEngine.Object.Destroy(meshRenderer);
				}
				UnityEngine.Object.Destroy(meshFilter);
			}
		}
	}

	/// <summary>
	/// Turns each WorldPatch2DViewIcon in the hierarchy into an icon instance, then removes icon
	/// objects the same way the mesh pass removes mesh carriers. It returns early when no icon
	/// exists.
	/// </summary>
	private static void InternalInstanciateIconsIFP(string idName, Component component, GameObject gameObject, WorldPosition worldPosition, int maxInstancingCount, PrimitiveLayerMask batchedPartLayerMask, PrimitiveLayerMask notBatchedPartLayerMask, WorldEntityHelperContent contentHolder)
	{
		WorldPatch2DViewIcon[] icons = ((!(component != null)) ? gameObject.GetComponentsInChildren<WorldPatch2DViewIcon>(includeInactive: true) : component.GetComponentsInChildren<WorldPatch2DViewIcon>(includeInactive: true));
		if (icons == null || icons.Length == 0)
		{
			return;
		}
		Transform transform = ((!(component != null)) ? gameObject.transform : component.transform);
		Matrix4x4 worldToLocalMatrix = transform.worldToLocalMatrix;
		FindWorldPatch(transform, out var worldPatch, out var outOwnerMatrix);
		AddIconInInstanciedMeshBlock(worldPatch, outOwnerMatrix, worldToLocalMatrix, transform, worldPosition, icons, batchedPartLayerMask, contentHolder);
		int destroyedCount = 0;
		int passDestroyedCount;
		do
		{
			passDestroyedCount = 0;
			for (int i = 0; i < icons.Length; i++)
			{
				WorldPatch2DViewIcon worldPatch2DViewIcon = icons[i];
				if (icons[i] == null)
				{
					continue;
				}
				int childCount = worldPatch2DViewIcon.transform.childCount;
				// Icon objects without children are destroyed unless they are the GameObject
				// passed in, so the entity's own object is not removed when the call came with a
				// GameObject.
				if (childCount == 0 && worldPatch2DViewIcon.gameObject != gameObject)
				{
					icons[i] = null;
					UnityEngine.Object.DestroyImmediate(worldPatch2DViewIcon.gameObject);
					passDestroyedCount++;
				}
			}
			destroyedCount += passDestroyedCount;
		}
		while (passDestroyedCount > 0);
		// destroyedCount counts only destroyed icons, so any icon that survives is stripped of its renderer,
		// filter and icon component instead.
		if (destroyedCount >= icons.Length)
		{
			return;
		}
		for (int j = 0; j < icons.Length; j++)
		{
			WorldPatch2DViewIcon worldPatch2DViewIcon = icons[j];
			if (worldPatch2DViewIcon != null)
			{
				MeshRenderer meshRenderer = worldPatch2DViewIcon.transform.GetComponent<MeshRenderer>();
				if (meshRenderer != null)
				{
					UnityEngine.Object.Destroy(meshRenderer);
				}
				MeshFilter meshFilter = worldPatch2DViewIcon.transform.GetComponent<MeshFilter>();
				if (meshFilter != null)
				{
					UnityEngine.Object.Destroy(meshFilter);
				}
				UnityEngine.Object.Destroy(worldPatch2DViewIcon);
			}
		}
	}

	/// <summary>
	/// Last step of each public pipeline. Children left under the root are registered as individual
	/// objects with the not-batched mask, then the instancing blocks are closed and registered.
	/// renderer stays null if no WorldPatch lies above the transform.
	/// </summary>
	private static void CloseContentHolder(Component component, GameObject gameObject, PrimitiveLayerMask batchedPartLayerMask, PrimitiveLayerMask notBatchedPartLayerMask, WorldPosition worldPosition, WorldEntityHelperContent contentHolder)
	{
		Transform transform = ((!(component != null)) ? gameObject.transform : component.transform);
		FindWorldPatch(transform, out var outWorldPatch, out var _);
		AddRemainingObjectToPathRendererAndContentHolder(worldPosition, transform, outWorldPatch, notBatchedPartLayerMask, contentHolder);
		AbstractTerrainPatchRenderer renderer = null;
		if (outWorldPatch != null)
		{
			outWorldPatch.TryGetPatchRenderer<AbstractTerrainPatchRenderer>(out renderer);
		}
		contentHolder.CloseInstanciedMeshBlockIFN(renderer);
	}

	/// <summary>
	/// Only direct children are registered, each at the entity's row and column; grandchildren
	/// travel with their parent.
	/// </summary>
	private static void AddRemainingObjectToPathRendererAndContentHolder(WorldPosition worldPosition, Transform componentOrGameObjectTransform, WorldPatch worldPatch, PrimitiveLayerMask notBatchedPartLayerMask, WorldEntityHelperContent contentHolder)
	{
		int childCount = componentOrGameObjectTransform.childCount;
		if (childCount <= 0)
		{
			return;
		}
		AbstractTerrainPatchRenderer renderer = null;
		if (worldPatch != null)
		{
			worldPatch.TryGetPatchRenderer<AbstractTerrainPatchRenderer>(out renderer);
		}
		for (int i = 0; i < childCount; i++)
		{
			Transform child = componentOrGameObjectTransform.GetChild(i);
			if (child.gameObject != null)
			{
				contentHolder.AddGameObject(worldPosition.Row, worldPosition.Column, child.gameObject, notBatchedPartLayerMask, renderer);
			}
		}
	}

	/// <summary>
	/// Builds one Primitive per material. A group with one CombineInstance reuses the source mesh
	/// and submesh and keeps that part's matrix. A larger group is merged into a pooled mesh whose
	/// vertices already carry each part's transform, so its matrix stays identity and it uses
	/// submesh 0. ownerMatrix, applied on the left, places either result in patch space. Without a
	/// content holder, the primitive goes straight to the renderer and cannot be toggled later.
	/// </summary>
	private static void CombineMeshes(WorldPatch worldPatch, Matrix4x4 ownerMatrix, Transform parentTransform, Dictionary<Material, List<CombineInstance>> listOfCombineInstancesPerMaterial, PrimitiveLayerMask layerMask, WorldEntityHelperContent contentHolder)
	{
		AbstractTerrainPatchRenderer renderer = null;
		if (worldPatch != null)
		{
			worldPatch.TryGetPatchRenderer<AbstractTerrainPatchRenderer>(out renderer);
		}
		Diagnostics.Assert(worldPatch != null);
		Diagnostics.Assert(renderer != null);
		foreach (KeyValuePair<Material, List<CombineInstance>> item in listOfCombineInstancesPerMaterial)
		{
			Mesh mesh = null;
			Matrix4x4 primitiveMatrix = Matrix4x4.identity;
			bool sharesSourceMesh = false;
			int subMeshIndex = 0;
			if (item.Value.Count == 1)
			{
				CombineInstance combineInstance = item.Value[0];
				primitiveMatrix = combineInstance.transform;
				combineInstance = item.Value[0];
				mesh = combineInstance.mesh;
				sharesSourceMesh = true;
				subMeshIndex = item.Value[0].subMeshIndex;
			}
			else
			{
				mesh = UnityGraphicObjectPool.Singleton.GetOrCreateMesh(layerMask);
				mesh.CombineMeshes(item.Value.ToArray());
			}
			Primitive primitive = new Primitive(layerMask, mesh, sharesSourceMesh);
			primitive.SubMeshIndex = subMeshIndex;
			primitive.PrimitiveMaterial = item.Key;
			primitive.CastShadows = true;
			primitive.NotClearable = true;
			primitive.PrimitiveMatrix = ownerMatrix * primitiveMatrix;
			if (contentHolder != null)
			{
				contentHolder.AddPrimitive(primitive, renderer);
			}
			else
			{
				renderer.AddPrimitive(primitive);
			}
		}
	}

	/// <summary>
	/// Registers each material group as an instanced object. The identifier joins idName and part
	/// count, so idName "Tower" with three parts gives "Tower-3", and the same split reuses its
	/// mesh index. On first use, parts are registered with translation removed (column 3 set to
	/// (0,0,0,1)), so only rotation and scale go into the shared mesh data.
	/// </summary>
	private static void AddMeshInInstanciedMeshBlock(string idName, WorldPatch worldPatch, Matrix4x4 ownerMatrix, Transform parentTransform, WorldPosition worldPosition, Dictionary<Material, List<CombineInstance>> listOfCombineInstancesPerMaterial, int maxInstanciedMeshCount, PrimitiveLayerMask layerMask, WorldEntityHelperContent contentHolder)
	{
		Diagnostics.Assert(maxInstanciedMeshCount >= 0);
		AbstractTerrainPatchRenderer renderer = null;
		if (worldPatch != null)
		{
			worldPatch.TryGetPatchRenderer<AbstractTerrainPatchRenderer>(out renderer);
		}
		Diagnostics.Assert(worldPatch != null);
		Diagnostics.Assert(renderer != null);
		DefaultWorldViewTechnique defaultWorldViewTechnique = renderer.WorldViewTechnique as DefaultWorldViewTechnique;
		InstanciedMeshHolders instanciedMeshHolders = defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders;
		InstanciedMeshBlock instanciedMeshBlock = contentHolder.GetOrCreateInstanciedMeshBlock(instanciedMeshHolders, layerMask, InstanciedMeshHelpers.PositionForwardScaleZPixelsPerInstance);
		Vector3 absoluteWorldPosition2D = worldPatch.AbsoluteWorldPosition2D;
		// Maps root-local coordinates to absolute world space: ownerMatrix first, then a
		// translation by the patch's AbsoluteWorldPosition2D.
		Matrix4x4 rootToWorldMatrix = Matrix4x4.TRS(absoluteWorldPosition2D, Quaternion.identity, Vector3.one) * ownerMatrix;
		Vector3 xAxis = new Vector3(1f, 0f, 0f);
		Vector3 yAxis = new Vector3(0f, 1f, 0f);
		foreach (KeyValuePair<Material, List<CombineInstance>> item in listOfCombineInstancesPerMaterial)
		{
			Diagnostics.Assert(item.Value.Count > 0);
			string objectIdentifier = $"{idName}-{item.Value.Count}";
			int meshIndex = instanciedMeshHolders.RetrieveMeshIndex(objectIdentifier, InstanciedMeshHelpers.PositionForwardScaleZPixelsPerInstance, Matrix4x4.identity, item.Key, maxInstanciedMeshCount);
			// A value of -1 means the identifier is not yet registered for this material and
			// limit.
			if (meshIndex == -1)
			{
				List<InstanciedMeshHolders.MeshAndSubMeshIndex> meshes = new List<InstanciedMeshHolders.MeshAndSubMeshIndex>();
				List<Matrix4x4> meshMatrices = new List<Matrix4x4>();
				for (int i = 0; i < item.Value.Count; i++)
				{
					meshes.Add(new InstanciedMeshHolders.MeshAndSubMeshIndex(item.Value[i].mesh, item.Value[i].subMeshIndex));
					Matrix4x4 partMatrix = item.Value[i].transform;
					partMatrix.SetColumn(3, new Vector4(0f, 0f, 0f, 1f));
					meshMatrices.Add(partMatrix);
				}
				meshIndex = instanciedMeshHolders.AddSmallMeshes(objectIdentifier, meshes, InstanciedMeshHelpers.PositionForwardScaleZPixelsPerInstance, Matrix4x4.identity, meshMatrices, item.Key, maxInstanciedMeshCount);
				int objectInfosMeshCount = instanciedMeshHolders.GetObjectInfosMeshCount(meshIndex);
				Diagnostics.Assert(instanciedMeshHolders.RetrieveMeshIndex(objectIdentifier, InstanciedMeshHelpers.PositionForwardScaleZPixelsPerInstance, Matrix4x4.identity, item.Key, maxInstanciedMeshCount) == meshIndex);
				Diagnostics.Assert(objectInfosMeshCount == item.Value.Count);
			}
			int meshCount = instanciedMeshHolders.GetObjectInfosMeshCount(meshIndex);
			Diagnostics.Assert(meshCount == item.Value.Count);
			Matrix4x4 inverseTransformation = Matrix4x4.identity;
			List<Matrix4x4> meshInverseTransformationMatrixList = null;
			instanciedMeshHolders.GetMeshInverseTransformation(meshIndex, out inverseTransformation, out meshInverseTransformationMatrixList);
			Diagnostics.Assert(meshInverseTransformationMatrixList != null);
			// Adds one instance per part. The part's full transform, translation included, is
			// combined with the stored inverse for that part. The block receives the origin's
			// image as position, the x and z components of the transformed x axis, and the y
			// component of the transformed y axis.
			for (int j = 0; j < item.Value.Count; j++)
			{
				Matrix4x4 partTransform = item.Value[j].transform;
				Matrix4x4 inverseMeshMatrix = meshInverseTransformationMatrixList[j];
				Matrix4x4 instanceMatrix = rootToWorldMatrix * partTransform * inverseMeshMatrix;
				Vector3 position = instanceMatrix.MultiplyPoint(Vector3.zero);
				Vector3 transformedXAxis = instanceMatrix.MultiplyVector(xAxis);
				Vector3 transformedYAxis = instanceMatrix.MultiplyVector(yAxis);
				InstanciedMeshHelpers.AddInstance(instanciedMeshHolders, instanciedMeshBlock, position, new Vector2(transformedXAxis.x, transformedXAxis.z), transformedYAxis.y, meshIndex);
			}
		}
	}

	/// <summary>
	/// Adds one icon instance per WorldPatch2DViewIcon. inverseOwnerMatrix is the root's
	/// world-to-local matrix, so iconToRootMatrix expresses each icon in root space before
	/// rootToWorldMatrix places it. The scale passed is the length of the transformed x axis; for
	/// example, an icon scaled uniformly by 2 relative to the root, with identity ownerMatrix,
	/// passes 2.
	/// </summary>
	private static void AddIconInInstanciedMeshBlock(WorldPatch worldPatch, Matrix4x4 ownerMatrix, Matrix4x4 inverseOwnerMatrix, Transform parentTransform, WorldPosition worldPosition, WorldPatch2DViewIcon[] worldPatch2DViewIcons, PrimitiveLayerMask layerMask, WorldEntityHelperContent contentHolder)
	{
		AbstractTerrainPatchRenderer renderer = null;
		if (worldPatch != null)
		{
			worldPatch.TryGetPatchRenderer<AbstractTerrainPatchRenderer>(out renderer);
		}
		Diagnostics.Assert(worldPatch != null);
		Diagnostics.Assert(renderer != null);
		DefaultWorldViewTechnique defaultWorldViewTechnique = renderer.WorldViewTechnique as DefaultWorldViewTechnique;
		InstanciedMeshHolders instanciedMeshHolders = defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders;
		InstanciedMeshBlock instanciedMeshBlock = contentHolder.GetOrCreateInstanciedMeshBlock(instanciedMeshHolders, layerMask, InstanciedMeshHelpers.PositionTexCoordWorldScaleTextureScalePixelsPerInstance);
		Vector3 absoluteWorldPosition2D = worldPatch.AbsoluteWorldPosition2D;
		Matrix4x4 rootToWorldMatrix = Matrix4x4.TRS(absoluteWorldPosition2D, Quaternion.identity, Vector3.one) * ownerMatrix;
		Vector3 xAxis = new Vector3(1f, 0f, 0f);
		Vector2 texCoord = Vector2.right;
		for (int i = 0; i < worldPatch2DViewIcons.Length; i++)
		{
			WorldPatch2DViewIcon worldPatch2DViewIcon = worldPatch2DViewIcons[i];
			// Tiling is asserted to be square, so only Tiling.x is passed on.
			Diagnostics.Assert(worldPatch2DViewIcon.Tiling.x == worldPatch2DViewIcon.Tiling.y);
			MeshRenderer meshRenderer = worldPatch2DViewIcon.GetComponent<MeshRenderer>();
			Diagnostics.Assert(meshRenderer != null);
			Diagnostics.Assert(meshRenderer.sharedMaterial.name != string.Empty);
			int meshIndex = WorldPatch2DViewIcon.GetOrCreateMeshIndex(meshRenderer, instanciedMeshHolders);
			Matrix4x4 iconToRootMatrix = inverseOwnerMatrix * worldPatch2DViewIcon.transform.localToWorldMatrix;
			Matrix4x4 iconToWorldMatrix = rootToWorldMatrix * iconToRootMatrix;
			Vector3 position = iconToWorldMatrix.MultiplyPoint(Vector3.zero);
			Vector3 transformedXAxis = iconToWorldMatrix.MultiplyVector(xAxis);
			InstanciedMeshHelpers.AddIconInstance(instanciedMeshHolders, instanciedMeshBlock, position, texCoord, worldPatch2DViewIcon.Offset, transformedXAxis.magnitude, worldPatch2DViewIcon.Tiling.x, meshIndex, 0, 0);
		}
	}

	/// <summary>
	/// Creates a radius-type protection centred on worldPosition and stores it in the content
	/// together with the patch's terrain renderer.
	/// </summary>
	private static void InternalAddCircularProtection(Component component, GameObject gameObject, WorldPosition worldPosition, float radius, WorldEntityHelperContent contentHolder)
	{
		Transform transform = ((!(component != null)) ? gameObject.transform : component.transform);
		FindWorldPatch(transform, out var outWorldPatch, out var _);
		AbstractTerrainPatchRenderer renderer = null;
		if (outWorldPatch != null)
		{
			outWorldPatch.TryGetPatchRenderer<AbstractTerrainPatchRenderer>(out renderer);
		}
		Diagnostics.Assert(outWorldPatch != null);
		Diagnostics.Assert(renderer != null);
		AbstractTerrainPatchRenderer.Protection protection = new AbstractTerrainPatchRenderer.Protection(worldPosition, AbstractTerrainPatchRenderer.Protection.ProtectionTypes.Radius, radius);
		contentHolder.AddProtection(protection, renderer);
	}

	/// <summary>
	/// Only the row and column of worldPosition are passed on; the content keeps one winter
	/// position.
	/// </summary>
	private static void InternalAddWinterProtection(Component component, GameObject gameObject, WorldPosition worldPosition, WorldEntityHelperContent contentHolder)
	{
		Transform transform = ((!(component != null)) ? gameObject.transform : component.transform);
		FindWorldPatch(transform, out var outWorldPatch, out var _);
		AbstractTerrainPatchRenderer renderer = null;
		if (outWorldPatch != null)
		{
			outWorldPatch.TryGetPatchRenderer<AbstractTerrainPatchRenderer>(out renderer);
		}
		Diagnostics.Assert(outWorldPatch != null);
		Diagnostics.Assert(renderer != null);
		contentHolder.AddWinterProtection(worldPosition.Row, worldPosition.Column, renderer);
	}

	/// <summary>
	/// Runs before anything else in each pipeline, so whatever StartWithTransformation applies is
	/// in place before the hierarchy is collected and matrices are read.
	/// </summary>
	private static void CallStartWithTransformationIFN(Component component, GameObject gameObject, WorldPosition worldPosition)
	{
		GameObject targetGameObject = ((!(gameObject != null)) ? component.gameObject : gameObject);
		StartWithTransformation startWithTransformation = targetGameObject.GetComponent<StartWithTransformation>();
		if (startWithTransformation != null)
		{
			startWithTransformation.ApplyTransformation(worldPosition);
		}
	}
}
