/*
 * Shows in a modal panel the effects of active boosters on a selected city or empire, leaving out
 * boosters that empire instigated itself. OnShow takes a sender GameObject and a city-view flag,
 * resolves the city or empire from a component on the sender, and calls RefreshContent.
 * RefreshContent reads the selected empire's active boosters, keeps those whose target fits the
 * view, parses them into effect descriptions and hands the deduplicated list to the effects
 * mapper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class ViewEffectsModalPanel : GuiPlayerControllerModalPanel
{
	/// <summary>
	/// Set in OnShow and cleared by Unbind, which OnHide calls.
	/// </summary>
	private City CitySelected { get; set; }

	private Empire EmpireSelected { get; set; }

	private bool IsCityView { get; set; }

	/// <summary>
	/// Reused between refreshes and cleared at the start of each one.
	/// </summary>
	private List<EffectDescription> effectDescriptions = new List<EffectDescription>();

	public AgePrimitiveLabel PanelTitleLabel;

	public GuiEffectMapper EffectsMapper;

	public override void Bind(Empire empire)
	{
		base.Bind(empire);
	}

	public override void Unbind()
	{
		this.CitySelected = null;
		this.EmpireSelected = null;
		base.Unbind();
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		IGuiService service = Services.GetService<IGuiService>();
		// Boosters come from the selected empire, not from the player's own empire.
		DepartmentOfPlanificationAndDevelopment agency = this.EmpireSelected.GetAgency<DepartmentOfPlanificationAndDevelopment>();
		Booster[] activeBoosters = agency.GetActiveBoosters();
		this.effectDescriptions.Clear();
		if (this.IsCityView)
		{
			this.PanelTitleLabel.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%ViewEffectsOnCityPanelTitle"), this.CitySelected.LocalizedName);
		}
		else
		{
			this.PanelTitleLabel.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%ViewEffectsOnEmpirePanelTitle"), this.EmpireSelected.LocalizedName);
		}
		for (int i = 0; i < activeBoosters.Length; i++)
		{
			Booster booster = activeBoosters[i];
			BoosterDefinition.TargetType target = booster.BoosterDefinition.Target;
			// Boosters instigated by the selected empire are skipped.
			if (booster.InstigatorEmpireIndex == this.EmpireSelected.Index)
			{
				continue;
			}
			// City view keeps city boosters on this city and hero boosters on units garrisoned in
			// it; any other target is dropped. Empire view keeps only empire-targeted boosters.
			if (this.IsCityView)
			{
				if (target == BoosterDefinition.TargetType.City)
				{
					City city = booster.Context as City;
					if (this.CitySelected != city)
					{
						continue;
					}
				}
				else if (target == BoosterDefinition.TargetType.Hero)
				{
					Unit unit = booster.Context as Unit;
					if (this.CitySelected != unit.Garrison)
					{
						continue;
					}
				}
				else
				{
					continue;
				}
			}
			else if (target != BoosterDefinition.TargetType.Empire)
			{
				continue;
			}
			service.GuiSimulationParser.ParseSimulationDescriptor(booster, this.effectDescriptions, booster, false, false);
		}
		// With nothing left, the mapper is unloaded so effects from an earlier refresh are not
		// left on screen.
		if (this.effectDescriptions.Count > 0)
		{
			this.EffectsMapper.LoadEffects(this.FilterEffectDescriptions(this.effectDescriptions), true);
		}
		else
		{
			this.EffectsMapper.UnloadEffects();
		}
	}

	protected override System.Collections.IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		// parameters[0] is the sender GameObject carrying a CityLabel, a CityEspionagePanel or an
		// AmbassadorInteractionPanel; parameters[1] is a bool that selects city view.
		global::Cyrotor.Diagnostics.Assert(parameters.Length >= 2, "Invalid number of parameters while showing ViewEffectsModalPanel");
		GameObject sender = parameters[0] as GameObject;
		this.IsCityView = (bool)parameters[1];
		if (this.IsCityView)
		{
			CityLabel cityLabel = sender.GetComponent<CityLabel>();
			CityEspionagePanel cityEspionagePanel = sender.GetComponent<CityEspionagePanel>();
			if (cityLabel != null)
			{
				this.CitySelected = cityLabel.City;
			}
			else if (cityEspionagePanel != null)
			{
				this.CitySelected = cityEspionagePanel.City;
			}
			else
			{
				Diagnostics.LogError("The sender is not a valid type. Muste be City Label or CityEspionagePanel");
			}
			this.EmpireSelected = this.CitySelected.Empire;
		}
		else
		{
			AmbassadorInteractionPanel ambassadorInteractionPanel = sender.GetComponent<AmbassadorInteractionPanel>();
			this.EmpireSelected = ambassadorInteractionPanel.AmbassadorEmpire;
		}
		this.RefreshContent();
		yield break;
	}

	protected override System.Collections.IEnumerator OnHide(bool instant)
	{
		this.Unbind();
		yield return base.OnHide(instant);
		yield break;
	}

	protected override System.Collections.IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		yield break;
	}

	protected override void OnUnloadGame(IGame game)
	{
		base.OnUnloadGame(game);
	}

	protected override System.Collections.IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.EffectsMapper.Initialize(base.GuiService, true);
		yield break;
	}

	protected override void OnUnload()
	{
		base.OnUnload();
	}

	private void OnCancelCB(GameObject obj)
	{
		this.HandleCancelRequest();
	}

	/// <summary>
	/// Keeps the first occurrence of each description by ToString text, in input order, logging
	/// each repeat: [A, B, A] gives [A, B]. Each item is compared against the whole kept list.
	/// </summary>
	private List<EffectDescription> FilterEffectDescriptions(List<EffectDescription> rawList)
	{
		List<EffectDescription> filteredList = new List<EffectDescription>();
		int i = 0;
		for (int count = rawList.Count; i < count; i++)
		{
			bool isNew = true;
			for (int j = 0; j < filteredList.Count; j++)
			{
				if (filteredList[j].ToString() == rawList[i].ToString())
				{
					Diagnostics.Log("The Effect Description \"{0}\" is already displayed.", new object[]
					{
						rawList[i].ToString()
					});
					isNew = false;
					break;
				}
			}
			if (isNew)
			{
				filteredList.Add(rawList[i]);
			}
		}
		return filteredList;
	}
}
