/*
 * Shows the player's active quest in a small panel: its title, its type icon, the first step still
 * in progress, and a button that moves the camera to the quest giver. Bind takes the quest journal
 * and the foreign affairs department from the empire and subscribes to their change events.
 * OnLoadGame subscribes to the global event service for quest updates. Each of these paths ends in
 * RefreshContent, which rebuilds the whole display or hides the frame. Unbind and OnUnloadGame
 * remove the matching handlers, and the button callbacks open the quest screen or focus the
 * camera.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

public class CurrentQuestPanel : GuiPlayerControllerPanel
{
	public AgeTransform Frame;

	public AgePrimitiveLabel QuestTitle;

	public AgePrimitiveImage QuestTypeIcon;

	public QuestStepItem QuestStepItem;

	public AgeControlButton ShowGiverLocationButton;

	public AgePrimitiveImage ShowGiverLocationIcon;

	private DepartmentOfForeignAffairs departmentOfForeignAffairs;

	public QuestJournal QuestJournal { get; private set; }

	public override void RefreshContent()
	{
		base.RefreshContent();

		// Toggle only changes Frame, so the panel's own AgeTransform stays visible and
		// quest-update events can still reach RefreshContent and show the frame again later.
		if (QuestJournal == null || QuestJournal.ActiveQuest == null)
		{
			Toggle(false);
			return;
		}

		if (QuestJournal.ActiveQuest.QuestDefinition == null)
		{
			Cyrotor.Diagnostics.LogError("Active quest can no longer be found");
			Toggle(false);
			return;
		}

		// Steps are indexed by the same positions as StepStates below, so a quest with no steps
		// has nothing to show and is hidden.
		if (QuestJournal.ActiveQuest.QuestDefinition.Steps == null || QuestJournal.ActiveQuest.QuestDefinition.Steps.Length == 0)
		{
			Cyrotor.Diagnostics.LogError("No step found in the quest {0}", new object[]
			{
					this.QuestJournal.ActiveQuest.QuestDefinition.Name
			});
			Toggle(false);
			return;
		}
		Toggle(true);
		// The old step is unbound first, so if no step is in progress the item no longer shows a
		// step from an earlier quest.
		QuestStepItem.Unbind();
		QuestItem.DisplayQuestType(GuiService.GuiPanelHelper, this.QuestJournal.ActiveQuest, Empire, true, null, this.QuestTypeIcon);
		QuestDefinition questDefinition = this.QuestJournal.ActiveQuest.QuestDefinition;
		Cyrotor.Unity.Gui.GuiElement element;
		// The quest name is the key for the localized title; when no entry exists, the raw name is
		// shown instead.
		if (GuiService.GuiPanelHelper.TryGetGuiElement(this.QuestJournal.ActiveQuest.QuestDefinition.Name, out element))
		{
			QuestTitle.Text = element.Title;
		}
		else
		{
			Cyrotor.Diagnostics.LogWarning("Could not find GuiElement for quest: {0}", new object[]
			{
					this.QuestJournal.ActiveQuest.QuestDefinition.Name
			});
			QuestTitle.Text = this.QuestJournal.ActiveQuest.QuestDefinition.Name;
		}
		// Only the first InProgress step is bound. For example, states {Completed, InProgress,
		// InProgress} bind step 1. The index is used in Steps, so Steps must be at least as long
		// as StepStates.
		for (int i = 0; i < this.QuestJournal.ActiveQuest.StepStates.Length; i++)
		{
			if (this.QuestJournal.ActiveQuest.StepStates[i] == QuestState.InProgress)
			{
				QuestStep step = questDefinition.Steps[i];
				QuestStepItem.Bind(this.QuestJournal.ActiveQuest, step, i, Empire, gameObject);
				QuestStepItem.RefreshContent();
				break;
			}
		}
		// The locate button is shown only when the quest giver has a valid world position.
		this.ShowGiverLocationButton.AgeTransform.Visible = (this.QuestJournal.ActiveQuest.GetQuestGiverPosition() != WorldPosition.Invalid);
		// The category string only chooses between the naval and the default giver icon.
		if (this.QuestJournal.ActiveQuest.Category == "NavalQuest")
		{
			this.ShowGiverLocationIcon.Image = AgeManager.Instance.FindDynamicTexture("Gui/DynamicBitmaps/Icons/buttonShowNavalQuestGiver", false);
		}
		else
		{
			this.ShowGiverLocationIcon.Image = AgeManager.Instance.FindDynamicTexture("Gui/DynamicBitmaps/Icons/buttonShowQuestGiver", false);
		}
	}
	public override void Bind(Empire empire)
	{
		// Journal and diplomacy subscriptions are made only when the empire changes; binding the
		// same empire again just refreshes.
		if (this.Empire != empire)
		{
			base.Bind(empire);
			DepartmentOfInternalAffairs agency = this.Empire.GetAgency<DepartmentOfInternalAffairs>();
			if (agency != null)
			{
				this.QuestJournal = agency.QuestJournal;
			}
			if (this.QuestJournal != null)
			{
				this.QuestJournal.ActiveQuestChange += this.QuestJournal_ActiveQuestChange;
			}
			else
			{
				Cyrotor.Diagnostics.LogError("Failed to retrieve the quest journal for empire #{0}.", new object[]
				{
						this.Empire.Index
				});
			}
			this.departmentOfForeignAffairs = this.Empire.GetAgency<DepartmentOfForeignAffairs>();
			if (this.departmentOfForeignAffairs != null)
			{
				this.departmentOfForeignAffairs.DiplomaticRelationStateChange += this.DepartmentOfForeignAffairs_DiplomaticRelationStateChange;
			}
		}
		this.RefreshContent();
	}
	/// <summary>
	/// The journal is cleared after unsubscribing, which makes the event handlers' null checks
	/// return early.
	/// </summary>
	public override void Unbind()
	{
		if (this.QuestJournal != null)
		{
			this.QuestJournal.ActiveQuestChange -= this.QuestJournal_ActiveQuestChange;
			this.QuestJournal = null;
		}
		if (this.departmentOfForeignAffairs != null)
		{
			this.departmentOfForeignAffairs.DiplomaticRelationStateChange -= this.DepartmentOfForeignAffairs_DiplomaticRelationStateChange;
		}
		base.Unbind();
	}
	/// <summary>
	/// The event service handler is tied to the game's load and unload, not to Bind and Unbind, so
	/// it lasts across empire changes.
	/// </summary>
	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null)
		{
			eventService.EventRaise += this.EventService_EventRaise;
		}
		yield break;
	}
	protected override void OnUnloadGame(IGame game)
	{
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null)
		{
			eventService.EventRaise -= this.EventService_EventRaise;
		}
		base.OnUnloadGame(game);
	}
	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.RefreshContent();
		yield break;
	}
	/// <summary>
	/// Events are ignored while the panel is hidden. A refresh happens only for a quest-updated
	/// event whose quest GUID matches the active quest.
	/// </summary>
	private void EventService_EventRaise(object sender, Cyrotor.Unity.Event.EventRaiseEventArgs e)
	{
		if (!base.AgeTransform.Visible)
		{
			return;
		}
		if (this.QuestJournal == null)
		{
			return;
		}
		EventQuestUpdated eventQuestUpdated = e.RaisedEvent as EventQuestUpdated;
		if (eventQuestUpdated != null && this.QuestJournal.ActiveQuest != null && this.QuestJournal.ActiveQuest.GUID == eventQuestUpdated.Quest.GUID)
		{
			this.RefreshContent();
		}
	}
	private void OnCloseQuest(GameObject obj)
	{
		this.QuestJournal.ActiveQuest = null;
	}
	/// <summary>
	/// Opens or refreshes the full quest screen with the active quest as its current quest.
	/// </summary>
	private void OnSelectQuest(GameObject obj)
	{
		GameQuestScreen guiPanel = base.GuiService.GetGuiPanel<GameQuestScreen>();
		guiPanel.CurrentQuest = this.QuestJournal.ActiveQuest;
		guiPanel.ShowOrRefresh(new object[0]);
	}
	/// <summary>
	/// The message is forwarded only when the quest screen is already visible; otherwise nothing
	/// happens.
	/// </summary>
	private void OnShowLocation()
	{
		GameQuestScreen guiPanel = base.GuiService.GetGuiPanel<GameQuestScreen>();
		if (guiPanel.IsVisible)
		{
			guiPanel.gameObject.SendMessage("OnShowLocation");
		}
	}
	/// <summary>
	/// Returns early when there is no active quest or its giver GUID is invalid. The giver position
	/// is then checked again, because a valid GUID can still yield an invalid position.
	/// </summary>
	private void OnLocateQuestGiverCB(GameObject obj)
	{
		if (this.QuestJournal.ActiveQuest == null || !this.QuestJournal.ActiveQuest.QuestGiverGUID.IsValid)
		{
			return;
		}
		WorldPosition questGiverPosition = this.QuestJournal.ActiveQuest.GetQuestGiverPosition();
		if (questGiverPosition != WorldPosition.Invalid)
		{
			IViewService service = Services.GetService<IViewService>();
			Diagnostics.Assert(service != null);
			// The current view's camera must be a world-view controller; the asserts flag it when
			// the service or the controller is missing.
			IWorldViewCameraController worldViewCameraController = service.CurrentView.CameraController as IWorldViewCameraController;
			Diagnostics.Assert(worldViewCameraController != null);
			worldViewCameraController.FocusCameraAt(questGiverPosition, false, true);
			GameQuestScreen guiPanel = base.GuiService.GetGuiPanel<GameQuestScreen>();
			if (guiPanel.IsVisible)
			{
				guiPanel.gameObject.SendMessage("OnShowLocation");
			}
		}
	}
	private void QuestJournal_ActiveQuestChange(object sender, QuestJournalChangeEventArgs e)
	{
		this.RefreshContent();
	}
	private void DepartmentOfForeignAffairs_DiplomaticRelationStateChange(object sender, DiplomaticRelationStateChangeEventArgs e)
	{
		// A missing definition is passed on to RefreshContent, which logs and hides when the
		// definition is gone.
		if (this.QuestJournal != null && this.QuestJournal.ActiveQuest != null && (this.QuestJournal.ActiveQuest.QuestDefinition == null || this.QuestJournal.ActiveQuest.QuestDefinition.IsGlobal))
		{
			this.RefreshContent();
		}
	}
	/// <summary>
	/// Only the inner Frame is shown or hidden, never the panel's own transform.
	/// </summary>
	private void Toggle(bool toggle)
	{
		this.Frame.Visible = toggle;
	}
}
