/*
 * Hosts a modal editor for a unit's equipment. When shown with a UnitBodyDefinition, a UnitDesign
 * or a Unit, it builds an editable design and a temporary unit under a private garrison object,
 * then hands both to child panels for resources, forge, equipment and stats. Edits arrive through
 * the equipment panel's ItemChange event, which rewrites slot item names on the editable design
 * and reapplies equipment to the temporary unit. OnLoad creates the child panels, Bind creates the
 * garrison and fetches the department of defense, and OnShow then needs both to build the proxies.
 * Hiding, resetting and unloading tear the proxies down through DestroyProxies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Path;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class UnitInspectionModalPanel : GuiPlayerControllerModalPanel
{
	public bool CreateMode { set; get; }

	public AgeTransform UnitEquipmentFrame;

	public AgeTransform ApplyButton;

	public AgeTransform ResetButton;

	public AgeTransform AutoButton;

	public AgeTransform DockingPanel;

	public Transform EquipmentResourcesPanelPrefab;

	public Transform ForgePanelPrefab;

	public Transform UnitEquipmentPanelPrefab;

	public Transform UnitStatsPanelPrefab;

	/// <summary>
	/// Child panels, created in OnLoad and unloaded and destroyed in OnUnload.
	/// </summary>
	protected EquipmentResourcesPanel equipmentResourcesPanel;

	protected ForgePanel forgePanel;

	protected UnitEquipmentPanel unitEquipmentPanel;

	protected UnitStatsPanel unitStatsPanel;

	/// <summary>
	/// Parent simulation object for temporaryUnit; it lives from the first Bind until OnUnload
	/// disposes it.
	/// </summary>
	protected SimulationObjectWrapper temporaryGarrison;

	/// <summary>
	/// Preview unit that equipment changes are applied to; rebuilt by CreateProxies and disposed by
	/// DestroyProxies.
	/// </summary>
	protected Unit temporaryUnit;

	/// <summary>
	/// Set only when the second Show parameter is the string "readonly"; it disables the forge
	/// panel and is passed on to the equipment panel.
	/// </summary>
	protected bool readOnly;

	/// <summary>
	/// Generated once per loaded game in OnLoadGame and given to every temporary unit this panel
	/// creates.
	/// </summary>
	private GameEntityGUID temporaryGuid;

	private DepartmentOfDefense departmentOfDefense;

	/// <summary>
	/// These three are set from the first Show parameter by type test, so the ones that don't match
	/// stay null; CreateProxies and OnResetCB rebuild from whichever is set.
	/// </summary>
	private UnitBodyDefinition unitBodyDefinition;

	private UnitDesign unitDesignPatern;

	private Unit unit;

	private IDatabase<ItemDefinition> itemDefinitionDatabase;

	/// <summary>
	/// Working copy that the child panels edit: a new design for a body, a clone for a design, or
	/// the cloned unit's own design for a unit.
	/// </summary>
	public UnitDesign EditableUnitDesign { private set; get; }

	/// <summary>
	/// Set on every accepted item change and cleared by a reset.
	/// </summary>
	public bool DesignAltered { get; set; }

	/// <summary>
	/// Mirrors PlayerController.CanSendOrders, read in OnShow and updated on game client state
	/// changes.
	/// </summary>
	protected bool interactionsAllowed = true;

	/// <summary>
	/// The setter moves the GameClientStateChange subscription to the new service, so assigning
	/// null in OnUnloadGame unsubscribes.
	/// </summary>
	private IEndTurnService EndTurnService
	{
		get
		{
			return this.endTurnService;
		}
		set
		{
			if (this.endTurnService != null)
			{
				this.endTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
			}
			this.endTurnService = value;
			if (this.endTurnService != null)
			{
				this.endTurnService.GameClientStateChange += this.EndTurnService_GameClientStateChange;
			}
		}
	}

	private IEndTurnService endTurnService;

	/// <summary>
	/// Returns true only if the item has a slot entry of mainSlotType, the design's first slot
	/// named mainSlotName has that type, and each further type in that entry's SlotTypes exists on
	/// some design slot, occupied or not. Example: an entry with types [A, B] dropped on slot S1
	/// passes only if S1 is of type A and the design has any slot of type B.
	/// </summary>
	public static bool ValidateItemAtSlot(UnitDesign unitDesign, ItemDefinition item, StaticString mainSlotName, StaticString mainSlotType)
	{
		StaticString[] itemSlots = null;
		string itemSlotName = ((string)item.Name) + DepartmentOfDefense.ItemSeparators[0];
		for (int i = 0; i < item.Slots.Length; i++)
		{
			if (item.Slots[i].SlotType == mainSlotType)
			{
				itemSlots = item.Slots[i].SlotTypes;
				itemSlotName += i;
				break;
			}
		}
		if (itemSlots == null)
		{
			return false;
		}
		bool slotFound = false;
		UnitEquipmentSet.Slot[] slots = unitDesign.UnitEquipmentSet.Slots;
		for (int j = 0; j < slots.Length; j++)
		{
			UnitEquipmentSet.Slot slot = slots[j];
			if (slot.Name == mainSlotName)
			{
				if (slot.SlotType == mainSlotType)
				{
					slotFound = true;
				}
				// Stop at the first slot with this name; a name match with another type fails even
				// if a later slot would match.
				break;
			}
		}
		if (!slotFound)
		{
			return false;
		}
		if (itemSlots.Length > 1)
		{
			// Index 0 is the main type already checked above; every later type needs at least one
			// slot of that type on the design.
			for (int k = 1; k < itemSlots.Length; k++)
			{
				slotFound = false;
				slots = unitDesign.UnitEquipmentSet.Slots;
				for (int l = 0; l < slots.Length; l++)
				{
					UnitEquipmentSet.Slot extraSlot = slots[l];
					if (extraSlot.SlotType == itemSlots[k])
					{
						slotFound = true;
						break;
					}
				}
				if (!slotFound)
				{
					return false;
				}
			}
		}
		return true;
	}

	public override void Bind(Empire empire)
	{
		base.Bind(empire);
		// Taken from the player controller's empire, not from the argument.
		this.departmentOfDefense = base.PlayerController.Empire.GetAgency<DepartmentOfDefense>();
		if (this.temporaryGarrison == null)
		{
			// Created only on the first Bind and reused; it is attached to the empire on each
			// Bind, detached in Unbind, and disposed only in OnUnload.
			this.temporaryGarrison = new SimulationObjectWrapper(base.GetType().Name + ".Garrison");
			this.temporaryGarrison.SimulationObject.Tags.AddTag("ClassArmy");
			this.temporaryGarrison.SimulationObject.Tags.AddTag("ClassCity");
			this.temporaryGarrison.SimulationObject.Tags.AddTag("Garrison");
			this.temporaryGarrison.SimulationObject.ModifierForward = ModifierForwardType.Disabled;
		}
		base.Empire.AddChild(this.temporaryGarrison);
	}

	public override void Unbind()
	{
		this.departmentOfDefense = null;
		if (base.Empire != null && this.temporaryGarrison != null)
		{
			base.Empire.RemoveChild(this.temporaryGarrison);
		}
		base.Unbind();
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		this.equipmentResourcesPanel.RefreshContent();
		this.forgePanel.RefreshContent();
		// The equipment panel is refreshed only while visible.
		if (this.unitEquipmentPanel.IsVisible)
		{
			this.unitEquipmentPanel.RefreshContent();
		}
		this.unitStatsPanel.RefreshContent();
	}

	protected virtual void RefreshButtons()
	{
	}

	protected virtual void BeforeItemChanged(ItemDefinition newItem, int itemSlot)
	{
	}

	protected void OnConfirmCancelRequest(object sender, MessagePanelResultEventArgs e)
	{
		if (e.Result == MessagePanelResult.Yes)
		{
			this.Hide(false);
		}
	}

	protected override System.Collections.IEnumerator OnHide(bool instant = false)
	{
		// Child panels let go of the design and unit before DestroyProxies disposes them.
		this.unitEquipmentPanel.Unbind();
		this.equipmentResourcesPanel.Unbind();
		this.forgePanel.Unbind();
		this.equipmentResourcesPanel.Hide(false);
		this.forgePanel.Hide(false);
		this.unitEquipmentPanel.Hide(false);
		this.unitStatsPanel.Hide(false);
		this.DestroyProxies();
		// Clearing the sources makes the next Show rely only on its own parameters.
		this.unitBodyDefinition = null;
		this.unitDesignPatern = null;
		this.unit = null;
		yield return base.OnHide(instant);
		yield break;
	}

	protected override System.Collections.IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.equipmentResourcesPanel = GuiPanel.Instanciate<EquipmentResourcesPanel>(this.DockingPanel, this.EquipmentResourcesPanelPrefab, "3EquipmentResourcesPanel");
		this.forgePanel = GuiPanel.Instanciate<ForgePanel>(this.DockingPanel, this.ForgePanelPrefab, "4ForgePanel");
		this.unitEquipmentPanel = GuiPanel.Instanciate<UnitEquipmentPanel>(this.UnitEquipmentFrame, this.UnitEquipmentPanelPrefab, "UnitEquipmentPanel");
		this.unitStatsPanel = GuiPanel.Instanciate<UnitStatsPanel>(this.DockingPanel, this.UnitStatsPanelPrefab, "6UnitStatsPanel");
		this.equipmentResourcesPanel.Load();
		this.forgePanel.Load();
		this.unitStatsPanel.Load();
		this.unitEquipmentPanel.ViewPortLayer = "UnitViewportModal";
		this.unitEquipmentPanel.Load();
		// Each panel names the other as its drag receiver, so items can be dragged between forge
		// and equipment both ways.
		this.forgePanel.DragReceiver = this.unitEquipmentPanel.gameObject;
		this.unitEquipmentPanel.DragReceiver = this.forgePanel.gameObject;
		// Removed again in OnUnload.
		this.unitEquipmentPanel.ItemChange += this.UnitEquipmentPanel_ItemChange;
		this.itemDefinitionDatabase = Databases.GetDatabase<ItemDefinition>(false);
		global::Cyrotor.Diagnostics.Assert(this.itemDefinitionDatabase != null);
		yield break;
	}

	protected override System.Collections.IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		IGameEntityRepositoryService gameEntityRepositoryService = base.Game.Services.GetService<IGameEntityRepositoryService>();
		this.temporaryGuid = gameEntityRepositoryService.GenerateGUID();
		this.EndTurnService = Services.GetService<IEndTurnService>();
		yield break;
	}

	protected override System.Collections.IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		// Sampled on every show; later changes arrive through
		// EndTurnService_GameClientStateChange.
		this.interactionsAllowed = base.PlayerController.CanSendOrders();
		if (base.PlayerController == null || this.departmentOfDefense == null)
		{
			this.Hide(false);
			yield break;
		}
		// parameters[0] must be a UnitBodyDefinition, UnitDesign or Unit; parameters[1], if given,
		// may be "readonly".
		global::Cyrotor.Diagnostics.Assert(parameters.Length >= 1, "Invalid number of parameters while showing UnitDesignModalPanel");
		this.unitBodyDefinition = (parameters[0] as UnitBodyDefinition);
		this.unitDesignPatern = (parameters[0] as UnitDesign);
		this.unit = (parameters[0] as Unit);
		this.readOnly = false;
		if (parameters.Length > 1)
		{
			string text;
			if ((text = (parameters[1] as string)) != null && text == "readonly")
			{
				this.readOnly = true;
			}
		}
		// Proxies must exist first, since the forge, equipment and stats panels all receive
		// EditableUnitDesign or temporaryUnit.
		this.CreateProxies();
		this.equipmentResourcesPanel.Bind(base.Empire);
		this.equipmentResourcesPanel.Show(new object[0]);
		this.forgePanel.Bind(base.Empire);
		this.forgePanel.Show(new object[]
		{
			this.EditableUnitDesign
		});
		this.forgePanel.AgeTransform.Enable = !this.readOnly;
		this.unitEquipmentPanel.Bind(this.EditableUnitDesign, this.temporaryUnit);
		this.unitEquipmentPanel.Show(new object[]
		{
			(!this.readOnly) ? string.Empty : "readonly"
		});
		// The stats panel is not bound; it receives the design, the unit and the empire as show
		// parameters.
		this.unitStatsPanel.Show(new object[]
		{
			this.EditableUnitDesign,
			this.temporaryUnit,
			base.PlayerController.Empire
		});
		yield break;
	}

	protected override void OnUnload()
	{
		// Proxies go first so the temporary unit is removed from the garrison before the garrison
		// is disposed.
		this.DestroyProxies();
		if (this.temporaryGarrison != null)
		{
			this.temporaryGarrison.Dispose();
			this.temporaryGarrison = null;
		}
		this.unitEquipmentPanel.ItemChange -= this.UnitEquipmentPanel_ItemChange;
		this.equipmentResourcesPanel.Unload();
		this.forgePanel.Unload();
		this.unitEquipmentPanel.Unload();
		this.unitStatsPanel.Unload();
		UnityEngine.Object.Destroy(this.equipmentResourcesPanel);
		UnityEngine.Object.Destroy(this.forgePanel);
		UnityEngine.Object.Destroy(this.unitStatsPanel);
		UnityEngine.Object.Destroy(this.unitEquipmentPanel);
		base.OnUnload();
	}

	protected override void OnUnloadGame(global::Cyrotor.Unity.Game.IGame game)
	{
		this.Hide(true);
		this.DestroyProxies();
		// Assigning null unsubscribes from GameClientStateChange through the property setter.
		this.EndTurnService = null;
		base.OnUnloadGame(game);
	}

	/// <summary>
	/// Discards all edits by rebuilding the proxies from the source kept since Show, then rebinding
	/// the forge, equipment and stats panels as OnShow does; the resources panel stays bound and
	/// shown.
	/// </summary>
	protected virtual void OnResetCB(GameObject obj)
	{
		this.unitEquipmentPanel.Unbind();
		this.forgePanel.Hide(false);
		this.unitEquipmentPanel.Hide(false);
		this.unitStatsPanel.Hide(false);
		this.DestroyProxies();
		this.CreateProxies();
		this.forgePanel.Show(new object[]
		{
			this.EditableUnitDesign
		});
		this.forgePanel.AgeTransform.Enable = !this.readOnly;
		this.unitEquipmentPanel.Bind(this.EditableUnitDesign, this.temporaryUnit);
		this.unitEquipmentPanel.Show(new object[]
		{
			(!this.readOnly) ? string.Empty : "readonly"
		});
		this.unitStatsPanel.Show(new object[]
		{
			this.EditableUnitDesign,
			this.temporaryUnit,
			base.PlayerController.Empire
		});
		this.DesignAltered = false;
		this.RefreshContent();
	}

	/// <summary>
	/// Acts only while visible and only when the order permission flips; losing it also hides the
	/// shared message panel if open.
	/// </summary>
	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		if (base.IsVisible && base.PlayerController != null)
		{
			bool canSendOrders = base.PlayerController.CanSendOrders();
			if (this.interactionsAllowed != canSendOrders)
			{
				this.interactionsAllowed = canSendOrders;
				this.RefreshButtons();
				if (!this.interactionsAllowed && MessagePanel.Instance.IsVisible)
				{
					MessagePanel.Instance.Hide(false);
				}
			}
		}
	}

	/// <summary>
	/// A body gives a new design that references it, a design is cloned so the original stays
	/// unedited, and a unit is cloned with the temporary tag and its design used directly. The unit
	/// is parented under the temporary garrison and refreshed before any equipment is re-applied.
	/// </summary>
	private void CreateProxies()
	{
		if (this.unitBodyDefinition != null || this.unitDesignPatern != null)
		{
			if (this.unitBodyDefinition != null)
			{
				this.EditableUnitDesign = new UnitDesign("EditableUnitDesign")
				{
					UnitBodyDefinitionReference = new global::Cyrotor.Unity.Xml.XmlNamedReference((string)this.unitBodyDefinition.Name)
				};
			}
			else
			{
				this.EditableUnitDesign = (this.unitDesignPatern.Clone() as UnitDesign);
			}
			this.temporaryUnit = this.departmentOfDefense.CreateTemporaryUnit(this.temporaryGuid, this.EditableUnitDesign);
		}
		else if (this.unit != null)
		{
			this.temporaryUnit = this.departmentOfDefense.GenerateClone(this.unit, this.temporaryGuid);
			this.temporaryUnit.SimulationObject.Tags.AddTag(DepartmentOfDefense.TagTemporary);
			this.EditableUnitDesign = this.temporaryUnit.UnitDesign;
		}
		this.EditableUnitDesign.Context = this.temporaryUnit;
		this.temporaryGarrison.AddChild(this.temporaryUnit);
		this.temporaryUnit.Refresh(true);
		// Designs built from a body or pattern get their equipment removed, accessory slots forced
		// and the set applied again; unit clones skip this.
		if (this.unitBodyDefinition != null || this.unitDesignPatern != null)
		{
			DepartmentOfDefense.RemoveEquipmentSet(this.temporaryUnit);
			DepartmentOfDefense.ForceUnitEquipmentAccessoriesSlots(this.EditableUnitDesign);
			DepartmentOfDefense.ApplyEquipmentSet(this.temporaryUnit);
		}
	}

	/// <summary>
	/// Fields already null are skipped, so Hide, Reset, Unload and UnloadGame may each call it in
	/// any order.
	/// </summary>
	private void DestroyProxies()
	{
		if (this.temporaryUnit != null)
		{
			if (this.temporaryGarrison != null)
			{
				this.temporaryGarrison.RemoveChild(this.temporaryUnit);
			}
			this.temporaryUnit.Dispose();
			this.temporaryUnit = null;
		}
		if (this.EditableUnitDesign != null)
		{
			// The design's Context points at the unit being disposed, so it is cleared before the
			// design is dropped.
			this.EditableUnitDesign.Context = null;
			this.EditableUnitDesign = null;
		}
	}

	private void OnCloseCB(GameObject obj)
	{
		this.HandleCancelRequest();
	}

	/// <summary>
	/// Returns the SlotTypes of the first slot entry whose SlotType matches, or an empty array when
	/// none does.
	/// </summary>
	private StaticString[] GetItemSlots(ItemDefinition item, StaticString mainSlotType)
	{
		for (int i = 0; i < item.Slots.Length; i++)
		{
			if (item.Slots[i].SlotType == mainSlotType)
			{
				return item.Slots[i].SlotTypes;
			}
		}
		return new StaticString[0];
	}

	private void UnitEquipmentPanel_ItemChange(object sender, ItemChangeEventArgs e)
	{
		// Health is kept as a ratio across the change: a unit at 30 of 60 whose maximum becomes 80
		// ends at 40. A zero maximum gives ratio 0 and health 0.
		float healthRatio = 0f;
		float maximumHealth = this.temporaryUnit.GetPropertyValue(SimulationProperties.MaximumHealth);
		if (maximumHealth > 0f)
		{
			healthRatio = this.temporaryUnit.GetPropertyValue(SimulationProperties.Health) / maximumHealth;
		}
		// An empty item name clears the named slot; every slot holding the same stored name is
		// blanked, since a multi-slot item writes one name into each slot it fills.
		if (StaticString.IsNullOrEmpty(e.ItemName))
		{
			for (int i = 0; i < this.EditableUnitDesign.UnitEquipmentSet.Slots.Length; i++)
			{
				if (this.EditableUnitDesign.UnitEquipmentSet.Slots[i].Name == e.SlotName)
				{
					string removedItemName = (string)this.EditableUnitDesign.UnitEquipmentSet.Slots[i].ItemName;
					if (!string.IsNullOrEmpty(removedItemName))
					{
						DepartmentOfDefense.RemoveEquipmentSet(this.temporaryUnit);
						for (int j = 0; j < this.EditableUnitDesign.UnitEquipmentSet.Slots.Length; j++)
						{
							if (this.EditableUnitDesign.UnitEquipmentSet.Slots[j].ItemName == new StaticString(removedItemName))
							{
								this.EditableUnitDesign.UnitEquipmentSet.Slots[j].ItemName = StaticString.Empty;
							}
						}
					}
					break;
				}
			}
		}
		else
		{
			// Unknown or invalid items return before anything on the design or unit changes.
			if (!this.itemDefinitionDatabase.ContainsKey(e.ItemName))
			{
				return;
			}
			ItemDefinition itemDefinition = this.itemDefinitionDatabase.GetValue(e.ItemName);
			if (!UnitInspectionModalPanel.ValidateItemAtSlot(this.EditableUnitDesign, itemDefinition, e.SlotName, e.SlotType))
			{
				return;
			}
			StaticString[] itemSlots = this.GetItemSlots(itemDefinition, e.SlotType);
			string itemSlotName = ((string)itemDefinition.Name) + DepartmentOfDefense.ItemSeparators[0];
			List<StaticString> evictedItemNames = new List<StaticString>();
			bool slotFound = false;
			for (int k = 0; k < this.EditableUnitDesign.UnitEquipmentSet.Slots.Length; k++)
			{
				if (this.EditableUnitDesign.UnitEquipmentSet.Slots[k].Name == e.SlotName)
				{
					// Stored names are item name, the first separator, then design slot index plus
					// one: an item dropped on slot index 2 gets suffix 3.
					itemSlotName += (k + 1);
					slotFound = true;
					if (!StaticString.IsNullOrEmpty(this.EditableUnitDesign.UnitEquipmentSet.Slots[k].ItemName))
					{
						// Dropping an item back onto the slot it already holds changes nothing.
						if ((StaticString)itemSlotName == this.EditableUnitDesign.UnitEquipmentSet.Slots[k].ItemName)
						{
							return;
						}
						// The previous occupant is recorded so that every slot it holds is blanked
						// at the end.
						evictedItemNames.Add(this.EditableUnitDesign.UnitEquipmentSet.Slots[k].ItemName);
					}
					DepartmentOfDefense.RemoveEquipmentSet(this.temporaryUnit);
					this.EditableUnitDesign.UnitEquipmentSet.Slots[k].ItemName = (StaticString)itemSlotName;
					break;
				}
			}
			if (itemSlots.Length > 1)
			{
				// For each extra type the scan keeps the first empty slot of that type, or else
				// the last slot of that type, whose occupant is then evicted.
				int extraSlotIndex = -1;
				for (int l = 1; l < itemSlots.Length; l++)
				{
					slotFound = false;
					for (int m = 0; m < this.EditableUnitDesign.UnitEquipmentSet.Slots.Length; m++)
					{
						if (this.EditableUnitDesign.UnitEquipmentSet.Slots[m].SlotType == itemSlots[l])
						{
							slotFound = true;
							extraSlotIndex = m;
							if (StaticString.IsNullOrEmpty(this.EditableUnitDesign.UnitEquipmentSet.Slots[m].ItemName))
							{
								break;
							}
						}
					}
					if (slotFound)
					{
						if (!StaticString.IsNullOrEmpty(this.EditableUnitDesign.UnitEquipmentSet.Slots[extraSlotIndex].ItemName))
						{
							evictedItemNames.Add(this.EditableUnitDesign.UnitEquipmentSet.Slots[extraSlotIndex].ItemName);
						}
						this.EditableUnitDesign.UnitEquipmentSet.Slots[extraSlotIndex].ItemName = (StaticString)itemSlotName;
					}
				}
			}
			// Evicted names are blanked wherever they remain, including extra slots those items
			// held.
			for (int n = 0; n < this.EditableUnitDesign.UnitEquipmentSet.Slots.Length; n++)
			{
				if (evictedItemNames.Contains(this.EditableUnitDesign.UnitEquipmentSet.Slots[n].ItemName))
				{
					this.EditableUnitDesign.UnitEquipmentSet.Slots[n].ItemName = StaticString.Empty;
				}
			}
		}
		// The default set is regenerated and equipment applied, then the unit is refreshed so the
		// new maximum health exists before health is rescaled; caches reset and a second refresh
		// take in that change.
		this.departmentOfDefense.GenerateUnitEquipmentDefault(this.EditableUnitDesign.DefaultUnitEquipmentSet, this.EditableUnitDesign.UnitEquipmentSet);
		DepartmentOfDefense.ApplyEquipmentSet(this.temporaryUnit);
		this.temporaryUnit.Refresh(true);
		this.temporaryUnit.SetPropertyBaseValue(SimulationProperties.Health, healthRatio * this.temporaryUnit.GetPropertyValue(SimulationProperties.MaximumHealth));
		this.temporaryUnit.UnitDesign.ResetCaches();
		this.temporaryUnit.Refresh(false);
		this.DesignAltered = true;
		this.RefreshContent();
	}
}
