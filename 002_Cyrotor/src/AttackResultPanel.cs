/*
 * Shows, for the current attacker and defender, the odds and damage of each possible hit result,
 * tinted by the attacker's empire colour. OnLoad builds the table of hit-info GUI elements and the
 * lowest, highest and normal value colours once. Setting Attacker or Defender shows or refreshes
 * the panel only when both are set and belong to different groups, and hides it otherwise.
 * RefreshContent evaluates every element's formulas against both units through a shared
 * interpreter context. Health changes on the defender play the animation of the group matching the
 * hit that occurred and ask for a later refresh.
 */
using Cyrotor.Unity.Simulation.Advanced;
using System.Collections;
using UnityEngine;

public class AttackResultPanel : GuiPanel
{
	/// <summary>
	/// HitResultGroups, HitInfoOdds and HitInfoDamages are indexed in parallel with HitInfoIcons,
	/// so each must hold at least as many entries as HitInfoIcons.
	/// </summary>
	public AgeTransform[] HitResultGroups;

	public AgePrimitiveImage[] HitInfoIcons;

	public AgePrimitiveLabel[] HitInfoOdds;

	public AgePrimitiveLabel[] HitInfoDamages;

	public AgePrimitiveImage AttackTitleBackground;

	/// <summary>
	/// One entry per icon slot, filled in OnLoad; an entry stays null when its GUI element was not
	/// found, and RefreshContent skips that slot.
	/// </summary>
	private HitInfoGuiElement[] hitInfoGuiElements;

	private WorldBattleUnit attacker;

	private WorldBattleUnit defender;

	/// <summary>
	/// Reused across refreshes; "Attacker" and "Defender" are registered again before each
	/// evaluation so the formulas read the current pair.
	/// </summary>
	private InterpreterContext interpreterContext = new InterpreterContext(null);

	/// <summary>
	/// Cached in OnLoadGame and cleared in OnUnloadGame; RefreshContent needs it set to read the
	/// active player's empire.
	/// </summary>
	private IPlayerControllerRepositoryService playerControllerRepositoryService;

	private Color maxValueColor;

	private Color normalValueColor;

	private Color minValueColor;

	public WorldBattleUnit Attacker
	{
		get
		{
			return attacker;
		}
		set
		{
			// The equality check keeps a repeated assignment from reshowing or rehiding the panel.
			if (attacker != value)
			{
				attacker = value;
				if (attacker == null && base.IsVisible)
				{
					Hide(true);
				}
				if (Attacker != null && Defender != null)
				{
					// Units in the same contender group get no prediction, so the panel is hidden
					// instead.
					if (Attacker.EncounterUnit.Contender.Group == Defender.EncounterUnit.Contender.Group)
					{
						Hide(true);
					}
					else
					{
						ShowOrRefresh();
					}
				}
			}
		}
	}

	public WorldBattleUnit Defender
	{
		get
		{
			return defender;
		}
		set
		{
			if (defender != value)
			{
				// The handler moves from the old defender to the new one, so health events only
				// ever come from the unit shown.
				if (defender != null)
				{
					defender.EncounterUnit.SimulationPropertyChanged -= EncounterUnit_SimulationPropertyChanged;
				}
				defender = value;
				if (defender != null)
				{
					defender.EncounterUnit.SimulationPropertyChanged += EncounterUnit_SimulationPropertyChanged;
				}
				if (defender == null && base.IsVisible)
				{
					Hide(true);
				}
				if (Attacker != null && Defender != null)
				{
					if (Attacker.EncounterUnit.Contender.Group == Defender.EncounterUnit.Contender.Group)
					{
						Hide(true);
					}
					else
					{
						ShowOrRefresh();
					}
				}
			}
		}
	}

	public override void RefreshContent()
	{
		GuiUnit guiUnit;
		if (Attacker.EncounterUnit.UnitCurrentSnapshot.IsHero())
		{
			// Heroes get a GuiHero wrapper; the wrapper is only used here to pick the empire
			// colour for the title background.
			guiUnit = new GuiHero(Attacker.Unit, Attacker.EncounterUnit.UnitDuplicatedSimulationObject);
		}
		else
		{
			guiUnit = new GuiUnit(Attacker.Unit, Attacker.EncounterUnit.UnitDuplicatedSimulationObject);
		}
		Color empireColor = guiUnit.GetEmpireColor(playerControllerRepositoryService.ActivePlayerController.Empire as Empire);
		// Half alpha lets the background show through the tint.
		empireColor.a = 0.5f;
		AttackTitleBackground.TintColor = empireColor;
		string damageSuffix = "\\7776\\";
		interpreterContext.Register("Attacker", Attacker.EncounterUnit.UnitDuplicatedSimulationObject);
		interpreterContext.Register("Defender", Defender.EncounterUnit.UnitDuplicatedSimulationObject);
		// First pass finds the lowest and highest odds so the second pass can colour them, e.g.
		// odds 0.2, 0.5 and 0.3 give 0.2 the lowest colour, 0.5 the highest and 0.3 the normal
		// one.
		float minProbability = float.PositiveInfinity;
		float maxProbability = float.NegativeInfinity;
		for (int i = 0; i < hitInfoGuiElements.Length; i++)
		{
			HitInfoGuiElement hitInfoGuiElement = hitInfoGuiElements[i];
			if (!(hitInfoGuiElement == null))
			{
				float probabilityValue = hitInfoGuiElement.GetProbabilityValue(interpreterContext);
				if (probabilityValue > maxProbability)
				{
					maxProbability = probabilityValue;
				}
				if (probabilityValue < minProbability)
				{
					minProbability = probabilityValue;
				}
			}
		}
		for (int j = 0; j < hitInfoGuiElements.Length; j++)
		{
			HitInfoGuiElement hitInfoGuiElement = hitInfoGuiElements[j];
			if (!(hitInfoGuiElement == null))
			{
				float probabilityValue = hitInfoGuiElement.GetProbabilityValue(interpreterContext);
				float damageValue = hitInfoGuiElement.GetDamageValue(interpreterContext);
				HitInfoOdds[j].Text = GuiFormater.FormatGui(probabilityValue, true, false, false, 0);
				// The lowest check runs first, so when all odds are equal every label takes
				// minValueColor.
				if (probabilityValue == minProbability)
				{
					HitInfoOdds[j].TintColor = minValueColor;
				}
				else if (probabilityValue == maxProbability)
				{
					HitInfoOdds[j].TintColor = maxValueColor;
				}
				else
				{
					HitInfoOdds[j].TintColor = normalValueColor;
				}
				HitInfoDamages[j].Text = string.Format("{0}{1}", GuiFormater.FormatGui(damageValue, false, false, false, 0), damageSuffix);
				// Clears any hit animation left on the group and makes it fully visible again.
				HitResultGroups[j].ResetAllModifiers(true, false);
				HitResultGroups[j].Alpha = 1f;
			}
		}
	}

