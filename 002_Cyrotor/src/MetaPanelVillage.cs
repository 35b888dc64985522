/*
 * Shows a selected village through an info panel, a garrison panel and a special actions panel,
 * and handles the dissent order on that village. Bind stores the village through the Village
 * property, which subscribes to its Refreshed event; if no game exists yet, the village is parked
 * and a coroutine retries Bind later. OnShow picks which child panels appear from whether the
 * active empire has the dissent faction trait and who converted the village, and RefreshContent
 * and OnHide then touch only the visible ones. A dissent request, from the special actions panel
 * or the D key, posts an order directly or first asks for confirmation when the village belongs to
 * the player or an ally. Each village refresh also decides whether the cursor goes back to the
 * world cursor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Objects;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using UnityEngine;

public class MetaPanelVillage : MetaPanel
{
	public Transform VillageGarrisonPanelPrefab;

	public AgeTransform VillageGarrisonFrame;

	public Transform SpecialActionsPanelPrefab;

	public AgeTransform SpecialActionsFrame;

	public Village Village
	{
		get
		{
			return this.village;
		}
		private set
		{
			// The handler leaves the old village before the field changes, so only the displayed
			// village can trigger refreshes.
			if (this.village != null)
			{
				this.Village.Refreshed -= new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Village_Refreshed);
			}
			this.village = value;
			if (this.village != null)
			{
				this.Village.Refreshed += new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Village_Refreshed);
			}
		}
	}

	public override void Bind(params object[] parameters)
	{
		base.Bind(parameters);
		// Rebinding unbinds the previous village and its child panels first.
		if (this.Village != null)
		{
			this.Unbind();
		}
		if (parameters.Length == 0)
		{
			return;
		}
		Village village = parameters[0] as Village;
		if (village == null)
		{
			Diagnostics.LogWarning("Village selection is null.");
			return;
		}
		// As with fortresses, while a deferred bind is pending later villages are ignored, and a
		// coroutine that finished inside StartCoroutine has its handle cleared so a new deferral
		// can start.
		if (base.Game == null)
		{
			if (this.binding == null)
			{
				this.bindingVillage = village;
				this.binding = UnityCoroutine.StartCoroutine(this, this.BindAsync(), null);
				if (this.binding.IsFinished)
				{
					this.binding = null;
				}
			}
			return;
		}
		this.Village = village;
		this.villageInfoPanel.Bind(new object[]
		{
			this.Village
		});
		this.villageGarrisonPanel.Bind(new object[]
		{
			this.Village
		});
		// The special actions panel gets the village plus OnDissentVillage as a callback, so its
		// action runs the same path as the D key.
		this.specialActionsPanel.Bind(new object[]
		{
			this.Village,
			new Action<object>(this.OnDissentVillage)
		});
	}

	public override AgeTransform GetTooltipAnchor()
	{
		return base.GetComponent<AgeTransform>();
	}

	public override AgeTooltipAnchorMode GetTooltipAnchorMode()
	{
		return AgeTooltipAnchorMode.RIGHT_TOP_TO_LEFT;
	}

	/// <summary>
	/// Only visible children are refreshed because OnShow shows a subset that depends on the active
	/// empire.
	/// </summary>
	public override void RefreshContent()
	{
		base.RefreshContent();
		if (this.villageInfoPanel.IsVisible)
		{
			this.villageInfoPanel.RefreshContent();
		}
		if (this.villageGarrisonPanel.IsVisible)
		{
			this.villageGarrisonPanel.RefreshContent();
		}
		if (this.specialActionsPanel.IsVisible)
		{
			this.specialActionsPanel.RefreshContent();
		}
	}

	public override void Unbind()
	{
		if (this.Village != null)
		{
			this.villageInfoPanel.Unbind();
			this.villageGarrisonPanel.Unbind();
			this.specialActionsPanel.Unbind();
		}
		this.Village = null;
		base.Unbind();
	}

	protected override IEnumerator OnHide(bool instant)
	{
		// Only panels OnShow actually displayed are hidden.
		if (this.villageInfoPanel.IsVisible)
		{
			this.villageInfoPanel.Hide(instant);
		}
		if (this.villageGarrisonPanel.IsVisible)
		{
			this.villageGarrisonPanel.Hide(instant);
		}
		if (this.specialActionsPanel.IsVisible)
		{
			this.specialActionsPanel.Hide(instant);
		}
		this.Unbind();
		yield return base.OnHide(instant);
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.villageInfoPanel = base.GuiService.GetGuiPanel<VillageInfoPanel>();
		this.villageInfoPanel.Load();
		this.villageGarrisonPanel = GuiPanel.Instanciate<VillageGarrisonPanel>(this.VillageGarrisonFrame, this.VillageGarrisonPanelPrefab, null);
		this.villageGarrisonPanel.PositionModifier = this.VillageGarrisonFrame.GetComponent<AgeModifierPosition>();
		this.villageGarrisonPanel.Load();
		this.specialActionsPanel = GuiPanel.Instanciate<SpecialActionsPanel>(this.SpecialActionsFrame, this.SpecialActionsPanelPrefab, null);
		this.specialActionsPanel.Load();
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		base.GuiService.Show(typeof(CurrentQuestPanel), new object[0]);
		base.GuiService.Show(typeof(CityLabelLayerPanel), new object[0]);
		base.GuiService.Show(typeof(CampLabelLayerPanel), new object[0]);
		base.GuiService.Show(typeof(ArmyLabelLayerPanel), new object[0]);
		base.GuiService.Show(typeof(VillageLabelLayerPanel), new object[0]);
		base.GuiService.Show(typeof(FortressLabelLayerPanel), new object[0]);
		base.GuiService.Show(typeof(PointOfInterestLayerPanel), new object[0]);
		base.GuiService.Show(typeof(DeviceLayerPanel), new object[0]);
		// A dissent-trait empire sees the special actions and info panels but never the garrison
		// panel. Otherwise the info panel appears only for the converting empire, and the garrison
		// panel when the village is converted or not yet pacified. Example: a pacified,
		// unconverted village viewed by an empire without the trait shows neither panel, only the
		// label layers.
		IPlayerControllerRepositoryService playerControllerRepository = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
		if (playerControllerRepository != null && playerControllerRepository.ActivePlayerController != null && playerControllerRepository.ActivePlayerController.Empire.SimulationObject.Tags.Contains(DownloadableContent16.FactionTraitDissent))
		{
			this.specialActionsPanel.Show(parameters);
			this.villageInfoPanel.Show(parameters);
		}
		else
		{
			if (playerControllerRepository != null && playerControllerRepository.ActivePlayerController != null && playerControllerRepository.ActivePlayerController.Empire == this.Village.Converter)
			{
				this.villageInfoPanel.Show(parameters);
			}
			if (this.Village.Converter != null || !this.Village.HasBeenPacified)
			{
				this.villageGarrisonPanel.Show(parameters);
			}
		}
		this.RefreshContent();
		IAudioEventService audioEventService = Services.GetService<IAudioEventService>();
		Diagnostics.Assert(audioEventService != null);
		audioEventService.Play2DEvent("Gui/Interface/CitySelection");
		yield break;
	}

	protected override void OnUnload()
	{
		this.Unbind();
		this.villageInfoPanel.Unload();
		this.villageGarrisonPanel.Unload();
		this.specialActionsPanel.Unload();
		// The two instantiated panels are destroyed; the info panel comes from the GUI service and
		// is only unloaded.
		UnityEngine.Object.Destroy(this.villageGarrisonPanel);
		UnityEngine.Object.Destroy(this.specialActionsPanel);
		base.OnUnload();
	}

	protected override void OnUnloadGame(IGame game)
	{
		if (base.IsVisible)
		{
			this.Hide(true);
		}
		base.OnUnloadGame(game);
	}

	private IEnumerator BindAsync()
	{
		while (base.Game == null)
		{
			yield return null;
		}
		this.binding = null;
		if (this.bindingVillage != null)
		{
			this.Bind(new object[]
			{
				this.bindingVillage
			});
			this.bindingVillage = null;
		}
		yield break;
	}

	private void OnDissentVillage(object sender)
	{
		// Dissent requires a bound village, an active empire with the dissent trait and a pacified
		// village; otherwise nothing happens.
		if (this.Village != null)
		{
			IPlayerControllerRepositoryService playerControllerRepository = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
			if (playerControllerRepository != null && playerControllerRepository.ActivePlayerController != null && playerControllerRepository.ActivePlayerController.Empire.SimulationObject.Tags.Contains(DownloadableContent16.FactionTraitDissent) && this.Village.HasBeenPacified)
			{
				// A village with an owning empire needs confirmation when that owner is the active
				// empire, compared by index, or allied with it; villages owned by anyone else, or
				// by no one, get the order posted at once.
				if (this.village.PointOfInterest.Empire != null)
				{
					bool isConfirmationNeeded = this.village.PointOfInterest.Empire.Index == playerControllerRepository.ActivePlayerController.Empire.Index;
					DepartmentOfForeignAffairs departmentOfForeignAffairs = playerControllerRepository.ActivePlayerController.Empire.GetAgency<DepartmentOfForeignAffairs>();
					if (!isConfirmationNeeded && departmentOfForeignAffairs != null)
					{
						DiplomaticRelation diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(this.village.PointOfInterest.Empire);
						// Alliance is detected by comparing the relation state's name.
						if (diplomaticRelation != null && diplomaticRelation.State.Name == DiplomaticRelationState.Names.Alliance)
						{
							isConfirmationNeeded = true;
						}
					}
					if (isConfirmationNeeded)
					{
						string message = string.Format(AgeLocalizer.Instance.LocalizeString("%ConfirmDissentOnOwnOrAlliedVillage"), new object[0]);
						// The order is then posted only from ConfirmDissent, on a Yes answer.
						MessagePanel.Instance.Show(message, string.Empty, MessagePanelButtons.YesNo, new MessagePanel.EventHandler(this.ConfirmDissent), MessagePanelType.IMPORTANT, new MessagePanelButton[0]);
					}
					else
					{
						OrderDissentVillage order = new OrderDissentVillage(playerControllerRepository.ActivePlayerController.Empire.Index, this.village.WorldPosition);
						playerControllerRepository.ActivePlayerController.PostOrder(order);
					}
				}
				else
				{
					OrderDissentVillage order2 = new OrderDissentVillage(playerControllerRepository.ActivePlayerController.Empire.Index, this.village.WorldPosition);
					playerControllerRepository.ActivePlayerController.PostOrder(order2);
				}
			}
		}
	}

	private void ConfirmDissent(object sender, MessagePanelResultEventArgs e)
	{
		// The village may have been unbound while the message was open, so it is checked again
		// along with the answer.
		if (e.Result == MessagePanelResult.Yes && this.village != null)
		{
			IGameService gameService = Services.GetService<IGameService>();
			// The repository is reached through the global game service, and only the dissent
			// trait is re-checked, not pacification.
			IPlayerControllerRepositoryService playerControllerRepository = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
			if (playerControllerRepository != null && playerControllerRepository.ActivePlayerController != null && playerControllerRepository.ActivePlayerController.Empire.SimulationObject.Tags.Contains(DownloadableContent16.FactionTraitDissent))
			{
				OrderDissentVillage order = new OrderDissentVillage(playerControllerRepository.ActivePlayerController.Empire.Index, this.village.WorldPosition);
				playerControllerRepository.ActivePlayerController.PostOrder(order);
			}
		}
	}

	private void Update()
	{
		// Runs each frame while the component is active; OnDissentVillage ignores the key when no
		// village is bound.
		if (Input.GetKeyDown(KeyCode.D))
		{
			this.OnDissentVillage(this);
		}
	}

	private void Village_Refreshed(object sender)
	{
		this.RefreshContent();
		// The cursor is reset unless the active empire can still act on the village: a pacified
		// village with a dissent-trait empire, or a converted village whose converter is the
		// active empire. Example: when another empire converts the village, a viewer without the
		// trait gets the world cursor back.
		bool resetCursor = true;
		if (this.Village != null)
		{
			IPlayerControllerRepositoryService playerControllerRepository = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
			if (this.Village.HasBeenPacified && playerControllerRepository != null && playerControllerRepository.ActivePlayerController != null && playerControllerRepository.ActivePlayerController.Empire.SimulationObject.Tags.Contains(DownloadableContent16.FactionTraitDissent))
			{
				resetCursor = false;
			}
			else if (this.village.HasBeenConverted && playerControllerRepository != null && playerControllerRepository.ActivePlayerController != null && this.village.Converter == playerControllerRepository.ActivePlayerController.Empire)
			{
				resetCursor = false;
			}
		}
		if (resetCursor)
		{
			ICursorService service = Services.GetService<ICursorService>();
			if (service != null)
			{
				service.ChangeCursor(typeof(WorldCursor), new object[0]);
			}
		}
	}

	private VillageInfoPanel villageInfoPanel;

	private VillageGarrisonPanel villageGarrisonPanel;

	private SpecialActionsPanel specialActionsPanel;

	/// <summary>
	/// Pending deferred-bind coroutine; null when none is running.
	/// </summary>
	private UnityCoroutine binding;

	private Village village;

	/// <summary>
	/// Village waiting for BindAsync; cleared once bound.
	/// </summary>
	private Village bindingVillage;
}
