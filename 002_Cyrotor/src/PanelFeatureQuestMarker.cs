/*
 * Lists the titles of the quests whose markers are bound to the entity in the context, limited to
 * quests of the active player's empire. A village context is replaced by its point of interest.
 * Each marker's quest is looked up, checked against the empire's bit mask, and matched to a GUI
 * element whose localized title is appended as a line. The panel height follows the description,
 * which adjusts to its content. The panel is hidden when no title was added.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;

public class PanelFeatureQuestMarker : GuiPanelFeature
{
	public AgePrimitiveLabel Title;

	public AgePrimitiveLabel Description;

	public override StaticString InternalName
	{
		get
		{
			return "QuestMarker";
		}
		protected set
		{
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		IQuestManagementService questManagementService = base.Game.Services.GetService<IQuestManagementService>();
		IQuestRepositoryService questRepositoryService = base.Game.Services.GetService<IQuestRepositoryService>();
		IPlayerControllerRepositoryService playerControllerRepositoryService = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
		bool filled = false;
		IGameEntity gameEntity = null;
		if (context is Village)
		{
			gameEntity = (context as Village).PointOfInterest;
		}
		else if (context is IGameEntity)
		{
			gameEntity = (context as IGameEntity);
		}
		// The description's height is zeroed and then allowed to grow to its content, so the panel
		// height computed at the end reflects only the text built here.
		this.Description.AgeTransform.Height = 0f;
		this.Description.AdjustHeightToContent = true;
		if (gameEntity != null)
		{
			this.Description.Text = string.Empty;
			IEnumerable<QuestMarker> questMarkers = questManagementService.GetMarkersByBoundTargetGUID(gameEntity.GUID);
			if (questMarkers != null && questMarkers.Count() > 0)
			{
				// The last marker's GUID determines where the trailing newline is left out, so
				// titles end up joined by newlines.
				GameEntityGUID lastQuestMarkerGUID = questMarkers.Last().GUID;
				foreach (QuestMarker questMarker in questMarkers)
				{
					// A marker counts only when its quest exists, the quest's empire bits overlap
					// the active empire's bits, and a GUI element is registered under the quest
					// definition's name.
					if (questRepositoryService.TryGetValue(questMarker.QuestGUID, out var quest) && (quest.EmpireBits & playerControllerRepositoryService.ActivePlayerController.Empire.Bits) > 0 && GuiService.GuiPanelHelper.TryGetGuiElement(quest.QuestDefinition.Name, out var guiElement))
					{
						filled = true;
						this.Description.Text += AgeLocalizer.Instance.LocalizeString(guiElement.Title);
						if (questMarker.GUID != lastQuestMarkerGUID)
						{
							this.Description.Text += "\n";
						}
					}
				}
			}
		}
		yield return base.OnShow(parameters);
		if (!filled)
		{
			this.Description.Text = string.Empty;
			base.AgeTransform.Visible = false;
		}
		// The panel height is the description's height plus its top and bottom offsets and
		// margins, and it is computed after the base show.
		base.AgeTransform.Height = this.Description.AgeTransform.PixelOffsetTop + this.Description.AgeTransform.PixelMarginTop + this.Description.AgeTransform.Height + this.Description.AgeTransform.PixelOffsetBottom + this.Description.AgeTransform.PixelMarginBottom;
	}
}