	protected override System.Collections.IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		// The panel can be shown before both units are set; it hides itself instead of refreshing
		// with a missing unit.
		if (Attacker == null || Defender == null)
		{
			Hide(true);
		}
		else
		{
			RefreshContent();
		}
	}

	protected override System.Collections.IEnumerator OnHide(bool instant)
	{
		yield return base.OnHide(instant);
	}

	protected override System.Collections.IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		playerControllerRepositoryService = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
		Cyrotor.Diagnostics.Assert(playerControllerRepositoryService != null);
	}

	protected override void OnUnloadGame(Cyrotor.Unity.Game.IGame game)
	{
		playerControllerRepositoryService = null;
		base.OnUnloadGame(game);
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		// The panel refreshes only when its unit setters or the defender's property events ask,
		// not on a loop.
		base.UseRefreshLoop = false;
		hitInfoGuiElements = new HitInfoGuiElement[HitInfoIcons.Length];
		for (int i = 0; i < HitInfoIcons.Length; i++)
		{
			// Elements are looked up by index, so slot i reads "HitInfoOdd" followed by i, e.g.
			// "HitInfoOdd0" for the first icon.
			string guiElementReference = "HitInfoOdd" + i;
			Cyrotor.Unity.Gui.GuiElement guiElement;
			if (!base.GuiService.GuiPanelHelper.TryGetGuiElement(guiElementReference, out guiElement))
			{
				Cyrotor.Diagnostics.LogWarning("Can't retrieve the hit info reference {0}.", guiElementReference);
				continue;
			}
			HitInfoIcons[i].AgeTransform.AgeTooltip.Content = guiElement.Description;
			Texture2D icon;
			if (base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out icon))
			{
				HitInfoIcons[i].Image = icon;
			}
			// The cast gives null when the element is not a HitInfoGuiElement; the assert reports
			// that case.
			hitInfoGuiElements[i] = (guiElement as HitInfoGuiElement);
			Cyrotor.Diagnostics.Assert(hitInfoGuiElements[i] != null);
		}
		Cyrotor.Unity.Gui.GuiElement element;
		if (base.GuiService.GuiPanelHelper.TryGetGuiElement("AttributeMalus", out element))
		{
			Cyrotor.Unity.Gui.ExtendedGuiElement extendedGuiElement = element as Cyrotor.Unity.Gui.ExtendedGuiElement;
			if (extendedGuiElement != null)
			{
				minValueColor = extendedGuiElement.Color;
			}
		}
		if (base.GuiService.GuiPanelHelper.TryGetGuiElement("AttributeBonus", out element))
		{
			Cyrotor.Unity.Gui.ExtendedGuiElement extendedGuiElement = element as Cyrotor.Unity.Gui.ExtendedGuiElement;
			if (extendedGuiElement != null)
			{
				maxValueColor = extendedGuiElement.Color;
			}
		}
		// Without "AttributeNormal" the method ends here and the normal colour keeps its default
		// value.
		if (!base.GuiService.GuiPanelHelper.TryGetGuiElement("AttributeNormal", out element))
		{
			yield break;
		}
		Cyrotor.Unity.Gui.ExtendedGuiElement normalGuiElement = element as Cyrotor.Unity.Gui.ExtendedGuiElement;
		if (normalGuiElement != null)
		{
			normalValueColor = normalGuiElement.Color;
		}
	}

	protected override void OnUnload()
	{
		base.OnUnload();
	}

	private void EncounterUnit_SimulationPropertyChanged(object sender, EncounterUnitPropertyChangedEventArgs e)
	{
		if (base.IsVisible)
		{
			// Only a health change plays an animation; any other property change just flags the
			// panel for refresh.
			if (e.PropertyName == SimulationProperties.Health)
			{
				GuiUnit guiUnit;
				if (Defender.EncounterUnit.UnitCurrentSnapshot.IsHero())
				{
					guiUnit = new GuiHero(Defender.Unit, Defender.EncounterUnit.UnitDuplicatedSimulationObject);
				}
				else
				{
					guiUnit = new GuiUnit(Defender.Unit, Defender.EncounterUnit.UnitDuplicatedSimulationObject);
				}
				// AttackingHitInfo of the defender's wrapper picks which hit result group
				// animates, so it must be a valid index into HitResultGroups.
				HitResultGroups[guiUnit.AttackingHitInfo].StartAllModifiers(true, false);
			}
			NeedRefresh = true;
		}
	}
}
