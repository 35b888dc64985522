/*
 * Shows the equipment slots of a unit design in a set of GUI tables and a 3D preview of the unit
 * in a separate viewport, and turns double-clicks and drags into item changes. Bind stores the
 * design and unit, and RefreshContent then sorts the design's slot indices into tables, fills them
 * through RefreshEquipmentSlot, rebuilds the flat allSlots list and calls UpdateViewport. Drag and
 * double-click callbacks search allSlots by slot type or screen position and pass every change
 * through OnItemChange, which raises the ItemChange event instead of editing the design itself.
 * OnLoad must run before the preview can be built, and OnLoadGame must run before RefreshContent,
 * since together they supply the item database, the view services and the slot lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.View;
using UnityEngine;

public class UnitEquipmentPanel : GuiPanel
{
	/// <summary>
	/// Tilt in degrees about the X axis, applied only to seafaring units in UpdateViewport.
	/// </summary>
	public float NavalWaterRotationAngle = -25f;

	public AgeTransform TitleGroup;

	public AgeTransform[] EquipmentSlotTables;

	public Transform EquipmentSlotPrefab;

	public GameObject DragReceiver;

	public AgeTransform UnitViewport;

	public GameObject UnitViewportBackground;

	public GameObject ShipViewportBackground;

	public AgePrimitiveImage ViewportForeground;

	/// <summary>
	/// One list of slot indices per entry of EquipmentSlotTables, with matching positions; created
	/// in OnLoadGame and refilled on each RefreshContent.
	/// </summary>
	private List<int>[] slotLists;

	/// <summary>
	/// Every slot widget from every table, in table order, rebuilt on each RefreshContent; the drag
	/// and auto-assign callbacks search this list.
	/// </summary>
	private List<EquipmentGuiSlot> allSlots;

	private Empire empire;

	private IDatabase<ItemDefinition> itemDefinitionDatabase;

	private IWorldEntityMappingService worldEntityMappingService;

	private IViewService viewService;

	private WorldView worldView;

	private GameObject unitGameObject;

	private WorldPawn worldPawn;

	/// <summary>
	/// Parent object for the instantiated backdrops; drag rotation is applied to it and then copied
	/// onto the unit model.
	/// </summary>
	private GameObject unitBackground;

	/// <summary>
	/// Index 0 holds the land backdrop and index 1 the ship backdrop; UpdateViewport activates one
	/// of them.
	/// </summary>
	private GameObject[] unitBackgrounds = new GameObject[2];

	/// <summary>
	/// The unit that is rendered in the viewport and read for slot count properties; while it is
	/// null the viewport camera stays off.
	/// </summary>
	private Unit temporaryUnit;

	/// <summary>
	/// Set by the "readonly" show parameter; RefreshEquipmentSlot disables every slot widget while
	/// it is true.
	/// </summary>
	private bool readOnly;

	/// <summary>
	/// Cached in OnLoad so that each refresh passes the same delegate to RefreshChildrenIList.
	/// </summary>
	private AgeTransform.RefreshTableItem<int> refreshEquipmentSlotDelegate;

	public event EventHandler<ItemChangeEventArgs> ItemChange;

	public UnitDesign UnitDesign { get; private set; }

	public string ViewPortLayer { get; set; }

	public AgeTransform AgeTransform
	{
		get
		{
			AgeTransform component = GetComponent<AgeTransform>();
			Diagnostics.Assert(component != null, "The UnitEquipmentPanel does not contain a AgeTransform component");
			return component;
		}
	}

	public void Bind(UnitDesign unitDesign, Unit unit)
	{
		// Releasing the previous binding also runs UpdateViewport, which destroys the old preview
		// model. Bind itself draws nothing; the panel updates on the next RefreshContent or
		// OnShow.
		if (this.UnitDesign != null || temporaryUnit != null)
		{
			Unbind();
		}
		this.UnitDesign = unitDesign;
		temporaryUnit = unit;
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		if (this.UnitDesign == null)
		{
			return;
		}
		UnitEquipmentSet unitEquipmentSet = this.UnitDesign.UnitEquipmentSet;
		// Caps how many empty accessory slots are listed; filled accessory slots are not limited
		// by it.
		float accessoriesSlotCount = temporaryUnit.GetPropertyValue(SimulationProperties.AccessoriesSlotCount);
		if (unitEquipmentSet.Slots != null)
		{
			// Both lists are rebuilt from scratch, so no slot indices from an earlier design are
			// left over.
			for (int i = 0; i < EquipmentSlotTables.Length; i++)
			{
				slotLists[i].Clear();
			}
			allSlots.Clear();
			for (int slotIndex = 0; slotIndex < unitEquipmentSet.Slots.Length; slotIndex++)
			{
				int tableIndex = 0;
				GuiElement element;
				if (base.GuiService.GuiPanelHelper.TryGetGuiElement(unitEquipmentSet.Slots[slotIndex].SlotType, out element) && element is ExtendedGuiElement extendedGuiElement)
				{
					// Subtracting 48, the character code of '0', turns a leading digit into a
					// table index; for example, the symbol "1..." selects table 1. Slot types
					// without such an element go to table 0.
					tableIndex = extendedGuiElement.SymbolString[0] - 48;
				}
				// The count checks every entry already in the table, not only accessories. With
				// accessoriesSlotCount 2 and two entries already in the table, each further empty
				// accessory slot is skipped.
				if (unitEquipmentSet.Slots[slotIndex].SlotType == UnitEquipmentSet.AccessoryType && StaticString.IsNullOrEmpty(unitEquipmentSet.Slots[slotIndex].ItemName) && slotLists[tableIndex].Count >= accessoriesSlotCount)
				{
					continue;
				}
				slotLists[tableIndex].Add(slotIndex);
			}
			for (int j = 0; j < EquipmentSlotTables.Length; j++)
			{
				// Tables anchored at 50 percent from the top are centred vertically and the others
				// horizontally. The size is reset to zero so that ArrangeChildren can regrow it
				// from the current children before the half-size offset is applied.
				if (EquipmentSlotTables[j].PercentTop == 50f)
				{
					EquipmentSlotTables[j].Height = 0f;
				}
				else
				{
					EquipmentSlotTables[j].Width = 0f;
				}
				EquipmentSlotTables[j].ReserveChildren(slotLists[j].Count, EquipmentSlotPrefab, "Item");
				EquipmentSlotTables[j].RefreshChildrenIList(slotLists[j], refreshEquipmentSlotDelegate);
				EquipmentSlotTables[j].Sort();
				EquipmentSlotTables[j].ArrangeChildren();
				if (EquipmentSlotTables[j].PercentTop == 50f)
				{
					// For example, a height of 200 after arranging gives an offset of -100, which
					// centres the column on its anchor.
					EquipmentSlotTables[j].PixelOffsetTop = -0.5f * EquipmentSlotTables[j].Height;
				}
				else
				{
					EquipmentSlotTables[j].PixelOffsetLeft = -0.5f * EquipmentSlotTables[j].Width;
				}
				// Collects the slot widgets in table order so that allSlots indices match the
				// order of the visible tables.
				List<EquipmentGuiSlot> children = EquipmentSlotTables[j].GetChildren<EquipmentGuiSlot>(true);
				for (int k = 0; k < children.Count; k++)
				{
					allSlots.Add(children[k]);
				}
			}
		}
		else
		{
			Diagnostics.Log("Unit design " + this.UnitDesign.Name + " has no equipement slots");
		}
		// The preview is rebuilt even when the design has no slots.
		UpdateViewport();
	}

	public void Unbind()
	{
		this.UnitDesign = null;
		temporaryUnit = null;
		UpdateViewport();
	}

	public void CancelDrag()
	{
		// Undoes the highlight and disabling that a drag start applied, so every slot can be
		// clicked again.
		for (int i = 0; i < allSlots.Count; i++)
		{
			allSlots[i].DropHighlight.Visible = false;
			allSlots[i].AgeTransform.Enable = true;
		}
	}

	protected override IEnumerator OnHide(bool instant)
	{
		// The viewport and backdrop are hidden first; UpdateViewport then switches the camera
		// according to whether a unit is still bound.
		UnitViewport.Visible = false;
		if (unitBackground != null)
		{
			unitBackground.SetActive(value: false);
		}
		UpdateViewport();
		yield return base.OnHide(instant);
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		// Reset on every show, so the read-only mode lasts only while that show call asks for it.
		readOnly = false;
		if (parameters.Length > 0)
		{
			string text = parameters[0] as string;
			if (text != null && text == "readonly")
			{
				readOnly = true;
			}
		}
		// Refreshing before the viewport becomes visible means the slots and model already match
		// the bound design when it appears.
		RefreshContent();
		UnitViewport.Visible = true;
		AgePrimitiveViewport component = UnitViewport.GetComponent<AgePrimitiveViewport>();
		component.OnVisible(true);
		if (unitBackground != null)
		{
			unitBackground.SetActive(value: true);
		}
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		// One list is created for each slot table, which RefreshContent requires. This runs per
		// game, unlike the service lookups in OnLoad.
		slotLists = new List<int>[EquipmentSlotTables.Length];
		for (int i = 0; i < EquipmentSlotTables.Length; i++)
		{
			slotLists[i] = new List<int>();
		}
		allSlots = new List<EquipmentGuiSlot>();
		IPlayerControllerRepositoryService service = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
		empire = service.ActivePlayerController.Empire as Empire;
	}

	protected override void OnUnloadGame(IGame game)
	{
		// Unbind goes first so that the preview model is destroyed while the viewport is still
		// intact; the slot lists are then cleared and released.
		Unbind();
		empire = null;
		allSlots.Clear();
		allSlots = null;
		for (int i = 0; i < EquipmentSlotTables.Length; i++)
		{
			EquipmentSlotTables[i].DestroyAllChildren();
			slotLists[i].Clear();
			slotLists[i] = null;
		}
		slotLists = null;
		base.OnUnloadGame(game);
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		refreshEquipmentSlotDelegate = RefreshEquipmentSlot;
		itemDefinitionDatabase = Databases.GetDatabase<ItemDefinition>();
		Diagnostics.Assert(itemDefinitionDatabase != null);
		viewService = Services.GetService<IViewService>();
		Diagnostics.Assert(viewService != null);
		worldView = (viewService.FindByType(typeof(WorldView)) as WorldView);
		if (worldView == null)
		{
			Diagnostics.LogError("Unable to retrieve the worl view.");
		}
		else
		{
			// worldEntityMappingService is taken from the active view technique and follows its
			// changes; without it, UpdateViewport cannot instantiate models.
			worldView.WorldViewTechniqueChange += WorldView_WorldViewTechniqueChanged;
			if (worldView.CurrentWorldViewTechnique != null)
			{
				WorldViewTechniqueChange(worldView.CurrentWorldViewTechnique);
			}
		}
		AgeControlMouseCaptureArea mouseCaptureArea = UnitViewport.GetComponent<AgeControlMouseCaptureArea>();
		if (mouseCaptureArea != null)
		{
			// The mouse capture area calls this method by name on this panel's object, which is
			// how viewport drags reach OnViewportDragMoved.
			mouseCaptureArea.OnDragMovedMethod = "OnViewportDragMoved";
			mouseCaptureArea.OnDragMovedObject = base.gameObject;
		}
		unitBackground = new GameObject("UnitBackground");
		if (UnitViewportBackground != null)
		{
			unitBackgrounds[0] = UnityEngine.Object.Instantiate(UnitViewportBackground);
			unitBackgrounds[0].transform.parent = unitBackground.transform;
		}
		if (ShipViewportBackground != null)
		{
			unitBackgrounds[1] = UnityEngine.Object.Instantiate(ShipViewportBackground);
			unitBackgrounds[1].transform.parent = unitBackground.transform;
		}
		if (unitBackground != null)
		{
			unitBackground.transform.parent = UnitViewport.transform;
			// The backdrop faces back along -Z, toward a camera that looks down +Z at the model.
			unitBackground.transform.forward = -Vector3.forward;
			unitBackground.SetLayerRecursively(ViewPortLayer);
			Water[] componentsInChildren = unitBackground.GetComponentsInChildren<Water>(true);
			int waterCount = ((componentsInChildren != null) ? componentsInChildren.Length : 0);
			int viewportLayer = LayerMask.NameToLayer(ViewPortLayer);
			Diagnostics.Assert(viewportLayer >= 0);
			for (int i = 0; i < waterCount; i++)
			{
				Water water = componentsInChildren[i];
				// The reflection and refraction masks are limited to the viewport layer alone; for
				// example, layer 9 gives the mask 1 << 9 = 512. The water then mirrors only the
				// preview and not the world.
				water.m_ReflectLayers = 1 << viewportLayer;
				water.m_RefractLayers = 1 << viewportLayer;
			}
		}
		AgePrimitiveViewport viewport = UnitViewport.GetComponent<AgePrimitiveViewport>();
		// The preview camera draws only the viewport layer, and every model and backdrop is moved
		// onto that layer.
		viewport.ViewportCamera.cullingMask = 1 << LayerMask.NameToLayer(ViewPortLayer);
		ViewportForeground.Image = AgeManager.Instance.FindDynamicTexture("GUI/DynamicBitmaps/Backdrop/UnitViewportMask", _keepReferenceOnTexture: false);
	}

	protected override void OnUnload()
	{
		if (ViewportForeground.Image != null)
		{
			// The texture is released by name, matching the lookup made through FindDynamicTexture
			// in OnLoad.
			AgeManager.Instance.ReleaseDynamicTexture(ViewportForeground.Image.name);
			ViewportForeground.Image = null;
		}
		itemDefinitionDatabase = null;
		if (worldView != null)
		{
			// The mapping service reference is dropped before the handler is unsubscribed, so no
			// stale service from the old technique stays behind.
			WorldViewTechniqueChange(null);
			worldView.WorldViewTechniqueChange -= WorldView_WorldViewTechniqueChanged;
			worldView = null;
			viewService = null;
		}
		refreshEquipmentSlotDelegate = null;
		base.OnUnload();
	}

	private void OnAutoAssignItem(ItemDefinition itemDefinition)
	{
		// Walks the item's slot types in order and, for each one, looks through every slot. It
		// remembers the first slot of a matching type and stops both loops at the first matching
		// empty slot, by pushing j and i to their bounds. For example, with slot types [MainHand,
		// OffHand] where both MainHand slots are full and the OffHand slot is empty, the item goes
		// into OffHand. If that slot were full too, the item would go into the first MainHand
		// slot, replacing its item.
		int firstMatchingSlotIndex = -1;
		int emptySlotIndex = -1;
		for (int i = 0; i < itemDefinition.Slots.Length; i++)
		{
			for (int j = 0; j < allSlots.Count; j++)
			{
				UnitEquipmentSet.Slot equipementSlot = allSlots[j].EquipementSlot;
				if (equipementSlot.SlotType == itemDefinition.Slots[i].SlotType)
				{
					if (firstMatchingSlotIndex < 0)
					{
						firstMatchingSlotIndex = j;
					}
					equipementSlot = allSlots[j].EquipementSlot;
					if (equipementSlot.ItemName == string.Empty)
					{
						emptySlotIndex = j;
						j = allSlots.Count;
						i = itemDefinition.Slots.Length;
					}
				}
			}
		}
		if (emptySlotIndex >= 0)
		{
			OnItemChange(itemDefinition, allSlots[emptySlotIndex].EquipementSlot.Name, allSlots[emptySlotIndex].EquipementSlot.SlotType);
		}
		else if (firstMatchingSlotIndex >= 0)
		{
			OnItemChange(itemDefinition, allSlots[firstMatchingSlotIndex].EquipementSlot.Name, allSlots[firstMatchingSlotIndex].EquipementSlot.SlotType);
		}
	}

	private void OnAutoUnassignCB(GameObject obj)
	{
		// The button's double-click data holds the name of the slot to clear. Every slot with that
		// name is emptied.
		string onDoubleClickData = obj.GetComponent<AgeControlButton>().OnDoubleClickData;
		for (int i = 0; i < allSlots.Count; i++)
		{
			UnitEquipmentSet.Slot equipementSlot = allSlots[i].EquipementSlot;
			if (equipementSlot.Name == onDoubleClickData)
			{
				OnItemChange(null, allSlots[i].EquipementSlot.Name, allSlots[i].EquipementSlot.SlotType);
			}
		}
	}

	private void OnEquipmentDragStartedCB(GameObject obj)
	{
		EquipmentGuiSlot component = obj.GetComponent<EquipmentGuiSlot>();
		if (component != null)
		{
			UnitEquipmentSet.Slot equipementSlot = component.EquipementSlot;
			// Only a filled slot starts an item drag; an empty one falls through and resets the
			// widget's interaction state.
			if (!string.IsNullOrEmpty(equipementSlot.ItemName))
			{
				ImageDragPanel guiPanel = base.GuiService.GetGuiPanel<ImageDragPanel>();
				UnitEquipmentSet.Slot draggedSlot = component.EquipementSlot;
				// The stored item name may have extra parts joined by ItemSeparators; only the
				// first part is used as the database key.
				ItemDefinition itemDefinition = itemDefinitionDatabase.GetValue(draggedSlot.ItemName.ToString().Split(DepartmentOfDefense.ItemSeparators)[0]);
				if (itemDefinition == null)
				{
					return;
				}
				guiPanel.Show(itemDefinition);
				AgeTransform dragPanelTransform = guiPanel.GetComponent<AgeTransform>();
				// Centres the drag image on the cursor.
				dragPanelTransform.X = AgeManager.Instance.Cursor.x - 0.5f * dragPanelTransform.Width;
				dragPanelTransform.Y = AgeManager.Instance.Cursor.y - 0.5f * dragPanelTransform.Height;
				if (DragReceiver != null)
				{
					DragReceiver.SendMessage("OnEquipmentDragStartedCB");
				}
				for (int i = 0; i < itemDefinition.Slots.Length; i++)
				{
					for (int j = 0; j < allSlots.Count; j++)
					{
						UnitEquipmentSet.Slot candidateSlot = allSlots[j].EquipementSlot;
						// The first pass enables only slots of the item's first slot type, and it
						// disables all the others. Each later pass keeps the slots that earlier
						// passes enabled, so the result is the union of the item's slot types.
						// Slots outside that union cannot receive the drop.
						bool fitsItem = candidateSlot.SlotType == itemDefinition.Slots[i].SlotType || (i > 0 && allSlots[j].AgeTransform.Enable);
						allSlots[j].DropHighlight.Visible = fitsItem;
						allSlots[j].AgeTransform.Enable = fitsItem;
					}
				}
				// The item is taken out of its slot as soon as the drag starts. A drop on a valid
				// slot puts it back through OnEquipmentDragCompletedCB.
				OnItemChange(null, component.EquipementSlot.Name, component.EquipementSlot.SlotType);
				return;
			}
		}
		obj.SendMessage("OnResetInteraction", SendMessageOptions.DontRequireReceiver);
	}

	private void OnEquipmentDragCompletedCB(GameObject obj)
	{
		if (DragReceiver != null)
		{
			DragReceiver.SendMessage("OnEquipmentDragCompletedCB");
		}
		Rect rect = default(Rect);
		for (int i = 0; i < allSlots.Count; i++)
		{
			allSlots[i].AgeTransform.ComputeGlobalPosition(out rect);
			// A drop counts only on a slot under the cursor that the drag start left enabled. Any
			// other drop leaves the item removed.
			if (rect.Contains(AgeManager.Instance.Cursor) && allSlots[i].AgeTransform.Enable)
			{
				ImageDragPanel guiPanel = base.GuiService.GetGuiPanel<ImageDragPanel>();
				if (guiPanel.DraggedObject is ItemDefinition item)
				{
					OnItemChange(item, allSlots[i].EquipementSlot.Name, allSlots[i].EquipementSlot.SlotType);
				}
			}
			// Each slot is reset whether or not it took the drop, so the highlighting of the drag
			// is cleared everywhere.
			allSlots[i].DropHighlight.Visible = false;
			allSlots[i].AgeTransform.Enable = true;
		}
		RefreshContent();
		base.GuiService.GetGuiPanel<ImageDragPanel>().Hide(instant: true);
	}

	private void OnForgeDragStartedCB(ItemDefinition item)
	{
		// Everything is disabled first, so only slots whose type matches one of the forge item's
		// slot types can take the drop.
		for (int i = 0; i < allSlots.Count; i++)
		{
			allSlots[i].DropHighlight.Visible = false;
			allSlots[i].AgeTransform.Enable = false;
		}
		for (int j = 0; j < item.Slots.Length; j++)
		{
			for (int k = 0; k < allSlots.Count; k++)
			{
				if (allSlots[k].EquipementSlot.SlotType == item.Slots[j].SlotType)
				{
					allSlots[k].DropHighlight.Visible = true;
					allSlots[k].AgeTransform.Enable = true;
				}
			}
		}
	}

	private void OnForgeDragCompletedCB()
	{
		Rect rect = default(Rect);
		for (int i = 0; i < allSlots.Count; i++)
		{
			allSlots[i].AgeTransform.ComputeGlobalPosition(out rect);
			if (rect.Contains(AgeManager.Instance.Cursor) && allSlots[i].AgeTransform.Enable)
			{
				ImageDragPanel guiPanel = base.GuiService.GetGuiPanel<ImageDragPanel>();
				if (guiPanel.DraggedObject is ItemDefinition item)
				{
					OnItemChange(item, allSlots[i].EquipementSlot.Name, allSlots[i].EquipementSlot.SlotType);
				}
			}
			allSlots[i].DropHighlight.Visible = false;
			allSlots[i].AgeTransform.Enable = true;
		}
		// Unlike the equipment drag, this does not signal DragReceiver or hide the drag panel.
		RefreshContent();
	}

	private void OnViewportDragMoved(Vector2 offset)
	{
		if (unitBackground != null)
		{
			// A horizontal drag of dx pixels turns the backdrop by -dx degrees about the world up
			// axis. The model copies that rotation so both stay aligned.
			unitBackground.transform.Rotate(Vector3.up, 0f - offset.x);
			if (unitGameObject != null)
			{
				unitGameObject.transform.rotation = unitBackground.transform.rotation;
			}
		}
		else
		{
			unitGameObject.transform.Rotate(Vector3.up, 0f - offset.x);
		}
	}

	private void RefreshEquipmentSlot(AgeTransform tableitem, int slotIndex, int index)
	{
		EquipmentGuiSlot component = tableitem.GetComponent<EquipmentGuiSlot>();
		// Each slot widget is named after its slot index, with the slot type's symbol string in
		// front when the GUI has one, for example the symbol followed by 3.
		component.name = slotIndex.ToString();
		if (base.GuiService.GuiPanelHelper.TryGetGuiElement(UnitDesign.UnitEquipmentSet.Slots[slotIndex].SlotType, out var element) && element is ExtendedGuiElement extendedGuiElement)
		{
			component.name = extendedGuiElement.SymbolString + slotIndex;
		}
		component.RefreshContent(empire, UnitDesign.UnitEquipmentSet, slotIndex, base.gameObject);
		// In read-only mode the widgets are shown but cannot be interacted with.
		component.AgeTransform.Enable = !readOnly;
	}

	private void UpdateViewport()
	{
		AgePrimitiveViewport viewport = UnitViewport.GetComponent<AgePrimitiveViewport>();
		// The preview camera runs only while a unit is bound.
		viewport.ViewportCamera.enabled = temporaryUnit != null;
		Quaternion localRotation = Quaternion.identity;
		bool isSeafaring = UnitDesign != null && UnitDesign.UnitBodyDefinition != null && UnitDesign.UnitBodyDefinition.Tags.Contains(DownloadableContent16.TagSeafaring);
		if (isSeafaring)
		{
			float angle = NavalWaterRotationAngle;
			Quaternion quaternion = Quaternion.AngleAxis(angle, new Vector3(1f, 0f, 0f));
			// Seafaring bodies are first turned 120 degrees about Y and then tilted by
			// NavalWaterRotationAngle about X. All other bodies are turned 180 degrees to face the
			// camera.
			localRotation = quaternion * Quaternion.AngleAxis(120f, Vector3.up);
		}
		else
		{
			localRotation = Quaternion.AngleAxis(180f, Vector3.up);
		}
		if (unitBackground != null && unitBackgrounds != null)
		{
			unitBackgrounds[0].SetActive(value: false);
			unitBackgrounds[1].SetActive(value: false);
		}
		if (unitGameObject != null)
		{
			// The current rotation of the previous model replaces the default pose chosen above,
			// so a rotation the user dragged in survives a refresh.
			localRotation = unitGameObject.transform.localRotation;
			UnityEngine.Object.Destroy(unitGameObject);
			unitGameObject = null;
			worldPawn = null;
		}
		if (temporaryUnit != null)
		{
			InterpreterContext interpreterContext = new InterpreterContext(temporaryUnit.SimulationObject);
			interpreterContext.Register("BodyDefinitionName", temporaryUnit.UnitDesign.UnitBodyDefinitionReference.Name);
			unitGameObject = worldEntityMappingService.Instantiate(temporaryUnit, "WorldPawn", interpreterContext);
			if (unitGameObject != null)
			{
				worldPawn = unitGameObject.GetComponent<WorldPawn>();
				if (worldPawn == null)
				{
					worldPawn = unitGameObject.AddComponent<WorldPawn>();
				}
				WorldPawnInterfaceConstraint interfaceConstraint = unitGameObject.GetComponent<WorldPawnInterfaceConstraint>();
				// The camera's field of view is converted from degrees to radians and halved. The
				// camera distance below grows in proportion to the model's SelectorFXHeight, so
				// larger units are placed further away.
				float halfFieldOfView = 0.017453292f * viewport.ViewportCamera.fieldOfView / 2f;
				float selectorFXHeight = interfaceConstraint.SelectorFXHeight;
				float cameraDistance = 1.2f * selectorFXHeight * 0.5f / Mathf.Atan(halfFieldOfView);
				unitGameObject.transform.parent = UnitViewport.transform;
				unitGameObject.transform.localRotation = localRotation;
				// Land units are lowered by half their selector height and seafaring units by a
				// quarter, with the model pushed forward to the computed distance.
				unitGameObject.transform.localPosition = new Vector3(0f, (!isSeafaring) ? ((0f - selectorFXHeight) * 0.5f) : ((0f - selectorFXHeight) * 0.25f), cameraDistance);
				unitGameObject.SetLayerRecursively(ViewPortLayer);
				// The pawn is set up asynchronously with the services of the current view
				// technique, which must be non-null at this point.
				UnityCoroutine.StartCoroutine(this, worldPawn.Ignite(temporaryUnit, 0, true, worldView.CurrentWorldViewTechnique.Services), null);
				if (unitBackground != null)
				{
					unitBackground.transform.localRotation = localRotation;
					unitBackground.transform.localPosition = unitGameObject.transform.localPosition;
				}
			}
			if (temporaryUnit != null && temporaryUnit.UnitDesign != null && temporaryUnit.UnitDesign.UnitEquipmentSet != null && temporaryUnit.UnitDesign.UnitEquipmentSet.Slots != null)
			{
				// Only the first accessory whose item is in the pet sub-category adds a second
				// model; the loop ends after the first pet, or when a pet fails to instantiate.
				UnitEquipmentSet.Slot[] accessorySlots = temporaryUnit.UnitDesign.UnitEquipmentSet.Slots.Where((UnitEquipmentSet.Slot slot) => slot.SlotType == UnitEquipmentSet.AccessoryType).ToArray();
				for (int i = 0; i < accessorySlots.Length; i++)
				{
					string itemName = accessorySlots[i].ItemName.ToString().Split(DepartmentOfDefense.ItemSeparators)[0];
					ItemDefinition itemDefinition = itemDefinitionDatabase.GetValue(itemName);
					if (itemDefinition == null || itemDefinition.SubCategory.ToString() != "SubCategoryPet")
					{
						continue;
					}
					interpreterContext.Register("ItemName", itemName);
					GameObject petGameObject = worldEntityMappingService.Instantiate("Item.Pet", null, interpreterContext);
					if (!(petGameObject != null))
					{
						break;
					}
					petGameObject.SetLayerRecursively(ViewPortLayer);
					// The pivot takes the unit's place in the viewport, at the unit's position and
					// rotation. Both models then sit under it side by side.
					GameObject pivot = new GameObject("_pivot");
					pivot.transform.rotation = Quaternion.identity;
					pivot.transform.position = Vector3.zero;
					pivot.transform.parent = UnitViewport.transform;
					pivot.transform.localRotation = unitGameObject.transform.localRotation;
					pivot.transform.localPosition = unitGameObject.transform.localPosition;
					float unitHalfWidth = 0f;
					Renderer unitRenderer = unitGameObject.GetComponentInChildren<Renderer>();
					if (unitRenderer != null)
					{
						if (unitRenderer is SkinnedMeshRenderer unitSkinnedMeshRenderer)
						{
							unitHalfWidth = unitSkinnedMeshRenderer.sharedMesh.bounds.size.x * 0.5f;
						}
						else if (unitRenderer is MeshRenderer)
						{
							MeshFilter unitMeshFilter = unitGameObject.GetComponentInChildren<MeshFilter>();
							unitHalfWidth = unitMeshFilter.mesh.bounds.size.x * 0.5f;
						}
					}
					float petHalfWidth = 0f;
					Renderer petRenderer = petGameObject.GetComponentInChildren<Renderer>();
					if (petRenderer != null)
					{
						if (petRenderer is SkinnedMeshRenderer petSkinnedMeshRenderer)
						{
							petHalfWidth = petSkinnedMeshRenderer.sharedMesh.bounds.size.x * 0.5f;
						}
						else if (petRenderer is MeshRenderer)
						{
							MeshFilter petMeshFilter = petGameObject.GetComponentInChildren<MeshFilter>();
							petHalfWidth = petMeshFilter.mesh.bounds.size.x * 0.5f;
						}
					}
					unitGameObject.transform.parent = pivot.transform;
					unitGameObject.transform.localRotation = Quaternion.identity;
					// Each model is offset by the other one's half-width times 1.125, so they
					// stand apart with a small gap. For example, a pet 2 wide moves a unit of
					// scale 1 left by 1.125.
					unitGameObject.transform.localPosition = -Vector3.right * unitGameObject.transform.localScale.x * petHalfWidth * 1.125f;
					petGameObject.transform.parent = pivot.transform;
					petGameObject.transform.localRotation = Quaternion.identity;
					petGameObject.transform.localPosition = Vector3.right * petGameObject.transform.localScale.x * unitHalfWidth * 1.125f;
					// From here the pivot stands in for the model, so the next UpdateViewport
					// destroys the pivot with both models and reads the pivot's rotation.
					// worldPawn still refers to the unit's own pawn.
					unitGameObject = pivot;
					WorldPawn petPawn = petGameObject.GetComponent<WorldPawn>();
					if (petPawn != null)
					{
						UnityCoroutine.StartCoroutine(this, petPawn.Ignite(temporaryUnit, 0, true, worldView.CurrentWorldViewTechnique.Services), null);
					}
					break;
				}
			}
		}
		if (unitBackground != null && unitBackgrounds != null)
		{
			// The ship backdrop is shown for seafaring bodies and the land backdrop for all
			// others.
			unitBackgrounds[((!isSeafaring) ? 0 : 1)].SetActive(value: true);
		}
	}

	private void WorldView_WorldViewTechniqueChanged(object sender, WorldViewTechniqueChangeEventArgs e)
	{
		// The mapping service is dropped as soon as a technique starts releasing, not only after
		// it has finished.
		if (e.Action == WorldViewTechniqueChangeAction.Released || e.Action == WorldViewTechniqueChangeAction.Releasing)
		{
			WorldViewTechniqueChange(null);
		}
		else
		{
			WorldViewTechniqueChange(e.WorldViewTechnique);
		}
	}

	private void WorldViewTechniqueChange(WorldViewTechnique worldViewTechnique)
	{
		if (worldViewTechnique == null)
		{
			worldEntityMappingService = null;
			return;
		}
		worldEntityMappingService = worldViewTechnique.Services.GetService<IWorldEntityMappingService>();
		Diagnostics.Assert(worldEntityMappingService != null);
	}

	private bool OnItemChange(ItemDefinition item, StaticString slotName, StaticString slotType)
	{
		bool result = true;
		// An item whose only slot type is main hand is refused for an off-hand slot unless the
		// design has the ReadonlyDualWield ability. When that happens the event is not raised.
		if (item != null && item.Slots[0].SlotType == UnitEquipmentSet.Slot.MainHand && item.Slots[0].SlotTypes.Length == 1 && slotType == UnitEquipmentSet.Slot.OffHand && !UnitDesign.CheckUnitAbility(UnitAbility.ReadonlyDualWield))
		{
			result = false;
		}
		if (this.ItemChange != null && result)
		{
			if (item == null)
			{
				// A null item means the slot is being emptied, and subscribers receive an empty
				// item name.
				this.ItemChange(this, new ItemChangeEventArgs(StaticString.Empty, slotName, slotType));
			}
			else
			{
				this.ItemChange(this, new ItemChangeEventArgs(item.Name, slotName, slotType));
			}
		}
		if (worldPawn != null)
		{
			// The preview pawn returns to its rest pose whether or not the change was accepted.
			// The method returns true in every case.
			worldPawn.ResetBodyStance();
		}
		return true;
	}
}
