/*
 * Fills one quest row in a quest list and routes its clicks back to a client object.
 * RefreshContent stores the quest and client, then sets the title and image from the quest's GUI
 * element, a status icon chosen by quest state, the type title and icon through DisplayQuestType,
 * a count of completed steps, and the selection and pin toggles. DisplayQuestType is static and
 * takes its label and image as arguments, so it needs no QuestItem instance. OnLocateQuestGiverCB
 * moves the world camera to the quest giver and tells the client.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class QuestItem : UnityEngine.MonoBehaviour
{
    public AgeTransform AgeTransform;
    public AgePrimitiveImage DescriptionImage;
    public AgePrimitiveImage StatusIcon;
    public AgePrimitiveLabel Title;
    public AgePrimitiveLabel StepsStatus;
    public AgePrimitiveImage TypeIcon;
    public AgePrimitiveLabel TypeTitle;
    public AgeControlToggle SelectionHighlight;
    public AgeControlButton ShowGiverLocationButton;
    public AgePrimitiveImage ShowGiverLocationIcon;
    public AgeControlToggle PinToggle;
    public AgeTransform PinImage;

    private GameObject client;

    public Quest Quest { get; private set; }

    public static void DisplayQuestType(IGuiPanelHelper helper, Quest quest, Empire empire, bool smallIcon, AgePrimitiveLabel typeTitle, AgePrimitiveImage typeIcon)
    {
        // Main quests get the given empire's faction logo as their type icon.
        bool isMainQuest = quest.QuestDefinition.Category == QuestDefinition.CategoryMainQuest;
        string elementName = "QuestType" + quest.QuestDefinition.SubCategory;

        // Icon and title are cleared first, so a missing GUI element leaves them blank instead of
        // showing the previous quest's values.
        typeIcon.Image = null;

        if (typeTitle != null)
        {
            typeTitle.Text = string.Empty;
            if (typeTitle.AgeTransform.AgeTooltip != null)
            {
                typeTitle.AgeTransform.AgeTooltip.Content = string.Empty;
            }
        }

        if (isMainQuest == true)
        {
            typeIcon.Image = new GuiEmpire(empire).GuiFaction.GetImageTexture((smallIcon == false) ? GuiPanel.IconSize.LogoLarge : GuiPanel.IconSize.LogoSmall, false);
        }

        GuiElement element;
        if (helper.TryGetGuiElement(elementName, out element) == true)
        {
            if (typeTitle != null)
            {
                typeTitle.Text = element.Title;
                if (typeTitle.AgeTransform.AgeTooltip != null)
                {
                    typeTitle.AgeTransform.AgeTooltip.Content = element.Description;
                }
            }

            // The type element's icon is used only when no faction logo was set, so for main
            // quests the logo wins.
            if (typeIcon.Image == null)
            {
                Texture2D texture2D;
                // smallIcon picks Small over Large here, matching the choice of LogoSmall over
                // LogoLarge above.
                if (helper.TryGetTextureFromIcon(element, (smallIcon == false) ? GuiPanel.IconSize.Large : GuiPanel.IconSize.Small, out texture2D))
                {
                    typeIcon.Image = texture2D;
                }
            }
        }
    }

    public void RefreshContent(Quest quest, GameObject client, Empire empire, bool selected, bool active)
    {
        this.Quest = quest;
        this.client = client;

        IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
        Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");

        GuiElement guiElement = null;
        ExtendedGuiElement extendedGuiElement = null;

        if (guiPanelHelper.TryGetGuiElement(quest.QuestDefinition.Name, out guiElement))
        {
            // Both branches read Icons.Default, so extended and plain elements give the same
            // image.
            extendedGuiElement = (guiElement as ExtendedGuiElement);
            if (extendedGuiElement != null)
            {
                this.DescriptionImage.Image = AgeManager.Instance.FindDynamicTexture(extendedGuiElement.Icons.Default, false);
            }
            else
            {
                this.DescriptionImage.Image = AgeManager.Instance.FindDynamicTexture(guiElement.Icons.Default, false);
            }
            this.Title.Text = guiElement.Title;
        }
        else
        {
            // Without a GUI element, the raw definition name becomes the title and the image is
            // cleared.
            this.DescriptionImage.Image = null;
            this.Title.Text = (string)this.Quest.QuestDefinition.Name;
        }

        // guiElement is reused for the status; for any state other than these three it still holds
        // the quest's own element or null, and the status icon takes its description and icon from
        // that.
        switch (this.Quest.QuestState)
        {
            case QuestState.InProgress:
                guiPanelHelper.TryGetGuiElement("QuestStatusCurrent", out guiElement);
                break;
            case QuestState.Completed:
                guiPanelHelper.TryGetGuiElement("QuestStatusComplete", out guiElement);
                break;
            case QuestState.Failed:
                guiPanelHelper.TryGetGuiElement("QuestStatusFailed", out guiElement);
                break;
        }

        Texture2D texture2D;

        if (guiElement != null)
        {
            this.StatusIcon.AgeTransform.AgeTooltip.Content = guiElement.Description;
            if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out texture2D))
            {
                this.StatusIcon.Image = texture2D;
            }
            extendedGuiElement = (guiElement as ExtendedGuiElement);
            if (extendedGuiElement != null)
            {
                // Only an ExtendedGuiElement recolors the status icon and the title; otherwise
                // their tint is left unchanged.
                this.StatusIcon.TintColor = extendedGuiElement.Color;
                this.Title.TintColor = extendedGuiElement.Color;
            }
        }
        DisplayQuestType(guiPanelHelper, quest, empire, true, this.TypeTitle, this.TypeIcon);

        // Counts completed steps, e.g. the states Completed, InProgress, Completed show 2/3.
        int completedStepCount = 0;
        for (int i = 0; i < this.Quest.StepStates.Length; i++)
        {
            if (this.Quest.StepStates[i] == QuestState.Completed)
            {
                completedStepCount++;
            }
        }
        this.StepsStatus.Text = completedStepCount.ToString() + "/" + this.Quest.StepStates.Length.ToString();

        // The locate button is visible only when the giver has a valid world position, which
        // OnLocateQuestGiverCB checks again.
        this.ShowGiverLocationButton.AgeTransform.Visible = quest.GetQuestGiverPosition() != WorldPosition.Invalid;

        // Quests whose Category is NavalQuest use the naval giver icon; all others use the
        // standard one.
        if(this.Quest.Category == "NavalQuest")
            this.ShowGiverLocationIcon.Image = AgeManager.Instance.FindDynamicTexture("Gui/DynamicBitmaps/Icons/buttonShowNavalQuestGiver", false);
        else
            this.ShowGiverLocationIcon.Image = AgeManager.Instance.FindDynamicTexture("Gui/DynamicBitmaps/Icons/buttonShowQuestGiver", false);

        this.SelectionHighlight.State = selected;
        // Selecting the row calls OnSelectQuest on client with the quest as data.
        this.SelectionHighlight.OnSwitchObject = client;
        this.SelectionHighlight.OnSwitchMethod = "OnSelectQuest";
        this.SelectionHighlight.OnSwitchDataObject = quest;

        // The pin toggle can be used only while the quest is in progress, but it still shows the
        // active state for other quests.
        this.PinToggle.AgeTransform.Enable = this.Quest.QuestState == QuestState.InProgress;
        // Active pins run the image's modifiers; inactive ones stop them and restore scale and
        // alpha to 1, so the image is not left partway through an animation.
        if (active == true)
        {
            this.PinImage.StartAllModifiers(true, false);
        }
        else
        {
            this.PinImage.ResetAllModifiers(true, false);
            this.PinImage.UniformScale = 1f;
            this.PinImage.Alpha = 1f;
        }
        this.PinToggle.State = active;
        this.PinToggle.OnSwitchObject = client;
        this.PinToggle.OnSwitchMethod = "OnPinQuestCB";
        this.PinToggle.OnSwitchDataObject = quest;
    }

    public void Unbind()
    {
    }

    protected virtual void OnDestroy()
    {
        this.Unbind();
    }

    private void OnLocateQuestGiverCB(GameObject obj)
    {
        // Returns when there is no quest or when its giver GUID is not valid.
        if (this.Quest == null || !this.Quest.QuestGiverGUID.IsValid == true)
        {
            return;
        }

        WorldPosition worldPosition = this.Quest.GetQuestGiverPosition();
        if (worldPosition != WorldPosition.Invalid)
        {
            IViewService viewService = Services.GetService<IViewService>();
            Diagnostics.Assert(viewService != null);
            IWorldViewCameraController worldViewCameraController = viewService.CurrentView.CameraController as IWorldViewCameraController;
            Diagnostics.Assert(worldViewCameraController != null);
            // The camera focuses on the giver's position, and only after that does client, if set,
            // receive OnShowLocation.
            worldViewCameraController.FocusCameraAt(worldPosition, false, true);

            if (this.client != null)
            {
                this.client.SendMessage("OnShowLocation");
            }
        }
    }
}
