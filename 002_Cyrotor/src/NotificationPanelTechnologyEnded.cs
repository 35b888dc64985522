/*
 * Notification panel listing research that has just finished and the next technology in the
 * empire's research queue. OnLoadGame caches the player controller repository and the row delegate
 * backed by RefreshCompletedResearch. OnShow then calls RefreshContent, which fills one table row
 * per completed constructible and sets up the next-research title, icon, tooltip and NextButton.
 * The button callbacks hide the panel and open the research screen, passing a technology name
 * through OnActivateData. OnUnloadGame clears both cached references, so RefreshContent depends on
 * a game being loaded.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System.Collections;
using UnityEngine;

public class NotificationPanelTechnologyEnded : NotificationPanelBase
{
	public AgeControlScrollView ContentScrollView;

	public AgeTransform ResearchCompleteTable;

	public Transform ResearchCompletePrefab;

	public AgePrimitiveImage ResearchNextIcon;

	public AgePrimitiveLabel ResearchNextTitle;

	public AgePrimitiveLabel ResearchNextNothing;

	public AgeControlButton NextButton;

	private IPlayerControllerRepositoryService playerControllerRepository;

	/// <summary>
	/// Row callback for the completed-research table; it is null while no game is loaded.
	/// </summary>
	private AgeTransform.RefreshTableItem<ConstructibleElement> refreshCompletedResearchDelegate;

	public override void RefreshContent()
	{
		base.RefreshContent();
		if (guiNotification != null && notificationItem != null)
		{
			SetHeader();
			GuiNotificationTechnologyEnded guiNotificationTechnologyEnded = guiNotification as GuiNotificationTechnologyEnded;
			// Height is reset before rows are reserved, and ArrangeChildren runs at the end, so
			// the table is laid out fresh for the current list.
			ResearchCompleteTable.Height = 0f;
			// Reserves exactly one row per constructible from ResearchCompletePrefab before each
			// row is refreshed by index.
			ResearchCompleteTable.ReserveChildren(guiNotificationTechnologyEnded.Constructibles.Count, ResearchCompletePrefab, "Item");
			ResearchCompleteTable.RefreshChildrenIList(guiNotificationTechnologyEnded.Constructibles, refreshCompletedResearchDelegate);
			Empire empire = playerControllerRepository.ActivePlayerController.Empire as Empire;
			DepartmentOfScience agency = empire.GetAgency<DepartmentOfScience>();
			// Peek reads the head of the queue without removing it; a null result means nothing is
			// queued.
			Construction construction = agency.ResearchQueue.Peek();
			bool hasNextResearch = construction != null;
			if (hasNextResearch)
			{
				TechnologyDefinition technologyDefinition = construction.ConstructibleElement as TechnologyDefinition;
				if (technologyDefinition != null)
				{
					ResearchNextTitle.Text = DepartmentOfScience.GetTechnologyTitle(technologyDefinition);
					ResearchNextIcon.Image = DepartmentOfScience.GetTechnologyImage(technologyDefinition, GuiPanel.IconSize.Small);
					DepartmentOfScience.BuildTechnologyTooltip(technologyDefinition, empire, ResearchNextTitle.AgeTransform.AgeTooltip);
					// The icon gets a copy of the title's tooltip, so both show the same
					// technology details.
					ResearchNextIcon.AgeTransform.AgeTooltip.Copy(ResearchNextTitle.AgeTransform.AgeTooltip);
				}
				ResearchNextTitle.AgeTransform.Visible = true;
				ResearchNextIcon.AgeTransform.Visible = true;
				ResearchNextNothing.AgeTransform.Visible = false;
				// The element name is stored even when the element is not a TechnologyDefinition,
				// so the button still targets it.
				NextButton.OnActivateData = construction.ConstructibleElement.Name;
			}
			else
			{
				ResearchNextTitle.AgeTransform.Visible = false;
				ResearchNextIcon.AgeTransform.Visible = false;
				ResearchNextNothing.AgeTransform.Visible = true;
				// An empty string tells OnNextTechnologyClickCB to open the research screen
				// without focusing a technology.
				NextButton.OnActivateData = string.Empty;
			}
			ResearchCompleteTable.ArrangeChildren();
			// Scrolls back to the top after the new rows have been arranged.
			ContentScrollView.ResetUp();
		}
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		playerControllerRepository = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
		refreshCompletedResearchDelegate = RefreshCompletedResearch;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		yield return base.OnHide(instant);
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		RefreshContent();
	}

	protected override void OnUnloadGame(IGame game)
	{
		playerControllerRepository = null;
		refreshCompletedResearchDelegate = null;
		base.OnUnloadGame(game);
	}

	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		autoPopupToggle.State = guiNotificationSettingsService.AutoPopupNotificationTechnologyEnded;
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		guiNotificationSettingsService.AutoPopupNotificationTechnologyEnded = autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}

	private void OnTechnologyEndedClickCB(GameObject obj)
	{
		Hide();
		AgeControlButton component = obj.GetComponent<AgeControlButton>();
		GameResearchScreen guiPanel = base.GuiService.GetGuiPanel<GameResearchScreen>();
		// The clicked row's button carries the data the research screen is asked to show.
		guiPanel.ShowOrRefresh(component.OnActivateData);
	}

	private void OnNextTechnologyClickCB(GameObject obj)
	{
		Hide();
		AgeControlButton button = obj.GetComponent<AgeControlButton>();
		GameResearchScreen guiPanel = base.GuiService.GetGuiPanel<GameResearchScreen>();
		// Picks between focusing a named technology and opening the screen unfocused.
		if (!string.IsNullOrEmpty(button.OnActivateData))
		{
			guiPanel.ShowOrRefresh(button.OnActivateData);
		}
		else
		{
			guiPanel.ShowOrRefresh();
		}
	}

	private void RefreshCompletedResearch(AgeTransform tableitem, ConstructibleElement constructible, int index)
	{
		TechnologyEndedLine component = tableitem.GetComponent<TechnologyEndedLine>();
		// Each row gets the active player's empire and its DepartmentOfScience, looked up again
		// for every row.
		component.RefreshContent(constructible, playerControllerRepository.ActivePlayerController.Empire as Empire, base.gameObject, playerControllerRepository.ActivePlayerController.Empire.GetAgency<DepartmentOfScience>());
	}
}
