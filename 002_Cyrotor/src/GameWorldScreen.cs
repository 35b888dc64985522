/*
 * Drives the in-game world view: it loads and shows the map label layers and banners, and keeps
 * exactly one detail "meta panel" open to match the current world cursor. OnLoad fetches the
 * cursor services and OnShow subscribes to CursorChanged, so loading must come before showing.
 * Each cursor change is mapped by CursorService_CursorChanged to a panel and passed to
 * SwitchMetaPanel, the one place that swaps currentMetaPanel. While the screen is shown, the
 * CheckShortcut coroutine polls the key mapper once per frame to cycle through the empire's cities
 * and armies and to reach the end-turn panel's army actions. Tooltip anchor queries go to the open
 * meta panel first and to the screen's own anchor otherwise.
 */
using Cyrotor;
using Cyrotor.Reflection;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.View;
using System.Collections;
using System.Collections.ObjectModel;
using UnityEngine;

public class GameWorldScreen : GuiPlayerControllerScreen
{
	public GamePauseScreen GamePauseScreen;

	/// <summary>
	/// Loaded in OnLoad and unloaded in OnUnload through this reference, while OnCurrentCity looks
	/// up a RegionPanel through GuiService instead.
	/// </summary>
	public RegionPanel RegionPanel;

	/// <summary>
	/// Fallback anchor returned by GetTooltipAnchor when no meta panel is open; OnLoad attaches it
	/// to the bottom instead of the top.
	/// </summary>
	public AgeTransform TooltipAnchor;

	/// <summary>
	/// OnLoad overwrites this with TooltipFullanchored, so the FreeFollowMouse initializer only
	/// holds before the screen is loaded.
	/// </summary>
	public AgeTooltipAnchorMode TooltipAnchorMode = AgeTooltipAnchorMode.FreeFollowMouse;

	/// <summary>
	/// At most one meta panel is open at a time; null means the default view, where SwitchMetaPanel
	/// shows the quest panel and label layers instead.
	/// </summary>
	private MetaPanel currentMetaPanel;

	/// <summary>
	/// Loop flag for CheckShortcut: OnShow sets it before starting the coroutine, and OnHide clears
	/// it so the loop ends at its next frame.
	/// </summary>
	private bool doCheckShortcut;

	/// <summary>
	/// Fetched in Bind; CheckShortcut calls it without a null check, so Bind has to run before the
	/// screen is shown.
	/// </summary>
	private IKeyMappingService keyMapperService;

	/// <summary>
	/// Assigned in OnLoad and cleared in OnUnload; most callers check it for null because it is
	/// unset outside that window.
	/// </summary>
	[Service]
	private ICursorService CursorService
	{
		get;
		set;
	}

	[Service]
	private ICursorTargetService CursorTargetService
	{
		get;
		set;
	}

	/// <summary>
	/// Set in OnLoadGame from the loaded game's services and cleared in OnUnloadGame.
	/// </summary>
	[Ancillary]
	private IWorldPositionningService WorldPositionningService
	{
		get;
		set;
	}

	/// <summary>
	/// Taken with "as" in OnLoad, so it is null when the current view's camera controller does not
	/// implement the interface.
	/// </summary>
	private IWorldViewCameraController WorldViewCameraController
	{
		get;
		set;
	}

	/// <summary>
	/// Setting this does not hide the previous panel; SwitchMetaPanel and OnShutdownBattle hide the
	/// old panel themselves.
	/// </summary>
	public MetaPanel CurrentMetaPanel
	{
		get
		{
			return this.currentMetaPanel;
		}
		private set
		{
			this.currentMetaPanel = value;
		}
	}

	/// <summary>
	/// An open meta panel supplies its own anchor; only when none is open does the screen's
	/// TooltipAnchor apply.
	/// </summary>
	public AgeTransform GetTooltipAnchor()
	{
		if (this.CurrentMetaPanel != null)
		{
			return this.CurrentMetaPanel.GetTooltipAnchor();
		}
		return this.TooltipAnchor;
	}

	public AgeTooltipAnchorMode GetTooltipAnchorMode()
	{
		if (this.CurrentMetaPanel != null)
		{
			return this.CurrentMetaPanel.GetTooltipAnchorMode();
		}
		return this.TooltipAnchorMode;
	}

