/*
 * Shows a city's counter-espionage state: a gauge and value for the city's anti-spy property, plus
 * either the round-up toggle (when the city belongs to the active player's empire) or the active
 * player's spy in that city (when it does not). Bind attaches the city and builds the anti-spy
 * tooltip data. Subscribing to the city's Refreshed event only raises NeedRefresh, so the refresh
 * loop switched on in OnLoad is what redraws through RefreshContent. The round-up buttons open a
 * confirmation dialog, and an Ok result posts an OrderToggleRoundUp through the active player
 * controller. Unbind, also run on game unload, drops the city subscription and clears the tooltip
 * context.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class CityEspionagePanel : GuiPanel
{
	public AgeTransform AntiSpyGroup;

	public AgeTransform AntiSpyGauge;

	public AgeTransform AntiSpyGaugePrediction;

	public AgePrimitiveLabel AntiSpyValue;

	public AgeControlButton RoundUpOnButton;

	public AgeControlButton RoundUpOffButton;

	public AgePrimitiveLabel RoundUpDurationLabel;

	public AgeTransform HeroGroup;

	public AgePrimitiveLabel ActiveSpyTitle;

	public AgePrimitiveLabel InfiltratingSpyTitle;

	public HeroCard HeroCard;

	public AgePrimitiveImage InfiltrationTurnSymbol;

	public AgePrimitiveLabel InfiltrationTurnValue;

	public AgeTransform SpyingEffectsGroup;

	private City city;

	private SimulationPropertyTooltipData antiSpyData;

	/// <summary>
	/// The setter moves the Refreshed subscription from the old city to the new one, so the panel
	/// listens to at most one city; assigning null only unsubscribes.
	/// </summary>
	public City City
	{
		get
		{
			return this.city;
		}
		private set
		{
			if (this.city != null)
			{
				this.city.Refreshed -= this.City_Refreshed;
			}
			this.city = value;
			if (this.city != null)
			{
				this.city.Refreshed += this.City_Refreshed;
			}
		}
	}

	public void Bind(City city)
	{
		this.City = city;
		// The tooltip data is keyed on the net anti-spy property and given a comma-separated list
		// of three property names built with string.Format, the last one prefixed with "!".
		this.antiSpyData = new SimulationPropertyTooltipData(SimulationProperties.NetCityAntiSpy, string.Format("{0},{1},!{2}", SimulationProperties.NetCityAntiSpy, SimulationProperties.CityAntiSpy, SimulationProperties.CityAntiSpyUpkeep), null);
		this.antiSpyData.StockName = SimulationProperties.NetCityAntiSpy;
		// The data object is created even without a tooltip, because RefreshContent still writes
		// its context and stock bonus.
		if (this.AntiSpyGroup.AgeTooltip != null)
		{
			this.AntiSpyGroup.AgeTooltip.Class = "AntiSpy";
			this.AntiSpyGroup.AgeTooltip.Content = "%EspionageAntiSpyDescription";
			this.AntiSpyGroup.AgeTooltip.ClientData = this.antiSpyData;
		}
	}

	public void Unbind()
	{
		if (this.City != null)
		{
			this.City = null;
		}
		if (this.antiSpyData != null)
		{
			this.antiSpyData.Context = null;
			this.antiSpyData = null;
		}
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		IGameService gameService = Services.GetService<IGameService>();
		IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
		// CityAntiSpy is scaled by 0.01 and the gauge by 100 again, so a property value of 40
		// gives a ratio of 0.4 and a gauge filled to 40.
		float antiSpyRatio = this.City.GetPropertyValue(SimulationProperties.CityAntiSpy) * 0.01f;
		this.AntiSpyGauge.PercentRight = 100f * antiSpyRatio;
		// Prediction bar, bonus and optional groups are reset on every refresh, so nothing from an
		// earlier city or state stays visible unless a branch below turns it back on.
		this.AntiSpyGaugePrediction.Visible = false;
		this.antiSpyData.StockBonus = 0f;
		this.AntiSpyValue.Text = GuiFormater.FormatGui(antiSpyRatio, true, true, false, 0);
		this.HeroGroup.Visible = false;
		this.SpyingEffectsGroup.Visible = false;
		this.RoundUpDurationLabel.AgeTransform.Visible = false;
		if (this.antiSpyData != null)
		{
			this.antiSpyData.Context = this.City;
		}
		// A city of another empire shows the active player's spy there; the player's own city
		// shows the round-up controls.
		if (this.City.Empire != playerControllerRepositoryService.ActivePlayerController.Empire)
		{
			this.RoundUpOnButton.AgeTransform.Visible = false;
			this.RoundUpOffButton.AgeTransform.Visible = false;
			DepartmentOfIntelligence agency = playerControllerRepositoryService.ActivePlayerController.Empire.GetAgency<DepartmentOfIntelligence>();
			Unit unit; InfiltrationProcessus.InfiltrationState infiltrationState;
			// The spy group appears only when a spy is found on the garrison and its state is not
			// None.
			if (agency.TryGetSpyOnGarrison(this.City, out unit, out infiltrationState) && infiltrationState != InfiltrationProcessus.InfiltrationState.None)
			{
				this.HeroGroup.Visible = true;
				this.SpyingEffectsGroup.Visible = true;
				this.HeroCard.Bind(unit, playerControllerRepositoryService.ActivePlayerController.Empire as Empire, null);
				this.HeroCard.RefreshContent(false);
				if (this.HeroCard.GuiHero != null)
				{
					AgeTooltip ageTooltip = this.HeroCard.HeroPortrait.AgeTransform.AgeTooltip;
					if (ageTooltip != null)
					{
						ageTooltip.Class = "Unit";
						ageTooltip.ClientData = this.HeroCard.GuiHero;
						ageTooltip.Content = this.HeroCard.GuiHero.Title;
					}
				}
				// A fully infiltrated spy shows at full opacity under the active title; otherwise
				// the card is dimmed to 0.75 and the remaining infiltration turns are shown.
				if (infiltrationState == InfiltrationProcessus.InfiltrationState.Infiltrated)
				{
					this.InfiltrationTurnSymbol.AgeTransform.Visible = false;
					this.InfiltrationTurnValue.AgeTransform.Visible = false;
					this.HeroCard.AgeTransform.Alpha = 1f;
					this.ActiveSpyTitle.AgeTransform.Visible = true;
					this.InfiltratingSpyTitle.AgeTransform.Visible = false;
					this.SpyingEffectsGroup.Visible = true;
				}
				else
				{
					this.HeroCard.AgeTransform.Alpha = 0.75f;
					this.InfiltrationTurnSymbol.AgeTransform.Visible = true;
					this.InfiltrationTurnValue.AgeTransform.Visible = true;
					int remainingTurns = DepartmentOfIntelligence.InfiltrationRemainingTurns(unit);
					this.InfiltrationTurnValue.Text = GuiFormater.FormatGui(remainingTurns);
					this.ActiveSpyTitle.AgeTransform.Visible = false;
					this.InfiltratingSpyTitle.AgeTransform.Visible = true;
				}
			}
		}
		else
		{
			this.RoundUpOnButton.AgeTransform.Visible = true;
			this.RoundUpOffButton.AgeTransform.Visible = true;
			// Exactly one of the two round-up buttons ends up visible, chosen by the city's
			// current round-up state; the duration label shows only while rounding up.
			bool isRoundingUp = this.City.IsRoundingUp;
			this.RoundUpDurationLabel.AgeTransform.Visible = isRoundingUp;
			this.RoundUpOnButton.AgeTransform.Visible = !isRoundingUp;
			this.RoundUpOffButton.AgeTransform.Visible = isRoundingUp;
			if (isRoundingUp)
			{
				// Remaining turns are the activation turn minus progress, each truncated to int;
				// for example 3 - 1 = 2 uses the plural format, while 1 or less uses the single
				// one.
				int remainingRoundUpTurns = (int)this.City.GetPropertyValue(SimulationProperties.RoundUpTurnToActivate) - (int)this.City.GetPropertyValue(SimulationProperties.RoundUpProgress);
				if (remainingRoundUpTurns > 1)
				{
					this.RoundUpDurationLabel.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%EspionageRoundUpTurnsFormatPlural"), remainingRoundUpTurns);
				}
				else
				{
					this.RoundUpDurationLabel.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%EspionageRoundUpTurnsFormatSingle"), remainingRoundUpTurns);
				}
				// The prediction bar starts where the gauge ends and extends by the rounded
				// per-turn bonus, capped at 100; a gauge at 40 with a bonus of 15 spans 40 to 55,
				// and one at 95 spans 95 to 100. The tooltip receives the same bonus.
				float roundUpBonusPerTurn = Mathf.Round(this.city.GetPropertyValue((StaticString)"RoundUpBonusPerTurn"));
				if (roundUpBonusPerTurn > 0f)
				{
					this.AntiSpyGaugePrediction.Visible = true;
					this.AntiSpyGaugePrediction.PercentLeft = this.AntiSpyGauge.PercentRight;
					this.AntiSpyGaugePrediction.PercentRight = Mathf.Min(100f, this.AntiSpyGaugePrediction.PercentLeft + roundUpBonusPerTurn);
					this.antiSpyData.StockBonus = roundUpBonusPerTurn;
				}
			}
		}
	}

	/// <summary>
	/// Clearing the flag discards a redraw requested while the panel was visible.
	/// </summary>
	protected override IEnumerator OnHide(bool instant)
	{
		this.NeedRefresh = false;
		yield return base.OnHide(instant);
		yield break;
	}

	/// <summary>
	/// Enabled after the base load so that NeedRefresh, raised by City_Refreshed, is acted on.
	/// </summary>
	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.UseRefreshLoop = true;
		yield break;
	}

	/// <summary>
	/// Hides first, then releases the city subscription and tooltip context before the base unload.
	/// </summary>
	protected override void OnUnloadGame(IGame game)
	{
		this.Hide(true);
		this.Unbind();
		base.OnUnloadGame(game);
	}

	private void City_Refreshed(object sender)
	{
		this.NeedRefresh = true;
	}

	/// <summary>
	/// Cancel does nothing; Ok posts a ForceOn order for this city and its empire, then refreshes
	/// the city workers panel.
	/// </summary>
	private void DoRoundUp(object sender, MessagePanelResultEventArgs e)
	{
		if (e.Result == MessagePanelResult.Ok)
		{
			OrderToggleRoundUp order = new OrderToggleRoundUp(this.City.Empire.Index, this.City.GUID, OrderToggleRoundUp.ToggleType.ForceOn);
			IPlayerControllerRepositoryService service = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
			Diagnostics.Assert(service != null);
			service.ActivePlayerController.PostOrder(order);
			base.GuiService.GetGuiPanel<CityWorkersPanel>().RefreshContent();
		}
	}

	/// <summary>
	/// Same flow as DoRoundUp, but posts ForceOff.
	/// </summary>
	private void StopRoundUp(object sender, MessagePanelResultEventArgs e)
	{
		if (e.Result == MessagePanelResult.Ok)
		{
			OrderToggleRoundUp order = new OrderToggleRoundUp(this.City.Empire.Index, this.City.GUID, OrderToggleRoundUp.ToggleType.ForceOff);
			IPlayerControllerRepositoryService service = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
			Diagnostics.Assert(service != null);
			service.ActivePlayerController.PostOrder(order);
			base.GuiService.GetGuiPanel<CityWorkersPanel>().RefreshContent();
		}
	}

	/// <summary>
	/// Opens the espionage screen with the hero currently bound to the card as its argument.
	/// </summary>
	private void OnHeroEspionageCB(GameObject obj)
	{
		base.GuiService.Show(typeof(GameEspionageScreen), new object[]
		{
			this.HeroCard.Hero
		});
	}

	/// <summary>
	/// The dialog's result is delivered to DoRoundUp, which acts only on Ok.
	/// </summary>
	private void OnRoundUpOnCB(GameObject obj)
	{
		MessagePanel.Instance.Show("%EspionageConfirmRoundupTitle", "%Confirmation", MessagePanelButtons.OkCancel, new MessagePanel.EventHandler(this.DoRoundUp), MessagePanelType.IMPORTANT, new MessagePanelButton[0]);
	}

	/// <summary>
	/// The dialog's result is delivered to StopRoundUp, which acts only on Ok.
	/// </summary>
	private void OnRoundUpOffCB(GameObject obj)
	{
		MessagePanel.Instance.Show("%EspionageConfirmRoundupOffTitle", "%Confirmation", MessagePanelButtons.OkCancel, new MessagePanel.EventHandler(this.StopRoundUp), MessagePanelType.IMPORTANT, new MessagePanelButton[0]);
	}

	private void OnViewEffectsCB()
	{
		base.GuiService.Show(typeof(ViewEffectsModalPanel), new object[]
		{
			base.gameObject,
			true
		});
	}
}
