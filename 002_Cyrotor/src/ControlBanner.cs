using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The bar of the in-game screens (empire, quests, espionage, ...): each screen tells the bar when
/// it shows and hides, so that the bar's toggle of the screen shown is on and the others are off;
/// a toggle shows its screen (and hides the one shown), or hides it when it is shown already.
/// </summary>
public class ControlBanner : GuiPlayerControllerPanel
{
	public AgeControlToggle EmpireToggle;

	public AgeControlToggle QuestToggle;

	public AgeControlToggle EspionageToggle;

	private readonly List<GameScreenType> shownScreens = new List<GameScreenType>();

	/// <summary>
	/// The screen shown over the world (the last one that showed), or null.
	/// </summary>
	public GameScreenType? CurrentScreen
	{
		get
		{
			if (this.shownScreens.Count == 0)
			{
				return null;
			}
			return this.shownScreens[this.shownScreens.Count - 1];
		}
	}

	public void OnShowScreen(GameScreenType gameScreenType)
	{
		this.shownScreens.Remove(gameScreenType);
		this.shownScreens.Add(gameScreenType);
		this.RefreshToggles();
	}

	public void OnHideScreen(GameScreenType gameScreenType)
	{
		this.shownScreens.Remove(gameScreenType);
		this.RefreshToggles();
	}

	public bool IsScreenShown(GameScreenType gameScreenType)
	{
		return this.shownScreens.Contains(gameScreenType);
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		this.RefreshToggles();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.RefreshToggles();
	}

	private void RefreshToggles()
	{
		this.SetToggle(this.EmpireToggle, GameScreenType.Empire);
		this.SetToggle(this.QuestToggle, GameScreenType.Quest);
		this.SetToggle(this.EspionageToggle, GameScreenType.Espionage);
	}

	private void SetToggle(AgeControlToggle toggle, GameScreenType gameScreenType)
	{
		if (toggle != null)
		{
			toggle.State = (this.CurrentScreen == gameScreenType);
		}
	}

	private void OnEmpireCB(GameObject obj)
	{
		this.SwitchScreen<GameEmpireScreen>(GameScreenType.Empire);
	}

	private void OnQuestCB(GameObject obj)
	{
		this.SwitchScreen<GameQuestScreen>(GameScreenType.Quest);
	}

	private void OnEspionageCB(GameObject obj)
	{
		this.SwitchScreen<GameEspionageScreen>(GameScreenType.Espionage);
	}

	/// <summary>
	/// Hides the screen if it is the one shown; else hides the one shown and shows it.
	/// </summary>
	private void SwitchScreen<T>(GameScreenType gameScreenType) where T : GuiScreen
	{
		T screen = base.GuiService.GetGuiPanel<T>();
		if (screen == null)
		{
			return;
		}
		if (this.CurrentScreen == gameScreenType && screen.IsVisible)
		{
			screen.Hide(false);
			return;
		}
		this.HideCurrentScreen();
		screen.Show(new object[0]);
	}

	private void HideCurrentScreen()
	{
		if (this.CurrentScreen == null)
		{
			return;
		}
		switch (this.CurrentScreen.Value)
		{
		case GameScreenType.Empire:
			base.GuiService.GetGuiPanel<GameEmpireScreen>().Hide(false);
			break;
		case GameScreenType.Quest:
			base.GuiService.GetGuiPanel<GameQuestScreen>().Hide(false);
			break;
		case GameScreenType.Espionage:
			base.GuiService.GetGuiPanel<GameEspionageScreen>().Hide(false);
			break;
		}
	}
}