	/// <summary>
	/// A right click lets the notification list try first and returns true if it consumed the
	/// click; a cancel without a right click goes to the cursor service, and the pause screen opens
	/// only when nothing handled it.
	/// </summary>
	public override bool HandleCancelRequest()
	{
		bool handled = false;
		if (UnityEngine.Input.GetMouseButtonDown(1))
		{
			handled = base.GuiService.GetGuiPanel<NotificationListPanel>().HandleRightClick();
		}
		if (!handled && this.CursorService != null)
		{
			// A right click the notification list did not take returns false here, so it never
			// cancels the cursor or opens the pause screen; with no cursor service it falls
			// through and does open it.
			if (UnityEngine.Input.GetMouseButtonDown(1))
			{
				return false;
			}
			handled = this.CursorService.HandleCancelRequest();
		}
		// The method still returns false after opening the pause screen.
		if (!handled)
		{
			base.GuiService.GetGuiPanel<GamePauseScreen>().Show(new object[0]);
		}
		return handled;
	}

	/// <summary>
	/// Clearing the meta panel returns to the default view with the quest panel and every label
	/// layer shown.
	/// </summary>
	public void OnDefault()
	{
		this.SwitchMetaPanel(null, new object[0]);
	}

	/// <summary>
	/// Base binding runs first so this.Empire is set before the pillars check; when the screen is
	/// hidden, OnShow makes the same check later.
	/// </summary>
	public override void Bind(Empire empire)
	{
		base.Bind(empire);
		this.keyMapperService = Services.GetService<IKeyMappingService>();
		global::Cyrotor.Diagnostics.Assert(this.keyMapperService != null);
		if (base.IsVisible && DepartmentOfTheInterior.CanInvokePillarsAndSpells(this.Empire))
		{
			base.GuiService.GetGuiPanel<PillarsBannerPanel>().Show(new object[0]);
		}
	}

	public override void Unbind()
	{
		// The banner is hidden before base.Unbind, the reverse of Bind.
		base.GuiService.GetGuiPanel<PillarsBannerPanel>().Hide(true);
		base.Unbind();
	}

	/// <summary>
	/// The shortcut loop is stopped and CursorChanged unsubscribed first, so cursor changes while
	/// hidden cannot reopen a panel; the meta panel is hidden and cleared so the next show starts
	/// from the default view.
	/// </summary>
	protected override IEnumerator OnHide(bool instant)
	{
		this.doCheckShortcut = false;
		if (this.CursorService != null)
		{
			this.CursorService.CursorChanged -= this.CursorService_CursorChanged;
		}
		base.GuiService.GetGuiPanel<CityLabelLayerPanel>().Hide(instant);
		base.GuiService.GetGuiPanel<CampLabelLayerPanel>().Hide(instant);
		base.GuiService.GetGuiPanel<VillageLabelLayerPanel>().Hide(instant);
		base.GuiService.GetGuiPanel<FortressLabelLayerPanel>().Hide(instant);
		base.GuiService.GetGuiPanel<ArmyLabelLayerPanel>().Hide(instant);
		base.GuiService.GetGuiPanel<PointOfInterestLayerPanel>().Hide(instant);
		base.GuiService.GetGuiPanel<DeviceLayerPanel>().Hide(instant);
		base.GuiService.GetGuiPanel<PillarsBannerPanel>().Hide(instant);
		if (this.currentMetaPanel != null)
		{
			this.currentMetaPanel.Hide(false);
			this.currentMetaPanel = null;
		}
		yield return base.OnHide(instant);
		yield break;
	}

