/*
 * Draws one medal as a wedge of a ring. Bind fixes the wedge's start angle and lays the backdrop,
 * medal image, tooltip area and category icon out from it. It then subscribes to the observing
 * empire's quest journal and calls RefreshContent. RefreshContent decides whether the quest is
 * still in progress for that empire or was completed by some empire, and shows either a completion
 * gauge or the winner's logo. Both results are cached in fields. A journal change for the same
 * quest resets the in-progress flag and refreshes. Angles are in degrees, since PlaceIcon converts
 * them with Deg2Rad.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Framework.Reporting;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
public class MedalGuiItem : MonoBehaviour
{
	public AgeTransform AgeTransform;

	public AgePrimitiveSector TooltipDummy;

	public AgePrimitiveSector Backdrop;

	public AgePrimitiveImage MedalCategoryImage;

	public AgePrimitiveSector MedalImage;

	public AgePrimitiveImage OwnerImage;

	public AgePrimitiveSector CompletionGauge;

	public AgeTooltip Tooltip;

	/// <summary>
	/// Angular width of the wedge. The backdrop, medal image and tooltip area all span startAngle
	/// to startAngle plus this value.
	/// </summary>
	public float MedalAngleSpread;

	public float MedalAngleJitter;

	/// <summary>
	/// The gauge begins this far past the wedge's start and ends MedalGaugeEndAngle short of its
	/// end.
	/// </summary>
	public float MedalGaugeStartAngle;

	public float MedalGaugeEndAngle;

	/// <summary>
	/// Offsets from startAngle where the category icon and the winner logo are placed.
	/// </summary>
	public float MedalCategoryAngle;

	public float MedalOwnerAngle;

	private IGameService gameService;

	private IGuiPanelHelper guiPanelHelper;

	private QuestJournal questJournal;

	private Quest quest;

	private Empire empire;

	/// <summary>
	/// Once a winner is found it is kept, and the empire scan in RefreshContent is not run again.
	/// </summary>
	private Empire medalWinner;

	private float startAngle;

	private bool medalInProgress;

	private bool unlocked;

	/// <summary>
	/// The empire must have a DepartmentOfInternalAffairs with a quest journal, since its Change
	/// event is subscribed here.
	/// </summary>
	public void Bind(Quest quest, Empire empire, StaticString eraString, IGameService gameService, IQuestManagementService questManagementService, float currentAngle, bool unlocked)
	{
		this.quest = quest;
		this.empire = empire;
		this.gameService = gameService;
		this.startAngle = currentAngle;
		this.medalWinner = null;
		this.medalInProgress = false;
		this.unlocked = unlocked;
		DepartmentOfInternalAffairs departmentOfInternalAffairs = this.empire.GetAgency<DepartmentOfInternalAffairs>();
		Diagnostics.Assert(departmentOfInternalAffairs != null);
		this.questJournal = departmentOfInternalAffairs.QuestJournal;
		Diagnostics.Assert(this.questJournal != null);
		this.questJournal.Change += new EventHandler<QuestJournalChangeEventArgs>(this.QuestJournal_Change);
		this.Backdrop.MinAngle = this.startAngle;
		this.Backdrop.MaxAngle = this.startAngle + this.MedalAngleSpread;
		this.MedalCategoryImage.AgeTransform.Visible = false;
		this.guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
		// The category key is the quest name with the era string and every Alt removed. For
		// example, QuestFooEra2Alt with eraString Era2 gives QuestFoo.
		StaticString medalCategoryKey = this.quest.Name.ToString().Replace(eraString, string.Empty).Replace("Alt", string.Empty);
		GuiElement guiElement = null;
		if (this.guiPanelHelper.TryGetGuiElement(medalCategoryKey, out guiElement))
		{
			ExtendedGuiElement extendedGuiElement = guiElement as ExtendedGuiElement;
			Texture2D image;
			if (this.guiPanelHelper.TryGetTextureFromIcon(extendedGuiElement, GuiPanel.IconSize.Small, out image))
			{
				this.MedalCategoryImage.Image = image;
				// The category color is kept on the image and later reused to tint the completion
				// gauge.
				this.MedalCategoryImage.TintColor = extendedGuiElement.Color;
				this.MedalCategoryImage.AgeTransform.Visible = true;
			}
		}
		else
		{
			// When the category is missing, the icon stays hidden but is still positioned below.
			Diagnostics.LogError("Can't find medal category {0} for quest {1}", new object[]
			{
				medalCategoryKey,
				this.quest.Name
			});
		}
		this.PlaceIcon(this.MedalCategoryAngle, this.MedalCategoryImage.AgeTransform);
		this.MedalImage.MinAngle = this.startAngle;
		this.MedalImage.MaxAngle = this.startAngle + this.MedalAngleSpread;
		GuiElement medalGuiElement;
		Texture2D medalImage;
		// The Mood-size icon is the first image; RefreshContent swaps in the Large icon when the
		// medal is unlocked.
		if (this.guiPanelHelper.TryGetGuiElement(this.quest.QuestDefinition.Name, out medalGuiElement) && this.guiPanelHelper.TryGetTextureFromIcon(medalGuiElement, GuiPanel.IconSize.Mood, out medalImage))
		{
			this.MedalImage.Image = medalImage;
		}
		// The tooltip area spans the same angles as the medal, so hovering anywhere on the wedge
		// shows the tooltip.
		this.TooltipDummy.MinAngle = this.MedalImage.MinAngle;
		this.TooltipDummy.MaxAngle = this.MedalImage.MaxAngle;
		this.RefreshContent(unlocked);
	}

	public void RefreshContent(bool unlocked)
	{
		// Only the first step drives progress, so Steps must hold at least one entry.
		QuestStep questStep = this.quest.QuestDefinition.Steps[0];
		if (this.Tooltip != null)
		{
			this.Tooltip.Class = "Medal";
			this.Tooltip.Content = this.quest.Name;
			this.Tooltip.ClientData = this.quest;
		}
		float progress = 0f;
		// The lookup runs only while neither state is cached.
		if (this.medalWinner == null && !this.medalInProgress)
		{
			if (this.questJournal != null)
			{
				ReadOnlyCollection<Quest> inProgressQuests = this.questJournal.Read(QuestState.InProgress);
				// In progress means the observing empire's journal lists a quest with the same
				// name as in progress.
				this.medalInProgress = (inProgressQuests != null && (from quest in inProgressQuests
				where quest.Name == this.quest.Name
				select quest).Any<Quest>());
			}
			if (!this.medalInProgress)
			{
				// Empires are scanned in order, and the first one whose completed list holds a
				// quest with this name becomes the winner.
				foreach (Empire empire in (this.gameService.Game as Game).Empires)
				{
					DepartmentOfInternalAffairs departmentOfInternalAffairs = empire.GetAgency<DepartmentOfInternalAffairs>();
					if (departmentOfInternalAffairs != null && departmentOfInternalAffairs.QuestJournal != null)
					{
						ReadOnlyCollection<Quest> completedQuests = departmentOfInternalAffairs.QuestJournal.Read(QuestState.Completed);
						if (completedQuests != null)
						{
							Quest completedQuest = (from quest in completedQuests
							where quest.Name == this.quest.Name
							select quest).FirstOrDefault<Quest>();
							if (completedQuest != null)
							{
								this.medalWinner = empire;
								break;
							}
						}
					}
				}
			}
		}
		if (this.medalInProgress)
		{
			float stepProgressionValueByName = this.quest.GetStepProgressionValueByName(questStep.Name);
			float endValue = this.quest.GetStepProgressionRangeByName(questStep.Name).EndValue;
			// For example, a step value of 3 with an end value of 4 gives 0.75. The result is
			// clamped into 0 to 1.
			progress = Mathf.Clamp(stepProgressionValueByName / endValue, 0f, 1f);
			this.CompletionGauge.AgeTransform.Visible = true;
			this.OwnerImage.AgeTransform.Visible = false;
		}
		else if (this.medalWinner != null)
		{
			this.CompletionGauge.AgeTransform.Visible = false;
			GuiEmpire guiEmpire = new GuiEmpire(this.medalWinner);
			this.OwnerImage.Image = guiEmpire.GetImageTexture(GuiPanel.IconSize.LogoSmall, this.empire);
			this.OwnerImage.TintColor = Color.black;
			this.Backdrop.TintColor = guiEmpire.Color;
			this.OwnerImage.AgeTransform.Visible = true;
			this.PlaceIcon(this.MedalOwnerAngle, this.OwnerImage.AgeTransform);
		}
		else
		{
			// With neither state, an error is logged and the method returns before the gauge and
			// the medal image are touched.
			Diagnostics.LogError("Medal Quest {0} was not found anywhere", new object[]
			{
				this.quest.Name
			});
			return;
		}
		if (this.CompletionGauge.AgeTransform.Visible)
		{
			this.CompletionGauge.MinAngle = this.startAngle + this.MedalGaugeStartAngle;
			// The gauge grows from its start offset toward the far inset. For example, with
			// startAngle 0, spread 30, gauge start 2, gauge end 3 and progress 0.5, the gauge runs
			// from 2 to 2 + (30 − 3 − 2) × 0.5 = 14.5.
			this.CompletionGauge.MaxAngle = this.startAngle + this.MedalGaugeStartAngle + (this.MedalAngleSpread - this.MedalGaugeEndAngle - this.MedalGaugeStartAngle) * progress;
			this.CompletionGauge.TintColor = this.MedalCategoryImage.TintColor;
		}
		// An unlocked medal is fully opaque and uses the Large icon. A locked one is drawn at half
		// alpha with its current image.
		if (unlocked)
		{
			this.MedalImage.AgeTransform.Alpha = 1f;
			GuiElement guiElement;
			Texture2D image;
			if (this.guiPanelHelper.TryGetGuiElement(this.quest.QuestDefinition.Name, out guiElement) && this.guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Large, out image))
			{
				this.MedalImage.Image = image;
				return;
			}
		}
		else
		{
			this.MedalImage.AgeTransform.Alpha = 0.5f;
		}
	}

	/// <summary>
	/// Only changes to this quest matter. Clearing medalInProgress makes RefreshContent look again,
	/// unless a winner is already cached.
	/// </summary>
	private void QuestJournal_Change(object sender, QuestJournalChangeEventArgs e)
	{
		if (this.quest != null && e.Quest != null && e.Quest.Name == this.quest.Name)
		{
			this.medalInProgress = false;
			this.RefreshContent(this.unlocked);
		}
	}

	/// <summary>
	/// Places an icon on the ring midway between the backdrop's two radii, which act as fractions
	/// of half the width and half the height. The angle runs clockwise from the top: 0 puts the
	/// icon straight above the center and 90 to its right. For example, width 200 with radii 0.8
	/// and 1.0 gives radiusX = 0.9 × 100 = 90. The transform is then shifted by half its size so
	/// the icon's center lands on that point.
	/// </summary>
	private void PlaceIcon(float iconAngle, AgeTransform iconTransform)
	{
		float centerX = this.AgeTransform.Width * 0.5f;
		float centerY = this.AgeTransform.Height * 0.5f;
		float radiusX = (this.Backdrop.MinRadius + this.Backdrop.MaxRadius) * 0.5f * this.AgeTransform.Width * 0.5f;
		float radiusY = (this.Backdrop.MinRadius + this.Backdrop.MaxRadius) * 0.5f * this.AgeTransform.Height * 0.5f;
		float angle = this.startAngle + iconAngle;
		float iconCenterX = centerX + radiusX * Mathf.Cos(Mathf.Deg2Rad * (90f - angle));
		float iconCenterY = centerY - radiusY * Mathf.Sin(Mathf.Deg2Rad * (90f - angle));
		iconTransform.X = iconCenterX - 0.5f * iconTransform.Width;
		iconTransform.Y = iconCenterY - 0.5f * iconTransform.Height;
	}
}
