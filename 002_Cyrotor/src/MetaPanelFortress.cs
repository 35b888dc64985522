/*
 * Shows a selected fortress by binding it to an info panel, a garrison panel built from a prefab,
 * and the shared oceanic region panel. Binding stores the fortress through the Fortress property,
 * which subscribes to its Refreshed event, so each simulation refresh re-runs RefreshContent down
 * to the child panels. If Bind is called before a game exists, the fortress is parked in
 * bindingFortress and a coroutine retries Bind once the game appears. The child panels are created
 * only in OnLoad, and Bind, RefreshContent and OnShow use them. Hiding, unloading or a game unload
 * all lead to Unbind, which drops the event subscription.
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
using UnityEngine;

public class MetaPanelFortress : MetaPanel
{
	public Transform FortressGarrisonPanelPrefab;

	public AgeTransform FortressGarrisonFrame;

	public Fortress Fortress
	{
		get
		{
			return this.fortress;
		}
		// The handler is removed from the old fortress before the field changes, so the panel
		// stays subscribed to exactly the fortress it shows and refreshes from a previous one stop
		// reaching it.
		private set
		{
			if (this.fortress != null)
			{
				this.Fortress.Refreshed -= new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Fortress_Refreshed);
			}
			this.fortress = value;
			if (this.fortress != null)
			{
				this.Fortress.Refreshed += new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Fortress_Refreshed);
			}
		}
	}

	public override void Bind(params object[] parameters)
	{
		base.Bind(parameters);
		// Rebinding first unbinds the previous fortress, which releases the child panels and the
		// Refreshed subscription.
		if (this.Fortress != null)
		{
			this.Unbind();
		}
		if (parameters.Length == 0)
		{
			return;
		}
		Fortress fortress = parameters[0] as Fortress;
		if (fortress == null)
		{
			Diagnostics.LogWarning("Fortress selection is null.");
			return;
		}
		// With no game yet, only the first fortress is kept: while a deferred bind is pending,
		// later calls return without replacing bindingFortress.
		if (base.Game == null)
		{
			if (this.binding == null)
			{
				this.bindingFortress = fortress;
				this.binding = UnityCoroutine.StartCoroutine(this, this.BindAsync(), null);
				// If the coroutine already ran to completion inside StartCoroutine, its own reset
				// of binding was overwritten by the assignment above, so the handle is cleared
				// here to let a later Bind start a new deferral.
				if (this.binding.IsFinished)
				{
					this.binding = null;
				}
			}
			return;
		}
		this.Fortress = fortress;
		this.fortressInfoPanel.Bind(new object[]
		{
			this.Fortress
		});
		this.fortressGarrisonPanel.Bind(new object[]
		{
			this.Fortress
		});
		// The oceanic region panel is shared and fetched from the GUI service on each use rather
		// than held in a field.
		base.GuiService.GetGuiPanel<OceanicRegionPanel>().Bind(new object[]
		{
			this.Fortress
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

	public override void RefreshContent()
	{
		// While nothing is bound the whole refresh is skipped, base refresh included.
		if (this.Fortress != null)
		{
			base.RefreshContent();
			// The static is set on each refresh, so other code can read the fortress last
			// refreshed by any instance.
			MetaPanelFortress.CurrentFortress = this.Fortress;
			base.GuiService.GetGuiPanel<OceanicRegionPanel>().RefreshContent();
			this.fortressInfoPanel.RefreshContent();
			this.fortressGarrisonPanel.RefreshContent();
		}
	}

	public override void Unbind()
	{
		if (this.Fortress != null)
		{
			this.fortressInfoPanel.Unbind();
			this.fortressGarrisonPanel.Unbind();
		}
		this.Fortress = null;
		base.Unbind();
	}

	protected override IEnumerator OnHide(bool instant)
	{
		this.fortressInfoPanel.Hide(instant);
		this.fortressGarrisonPanel.Hide(instant);
		this.Unbind();
		yield return base.OnHide(instant);
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.fortressInfoPanel = base.GuiService.GetGuiPanel<FortressInfoPanel>();
		this.fortressInfoPanel.Load();
		this.fortressGarrisonPanel = GuiPanel.Instanciate<FortressGarrisonPanel>(this.FortressGarrisonFrame, this.FortressGarrisonPanelPrefab, null);
		this.fortressGarrisonPanel.PositionModifier = this.FortressGarrisonFrame.GetComponent<AgeModifierPosition>();
		this.fortressGarrisonPanel.Load();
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
		base.GuiService.GetGuiPanel<OceanicRegionPanel>().Show(parameters);
		// The info and garrison panels are shown for a fortress that has an occupant or is not
		// occupied; an occupied fortress with a null occupant shows only the region panel and
		// label layers.
		if (this.Fortress.Occupant != null || !this.Fortress.IsOccupied)
		{
			this.fortressInfoPanel.Show(parameters);
			this.fortressGarrisonPanel.Show(parameters);
		}
		this.RefreshContent();
		IAudioEventService audioEventService = Services.GetService<IAudioEventService>();
		Diagnostics.Assert(audioEventService != null);
		audioEventService.Play2DEvent("Gui/Interface/CitySelection");
		yield break;
	}

	protected override void OnUnload()
	{
		// Unbind must come first because it calls Unbind on the child panels, which are unloaded
		// next.
		this.Unbind();
		this.fortressInfoPanel.Unload();
		this.fortressGarrisonPanel.Unload();
		// Only the garrison panel is destroyed, since it was instantiated in OnLoad; the info
		// panel belongs to the GUI service and is only unloaded.
		UnityEngine.Object.Destroy(this.fortressGarrisonPanel);
		base.OnUnload();
	}

	protected override void OnUnloadGame(IGame game)
	{
		// Hiding instantly runs OnHide, which unbinds before the game goes away.
		if (base.IsVisible)
		{
			this.Hide(true);
		}
		base.OnUnloadGame(game);
	}

	private IEnumerator BindAsync()
	{
		// Polls once per frame until a game exists.
		while (base.Game == null)
		{
			yield return null;
		}
		// The handle is cleared before rebinding so a later deferral can start.
		this.binding = null;
		if (this.bindingFortress != null)
		{
			this.Bind(new object[]
			{
				this.bindingFortress
			});
			this.bindingFortress = null;
		}
		yield break;
	}

	private void Fortress_Refreshed(object sender)
	{
		this.RefreshContent();
	}

	/// <summary>
	/// Written by RefreshContent with the bound fortress.
	/// </summary>
	public static Fortress CurrentFortress;

	private FortressInfoPanel fortressInfoPanel;

	private FortressGarrisonPanel fortressGarrisonPanel;

	private UnityCoroutine binding;

	private Fortress fortress;

	private Fortress bindingFortress;
}