	/// <summary>
	/// The game-level positioning service is read only after base loading has finished.
	/// </summary>
	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		this.WorldPositionningService = base.Game.Services.GetService<IWorldPositionningService>();
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		base.GuiService.GetGuiPanel<EmpireBannerPanel>().Show(new object[]
		{
			EmpireBannerPanel.Full
		});
		base.GuiService.GetGuiPanel<CityLabelLayerPanel>().Show(new object[0]);
		base.GuiService.GetGuiPanel<CampLabelLayerPanel>().Show(new object[0]);
		base.GuiService.GetGuiPanel<VillageLabelLayerPanel>().Show(new object[0]);
		base.GuiService.GetGuiPanel<FortressLabelLayerPanel>().Show(new object[0]);
		base.GuiService.GetGuiPanel<ArmyLabelLayerPanel>().Show(new object[0]);
		base.GuiService.GetGuiPanel<PointOfInterestLayerPanel>().Show(new object[0]);
		base.GuiService.GetGuiPanel<DeviceLayerPanel>().Show(new object[0]);
		if (DepartmentOfTheInterior.CanInvokePillarsAndSpells(this.Empire))
		{
			base.GuiService.GetGuiPanel<PillarsBannerPanel>().Show(new object[0]);
		}
		// Clears the static region selection every time the screen is shown.
		WorldCursor.SelectedRegion = null;
		if (this.CursorService != null)
		{
			this.CursorService.CursorChanged += this.CursorService_CursorChanged;
			// Re-applying the current world cursor with its own type and parameters happens after
			// subscribing, so any CursorChanged the change raises reaches
			// CursorService_CursorChanged and the matching meta panel reopens.
			if (this.CursorService.CurrentCursor != null && this.CursorService.CurrentCursor is WorldCursor)
			{
				this.CursorService.ChangeCursor(this.CursorService.CurrentCursor.GetType(), this.CursorService.CurrentCursor.Parameters);
			}
		}
		// A City as first parameter opens its district cursor; any other first parameter resets to
		// the default view; with no parameters the cursor decides the panel.
		if (parameters.Length > 0)
		{
			City city = parameters[0] as City;
			if (city == null)
			{
				this.OnDefault();
			}
			else
			{
				this.CursorService.ChangeCursor(typeof(DistrictWorldCursor), new object[]
				{
					city
				});
			}
		}
		// The flag is set before the coroutine starts; otherwise the while loop would exit at
		// once.
		this.doCheckShortcut = true;
		base.StartCoroutine(this.CheckShortcut());
		this.RefreshContent();
		yield break;
	}

	/// <summary>
	/// Unbinds, drops the game service and hides instantly before base cleanup, so nothing on
	/// screen refers to the unloading game.
	/// </summary>
	protected override void OnUnloadGame(IGame game)
	{
		this.Unbind();
		this.WorldPositionningService = null;
		this.Hide(true);
		base.OnUnloadGame(game);
	}

	/// <summary>
	/// Panels are loaded before the services are fetched; the tooltip anchor is then pinned to the
	/// bottom in fully anchored mode.
	/// </summary>
	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.RegionPanel.Load();
		base.GuiService.GetGuiPanel<CityLabelLayerPanel>().Load();
		base.GuiService.GetGuiPanel<CampLabelLayerPanel>().Load();
		base.GuiService.GetGuiPanel<VillageLabelLayerPanel>().Load();
		base.GuiService.GetGuiPanel<FortressLabelLayerPanel>().Load();
		base.GuiService.GetGuiPanel<ArmyLabelLayerPanel>().Load();
		base.GuiService.GetGuiPanel<PointOfInterestLayerPanel>().Load();
		base.GuiService.GetGuiPanel<DeviceLayerPanel>().Load();
		base.GuiService.GetGuiPanel<MetaPanelCity>().Load();
		base.GuiService.GetGuiPanel<MetaPanelArmy>().Load();
		base.GuiService.GetGuiPanel<MetaPanelBattle>().Load();
		base.GuiService.GetGuiPanel<MetaPanelVillage>().Load();
		base.GuiService.GetGuiPanel<MetaPanelFortress>().Load();
		base.GuiService.GetGuiPanel<MetaPanelCamp>().Load();
		this.CursorService = Services.GetService<ICursorService>();
		this.CursorTargetService = Services.GetService<ICursorTargetService>();
		IViewService viewService = Services.GetService<IViewService>();
		this.WorldViewCameraController = (viewService.CurrentView.CameraController as IWorldViewCameraController);
		this.TooltipAnchor.AttachTop = false;
		this.TooltipAnchor.AttachBottom = true;
		this.TooltipAnchorMode = AgeTooltipAnchorMode.TooltipFullanchored;
		yield break;
	}

	/// <summary>
	/// Service references are cleared first, then the meta panels, label layers and region panel
	/// are unloaded, and base.OnUnload runs last.
	/// </summary>
	protected override void OnUnload()
	{
		this.WorldViewCameraController = null;
		this.CursorTargetService = null;
		this.CursorService = null;
		base.GuiService.GetGuiPanel<MetaPanelCamp>().Unload();
		base.GuiService.GetGuiPanel<MetaPanelVillage>().Unload();
		base.GuiService.GetGuiPanel<MetaPanelFortress>().Unload();
		base.GuiService.GetGuiPanel<MetaPanelBattle>().Unload();
		base.GuiService.GetGuiPanel<MetaPanelArmy>().Unload();
		base.GuiService.GetGuiPanel<MetaPanelCity>().Unload();
		base.GuiService.GetGuiPanel<ArmyLabelLayerPanel>().Unload();
		base.GuiService.GetGuiPanel<VillageLabelLayerPanel>().Unload();
		base.GuiService.GetGuiPanel<FortressLabelLayerPanel>().Unload();
		base.GuiService.GetGuiPanel<CityLabelLayerPanel>().Unload();
		base.GuiService.GetGuiPanel<CampLabelLayerPanel>().Unload();
		base.GuiService.GetGuiPanel<PointOfInterestLayerPanel>().Unload();
		base.GuiService.GetGuiPanel<DeviceLayerPanel>().Unload();
		this.RegionPanel.Unload();
		base.OnUnload();
	}

	/// <summary>
	/// Each loop iteration handles one frame and yields null. Shortcuts are ignored while a modal
	/// panel is open or the focused control takes keys exclusively. The city pair, the item pair
	/// and the end-turn chain are checked independently, so one frame can fire up to three actions.
	/// </summary>
	private IEnumerator CheckShortcut()
	{
		while (this.doCheckShortcut)
		{
			if (GuiModalPanel.GuiModalManager.CurrentModalPanel == null)
			{
				if (AgeManager.Instance.FocusedControl == null || (AgeManager.Instance.FocusedControl != null && !AgeManager.Instance.FocusedControl.IsKeyExclusive))
				{
					// While the battle panel is open, accepting the notification is the only
					// shortcut handled.
					if (this.currentMetaPanel == base.GuiService.GetGuiPanel<MetaPanelBattle>())
					{
						if (this.keyMapperService.GetKeyDown(KeyAction.ControlBindingsAcceptNotification))
						{
							(this.currentMetaPanel as MetaPanelBattle).AcceptNotification();
						}
						// This yield replaces the one at the end of the loop, so the battle branch
						// still waits exactly one frame.
						yield return null;
						continue;
					}
					else
					{
						if (this.keyMapperService.GetKeyDown(KeyAction.ControlBindingsNextCity))
						{
							this.OnNextCity(null);
						}
						else
						{
							if (this.keyMapperService.GetKeyDown(KeyAction.ControlBindingsPreviousCity))
							{
								this.OnNextCity(null, -1);
							}
						}
						if (this.keyMapperService.GetKeyDown(KeyAction.ControlBindingsNextItem))
						{
							this.OnNextItem(null, 1);
						}
						else
						{
							if (this.keyMapperService.GetKeyDown(KeyAction.ControlBindingsPreviousItem))
							{
								this.OnNextItem(null, -1);
							}
						}
						// The FIDSI toggle flips its current state, and only while the end-turn
						// panel is visible.
						if (this.keyMapperService.GetKeyDown(KeyAction.ControlBindingsFIDSIDisplay))
						{
							EndTurnPanel endTurnPanel = base.GuiService.GetGuiPanel<EndTurnPanel>();
							if (endTurnPanel != null && endTurnPanel.IsVisible)
							{
								endTurnPanel.ShowFids(!endTurnPanel.FidsToggle.State);
							}
						}
						else
						{
							// Army selection reaches the end-turn panel through Unity SendMessage
							// by method name; the idle-army variants pass the end-turn button's
							// game object as the argument.
							if (this.keyMapperService.GetKeyDown(KeyAction.ControlBindingsWorldArmySelect))
							{
								EndTurnPanel endTurnPanel = base.GuiService.GetGuiPanel<EndTurnPanel>();
								if (endTurnPanel != null)
								{
									endTurnPanel.SendMessage("OnNextIdleArmyCB", endTurnPanel.EndTurnButton.gameObject);
								}
							}
							else
							{
								if (this.keyMapperService.GetKeyDown(KeyAction.ControlBindingsEmpireArmySelect))
								{
									EndTurnPanel endTurnPanel = base.GuiService.GetGuiPanel<EndTurnPanel>();
									if (endTurnPanel != null)
									{
										endTurnPanel.SendMessage("OnNextArmy");
									}
								}
								else
								{
									if (this.keyMapperService.GetKeyDown(KeyAction.ControlBindingsPreviousWorldArmySelect))
									{
										EndTurnPanel endTurnPanel = base.GuiService.GetGuiPanel<EndTurnPanel>();
										if (endTurnPanel != null)
										{
											endTurnPanel.SendMessage("OnPreviousIdleArmyCB", endTurnPanel.EndTurnButton.gameObject);
										}
									}
									else
									{
										if (this.keyMapperService.GetKeyDown(KeyAction.ControlBindingsPreviousEmpireArmySelect))
										{
											EndTurnPanel endTurnPanel = base.GuiService.GetGuiPanel<EndTurnPanel>();
											if (endTurnPanel != null)
											{
												endTurnPanel.SendMessage("OnPreviousArmy");
											}
										}
									}
								}
							}
						}
					}
				}
			}
			yield return null;
		}
		yield break;
	}

	/// <summary>
	/// Cursor types are tried in order (army, district, encounter, placement with caption, village,
	/// fortress) and the first match returns. A null cursor, a non-world cursor or an unmatched
	/// world cursor falls through to the default view.
	/// </summary>
	private void CursorService_CursorChanged(object sender, CursorChangeEventArgs e)
	{
		if (e.CurrentCursor != null)
		{
			WorldCursor worldCursor = e.CurrentCursor as WorldCursor;
			if (worldCursor != null)
			{
				ArmyWorldCursor armyWorldCursor = e.CurrentCursor as ArmyWorldCursor;
				if (armyWorldCursor != null)
				{
					this.SwitchMetaPanel(base.GuiService.GetGuiPanel<MetaPanelArmy>(), new object[]
					{
						armyWorldCursor.Army
					});
					// For an army in an encounter, its notification is shown only while the
					// encounter is in Setup or Deployment.
					if (armyWorldCursor.Army != null && armyWorldCursor.Army.IsInEncounter)
					{
						GuiNotificationEncounter guiNotificationEncounter = this.FindEncounterNotificationForInvolvedArmy(armyWorldCursor.Army);
						if (guiNotificationEncounter != null && (guiNotificationEncounter.Encounter.EncounterState == EncounterState.Setup || guiNotificationEncounter.Encounter.EncounterState == EncounterState.Deployment))
						{
							IGuiService guiService = Services.GetService<IGuiService>();
							NotificationListPanel notificationListPanel = guiService.GetGuiPanel<NotificationListPanel>();
							notificationListPanel.ShowGuiNotification(guiNotificationEncounter);
						}
					}
					else
					{
						// Army is checked for null here, as in the branch
						// above.
						if (armyWorldCursor.Army != null && armyWorldCursor.Army.IsEmpty)
						{
							// The army panel opened just above is hidden, but currentMetaPanel
							// still refers to it.
							this.CurrentMetaPanel.Hide(true);
						}
					}
					return;
				}
				DistrictWorldCursor districtWorldCursor = e.CurrentCursor as DistrictWorldCursor;
				if (districtWorldCursor != null)
				{
					// A district cursor with a camp opens the camp panel; otherwise the city panel
					// gets both the city and the district.
					if (districtWorldCursor.Camp != null)
					{
						this.SwitchMetaPanel(base.GuiService.GetGuiPanel<MetaPanelCamp>(), new object[]
						{
							districtWorldCursor.City.Camp
						});
					}
					else
					{
						this.SwitchMetaPanel(base.GuiService.GetGuiPanel<MetaPanelCity>(), new object[]
						{
							districtWorldCursor.City,
							districtWorldCursor.District
						});
					}
					return;
				}
				EncounterWorldCursor encounterWorldCursor = e.CurrentCursor as EncounterWorldCursor;
				if (encounterWorldCursor != null)
				{
					Encounter encounter = encounterWorldCursor.Encounter;
					// Opens the battle panel for the first contender that is one of this empire's
					// garrisons; if none matches, or Empire is null, the current panel stays as it
					// is.
					if (this.Empire != null)
					{
						DepartmentOfDefense departmentOfDefense = this.Empire.GetAgency<DepartmentOfDefense>();
						for (int i = 0; i < encounter.Contenders.Count; i++)
						{
							Contender contender = encounter.Contenders[i];
							if (departmentOfDefense.GetGarrison(contender.GUID) != null)
							{
								this.SwitchMetaPanel(base.GuiService.GetGuiPanel<MetaPanelBattle>(), new object[]
								{
									encounter,
									contender,
									encounterWorldCursor.WorldEncounter
								});
								break;
							}
						}
					}
					return;
				}
				IWorldPlacementCursorWithCaption worldPlacementCursorWithCaption = e.CurrentCursor as IWorldPlacementCursorWithCaption;
				if (worldPlacementCursorWithCaption != null)
				{
					this.SwitchMetaPanel(base.GuiService.GetGuiPanel<MetaPanelPlacement>(), new object[]
					{
						worldPlacementCursorWithCaption
					});
					return;
				}
				VillageWorldCursor villageWorldCursor = e.CurrentCursor as VillageWorldCursor;
				if (villageWorldCursor != null)
				{
					this.SwitchMetaPanel(base.GuiService.GetGuiPanel<MetaPanelVillage>(), new object[]
					{
						villageWorldCursor.Village
					});
					return;
				}
				FortressWorldCursor fortressWorldCursor = e.CurrentCursor as FortressWorldCursor;
				if (fortressWorldCursor != null)
				{
					this.SwitchMetaPanel(base.GuiService.GetGuiPanel<MetaPanelFortress>(), new object[]
					{
						fortressWorldCursor.Fortress
					});
					return;
				}
			}
		}
		// While the tutorial is active and its EnableEmptyCursorKey value is false (true when
		// absent), the current panel stays open instead of resetting.
		if (TutorialManager.IsActivated)
		{
			ITutorialService tutorialService = TutorialManager.GetService();
			if (tutorialService != null && !tutorialService.GetValue<bool>(TutorialManager.EnableEmptyCursorKey, true))
			{
				return;
			}
		}
		this.SwitchMetaPanel(null, new object[0]);
	}

	/// <summary>
	/// Centers on the region panel's city only while that panel is visible and its region has a
	/// city.
	/// </summary>
	private void OnCurrentCity(GameObject obj)
	{
		global::Cyrotor.Diagnostics.Assert(this.Empire != null);
		RegionPanel regionPanel = base.GuiService.GetGuiPanel<RegionPanel>();
		if (regionPanel.IsVisible)
		{
			City city = regionPanel.Region.City;
			if (city != null)
			{
				IViewService viewService = Services.GetService<IViewService>();
				if (viewService != null)
				{
					viewService.SelectAndCenter(city, true);
				}
			}
		}
	}

	private void OnNextArmy(GameObject obj)
	{
		this.OnNextArmy(obj, 1);
	}

	/// <summary>
	/// The index wraps: with 3 armies, the shown one at 2 and direction 1, (2+3+1)%3 = 0 selects
	/// the first; at 0 with -1, (0+3-1)%3 = 2. Adding Count keeps the dividend non-negative, since
	/// C# % keeps the dividend's sign. If the shown army is not in the list, nothing is selected;
	/// without the army panel open, the first army is used.
	/// </summary>
	private void OnNextArmy(GameObject obj, int direction)
	{
		global::Cyrotor.Diagnostics.Assert(this.Empire != null);
		ReadOnlyCollection<Army> armies = this.Empire.GetAgency<DepartmentOfDefense>().Armies;
		if (armies.Count > 0)
		{
			Army army = null;
			if (this.currentMetaPanel == base.GuiService.GetGuiPanel<MetaPanelArmy>())
			{
				Army shownArmy = base.GuiService.GetGuiPanel<MetaPanelArmy>().Army;
				for (int i = 0; i < armies.Count; i++)
				{
					if (armies[i] == shownArmy)
					{
						army = armies[(i + armies.Count + direction) % armies.Count];
						break;
					}
				}
			}
			else
			{
				if (army == null)
				{
					army = armies[0];
				}
			}
			if (army != null)
			{
				IViewService viewService = Services.GetService<IViewService>();
				if (viewService != null)
				{
					viewService.SelectAndCenter(army, true);
				}
			}
		}
	}

	/// <summary>
	/// Routes the step to cities or armies by the open panel; with any other panel, or none, it
	/// does nothing.
	/// </summary>
	private void OnNextItem(GameObject obj, int direction = 1)
	{
		if (this.currentMetaPanel == base.GuiService.GetGuiPanel<MetaPanelCity>())
		{
			this.OnNextCity(obj, direction);
		}
		else
		{
			if (this.currentMetaPanel == base.GuiService.GetGuiPanel<MetaPanelArmy>())
			{
				this.OnNextArmy(obj, direction);
			}
		}
	}

	private void OnNextCity(GameObject obj)
	{
		this.OnNextCity(obj, 1);
	}

	/// <summary>
	/// Wraps through cities as OnNextArmy does. When the city panel is not open, it picks the city
	/// whose GUID equals MetaPanelCity.LastSelection, if that differs from GameEntityGUID.Zero,
	/// then the main city, then the first city.
	/// </summary>
	private void OnNextCity(GameObject obj, int direction)
	{
		global::Cyrotor.Diagnostics.Assert(this.Empire != null);
		ReadOnlyCollection<City> cities = this.Empire.GetAgency<DepartmentOfTheInterior>().Cities;
		if (cities.Count > 0)
		{
			City city = null;
			if (this.currentMetaPanel == base.GuiService.GetGuiPanel<MetaPanelCity>())
			{
				City shownCity = base.GuiService.GetGuiPanel<MetaPanelCity>().City;
				for (int i = 0; i < cities.Count; i++)
				{
					if (cities[i] == shownCity)
					{
						city = cities[(i + cities.Count + direction) % cities.Count];
						break;
					}
				}
			}
			else
			{
				if (MetaPanelCity.LastSelection != GameEntityGUID.Zero)
				{
					for (int i = 0; i < cities.Count; i++)
					{
						if (cities[i].GUID == MetaPanelCity.LastSelection)
						{
							city = cities[i];
							break;
						}
					}
				}
				if (city == null)
				{
					city = this.Empire.GetAgency<DepartmentOfTheInterior>().MainCity;
				}
				if (city == null)
				{
					city = cities[0];
				}
			}
			if (city != null)
			{
				IViewService viewService = Services.GetService<IViewService>();
				if (viewService != null)
				{
					viewService.SelectAndCenter(city, true);
				}
			}
		}
	}

	/// <summary>
	/// Moves back only when the army panel is open and its army is found; otherwise nothing is
	/// selected, unlike OnNextArmy, which falls back to the first army.
	/// </summary>
	private void OnPreviousArmy(GameObject obj)
	{
		global::Cyrotor.Diagnostics.Assert(this.Empire != null);
		ReadOnlyCollection<Army> armies = this.Empire.GetAgency<DepartmentOfDefense>().Armies;
		if (armies.Count > 0)
		{
			Army army = null;
			if (this.currentMetaPanel == base.GuiService.GetGuiPanel<MetaPanelArmy>())
			{
				Army shownArmy = base.GuiService.GetGuiPanel<MetaPanelArmy>().Army;
				for (int i = 0; i < armies.Count; i++)
				{
					if (armies[i] == shownArmy)
					{
						army = armies[(i + armies.Count - 1) % armies.Count];
						break;
					}
				}
			}
			if (army != null)
			{
				IViewService viewService = Services.GetService<IViewService>();
				if (viewService != null)
				{
					viewService.SelectAndCenter(army, true);
				}
			}
		}
	}

	/// <summary>
	/// Without the city panel open it jumps to the last city; the view is centered only when
	/// CursorService is set.
	/// </summary>
	private void OnPreviousCity(GameObject obj)
	{
		ReadOnlyCollection<City> cities = this.Empire.GetAgency<DepartmentOfTheInterior>().Cities;
		if (cities.Count > 0)
		{
			City city = null;
			if (this.currentMetaPanel == base.GuiService.GetGuiPanel<MetaPanelCity>())
			{
				City shownCity = base.GuiService.GetGuiPanel<MetaPanelCity>().City;
				for (int i = 0; i < cities.Count; i++)
				{
					if (cities[i] == shownCity)
					{
						city = cities[(i + cities.Count - 1) % cities.Count];
						break;
					}
				}
			}
			else
			{
				city = cities[cities.Count - 1];
			}
			if (this.CursorService != null)
			{
				IViewService viewService = Services.GetService<IViewService>();
				if (viewService != null)
				{
					viewService.SelectAndCenter(city, true);
				}
			}
		}
	}

	/// <summary>
	/// Closes the battle panel only if it is current, without SwitchMetaPanel, so the label layers
	/// are not re-shown here.
	/// </summary>
	private void OnShutdownBattle()
	{
		if (this.CurrentMetaPanel is MetaPanelBattle)
		{
			this.CurrentMetaPanel.Hide(false);
			this.CurrentMetaPanel = null;
		}
	}

	/// <summary>
	/// The tooltip is hidden on every call. The old panel is hidden only when it differs from the
	/// new one, but parameters are bound each time. A visible panel that is hiding gets Refresh
	/// with parameters, a fully visible one gets RefreshContent, and null shows the default layers.
	/// </summary>
	private void SwitchMetaPanel(MetaPanel metaPanel, params object[] parameters)
	{
		GuiTooltipManager guiTooltipService = Services.GetService<IGuiTooltipService>() as GuiTooltipManager;
		if (guiTooltipService != null)
		{
			guiTooltipService.HideTooltip();
		}
		if (this.currentMetaPanel != metaPanel)
		{
			if (this.currentMetaPanel != null)
			{
				this.currentMetaPanel.Hide(false);
			}
			this.currentMetaPanel = metaPanel;
		}
		if (this.currentMetaPanel != null)
		{
			this.currentMetaPanel.Bind(parameters);
			if (!this.currentMetaPanel.IsVisible)
			{
				this.currentMetaPanel.Show(parameters);
			}
			else
			{
				if (this.currentMetaPanel.IsHiding)
				{
					this.currentMetaPanel.Refresh(parameters);
				}
				else
				{
					this.currentMetaPanel.RefreshContent();
				}
			}
		}
		else
		{
			base.GuiService.GetGuiPanel<CurrentQuestPanel>().Show(new object[0]);
			base.GuiService.GetGuiPanel<CityLabelLayerPanel>().Show(new object[0]);
			base.GuiService.GetGuiPanel<CampLabelLayerPanel>().Show(new object[0]);
			base.GuiService.GetGuiPanel<VillageLabelLayerPanel>().Show(new object[0]);
			base.GuiService.GetGuiPanel<FortressLabelLayerPanel>().Show(new object[0]);
			base.GuiService.GetGuiPanel<ArmyLabelLayerPanel>().Show(new object[0]);
			base.GuiService.GetGuiPanel<PointOfInterestLayerPanel>().Show(new object[0]);
			base.GuiService.GetGuiPanel<DeviceLayerPanel>().Show(new object[0]);
		}
	}

	/// <summary>
	/// Linear scan of the notifications matching by GUID, allied garrisons before enemy ones; the
	/// first notification that matches wins, and null is returned when none does.
	/// </summary>
	private GuiNotificationEncounter FindEncounterNotificationForInvolvedArmy(Army armyInEncounter)
	{
		IGuiNotificationService guiNotificationService = Services.GetService<IGuiNotificationService>();
		for (int i = 0; i < guiNotificationService.GuiNotifications.Count; i++)
		{
			GuiNotificationEncounter guiNotificationEncounter = guiNotificationService.GuiNotifications[i] as GuiNotificationEncounter;
			if (guiNotificationEncounter != null)
			{
				if (guiNotificationEncounter.AlliedGuiGarrisons.Exists((GuiGarrison guiGarrison) => guiGarrison.Contender.GUID == armyInEncounter.GUID))
				{
					return guiNotificationEncounter;
				}
				if (guiNotificationEncounter.EnemyGuiGarrisons.Exists((GuiGarrison guiGarrison) => guiGarrison.Contender.GUID == armyInEncounter.GUID))
				{
					return guiNotificationEncounter;
				}
			}
		}
		return null;
	}
}
