/*
 * Fills the infiltration-result notification panel from the event attached to the notification.
 * OnShow looks up the spy unit and the infiltrated city by GUID in the game entity repository. It
 * stops early when the notification, the event, the spy or the city is missing, so anything set
 * before that point keeps its new value and anything after it keeps the previous show's value. The
 * Suffered flag chooses between wording for the empire that sent the spy and wording for the
 * empire that was targeted. The anti-spy result then picks the outcome text, tint, portrait
 * overlay and background, and OnShowLocationCB centres the view on the city.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class NotificationPanelInfiltrationActionResult : NotificationPanelBase
{

    #region Editor properties
    public AgeTransform DescriptionGroup;
    public AgeControlScrollView DescriptionSW;
    public AgePrimitiveLabel Description;
        
    // Spy and action
    public AgePrimitiveImage HeroPortrait;
    public AgePrimitiveImage PortraitOverlay;
    public AgePrimitiveImage OverlayBackground;
    public AgePrimitiveImage SubcategoryImage;

    // Show location
    public AgeControl ShowLocationButton;

    // Action description
    public AgeTransform EffectGroup;
    public AgePrimitiveLabel EffectDescription;

    // Outcome description
    public AgePrimitiveLabel OutcomeDescription;
    /// <summary>
    /// Tint for each anti-spy outcome, applied to OutcomeDescription by OnShow's outcome branch.
    /// </summary>
    public Color OutcomeNothingColor;
    public Color OutcomeWoundedColor;
    public Color OutcomeInjuredColor;
    public Color OutcomeCapturedColor;
    #endregion


    /// <summary>
    /// Holds the action's title key from its GuiElement so the description formats later in OnShow
    /// can localize it again.
    /// </summary>
    private string temp = string.Empty;


    public NotificationPanelInfiltrationActionResult()
    {
    }

    /// <summary>
    /// Sets the auto-popup toggle from the stored setting for this notification type.
    /// </summary>
    protected override void DefineAutoPopupStatus()
    {
        base.DefineAutoPopupStatus();
        autoPopupToggle.State = this.guiNotificationSettingsService.AutoPopupNotificationInfiltrationActionResult;
    }

    /// <summary>
    /// Writes the toggle's new state back to the settings service.
    /// </summary>
    protected override void OnSwitchAutoPopupCB(GameObject obj)
    {
        this.guiNotificationSettingsService.AutoPopupNotificationInfiltrationActionResult = autoPopupToggle.State;
        base.DefineAutoPopupStatus();
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        // The base show runs to completion before this panel reads the notification and its item.
        yield return base.OnShow(parameters);

        if (this.guiNotification == null || this.notificationItem == null)
        {
            yield break;
        }
        this.SetHeader();

        GuiNotificationInfiltrationActionResult guiNotificationInfiltrationActionResult = this.guiNotification as GuiNotificationInfiltrationActionResult;
        if (guiNotificationInfiltrationActionResult == null)
        {
            yield break;
        }

        EventInfiltrationActionResult eventInfiltrationActionResult = guiNotificationInfiltrationActionResult.RaisedEvent as EventInfiltrationActionResult;
        if (eventInfiltrationActionResult == null)
        {
            yield break;
        }

        // Get spy
        Unit spy = null;
        IGameEntityRepositoryService gameEntityRepositoryService = base.Game.Services.GetService<IGameEntityRepositoryService>();
        IGameEntity gameEntity = null;
        // A GUID that does not resolve, or resolves to something other than a Unit, leaves spy
        // null and ends the show.
        if (gameEntityRepositoryService.TryGetValue(eventInfiltrationActionResult.InfiltratedHeroUnitGUID, out gameEntity))
        {
            spy = gameEntity as Unit;
        }
        if (spy == null)
        {
            yield break;
        }
        
        // Set spy portrait
        GuiHero guiHero = new GuiHero(spy, null);
        // Default portrait is the spy's own large portrait.
        this.HeroPortrait.Image = guiHero.GetPortraitTexture(GuiPanel.IconSize.Large);

        // Suffered action with no anti spy outcome: the spy stays unknown
        if (eventInfiltrationActionResult.AntiSpyResult == DepartmentOfIntelligence.AntiSpyResult.Nothing && eventInfiltrationActionResult.Suffered)
        {
            this.HeroPortrait.Image = AgeManager.Instance.FindDynamicTexture("Gui/DynamicBitmaps/HeroPortraits/UnknownHeroLarge", false);
        }


        // Get player empire
        IGameService gameService = Services.GetService<IGameService>();
        IPlayerControllerRepositoryService playerControllerRepository = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
        // The active player's empire is used to colorize empire names and to build the action
        // tooltip.
        Empire playerEmpire = playerControllerRepository.ActivePlayerController.Empire as Empire;

        // Get action GUI element
        GuiElement action;
        // The GuiElement key is the action name with a prefix; an action named Sabotage looks up
        // "InfiltrationActionSabotage". If no element matches, the effect line, tooltip and icon
        // are left as they were.
        if (this.GuiService.GuiPanelHelper.TryGetGuiElement("InfiltrationAction" + eventInfiltrationActionResult.InfiltrationAction.Name, out action))
        {
            this.temp = action.Title;
            // The format receives the localized action title and the action's level.
            this.EffectDescription.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%NotificationInfiltrationActionResultEffectFormat"), AgeLocalizer.Instance.LocalizeString(this.temp), eventInfiltrationActionResult.InfiltrationAction.Level);

            IDownloadableContentService dlcService = Services.GetService<IDownloadableContentService>();
            // Stolen amounts are appended only when this content is shared and the action is a
            // resource theft.
            if (dlcService != null && dlcService.IsShared(DownloadableContent19.ReadOnlyName) && eventInfiltrationActionResult.InfiltrationAction is InfiltrationActionOnEmpire_StealResource)
            {
                InfiltrationActionOnEmpire_StealResource stealResourceAction = eventInfiltrationActionResult.InfiltrationAction as InfiltrationActionOnEmpire_StealResource;
                IGuiPanelHelper guiPanelHelperService = Services.GetService<IGuiService>().GuiPanelHelper;
                GuiElement resourceGUI = null;
                if (guiPanelHelperService.TryGetGuiElement(stealResourceAction.ResourceName, out resourceGUI) && resourceGUI is ExtendedGuiElement)
                {
                    ExtendedGuiElement resourceExtendedGUI = resourceGUI as ExtendedGuiElement;
                    // The amount is negated and followed by the resource symbol; with 30 stolen
                    // the text becomes "<effect> (-30<symbol>)".
                    this.EffectDescription.Text = string.Format("{0} ({1}{2})", this.EffectDescription.Text, -eventInfiltrationActionResult.TransferResourceAmount, AgeLocalizer.Instance.LocalizeString(resourceExtendedGUI.SymbolString));
                }
            }
            // The tooltip is filled only when the effect group has a tooltip attached.
            if (this.EffectGroup.AgeTooltip != null)
            {
                this.EffectGroup.AgeTooltip.Content = GuiInfiltrationActionGroup.GenerateInfiltrationElementDescription(playerEmpire, eventInfiltrationActionResult.InfiltrationAction, action);
            }

            // Set icon
            Texture2D texture;
            if (this.GuiService.GuiPanelHelper.TryGetTextureFromIcon(action, GuiPanel.IconSize.Large, out texture))
            {
                this.SubcategoryImage.Image = texture;
            }
            // Centres the effect label and puts the icon just left of it. For a text width of 200,
            // the label offset becomes -100 and the icon offset becomes -100 minus the icon width.
            string description = this.EffectDescription.Text;
            float width = this.EffectDescription.Font.ComputeTextWidth(description.ToString(), false, false);
            this.EffectDescription.AgeTransform.Width = width;
            this.EffectDescription.AgeTransform.PixelOffsetLeft = -(width * 0.5f);
            this.SubcategoryImage.AgeTransform.PixelOffsetLeft = this.EffectDescription.AgeTransform.PixelOffsetLeft - this.SubcategoryImage.AgeTransform.Width;
        }

        // Get city
        City city = null;
        // Reuses gameEntity from the spy lookup. A missing or non-City entity ends the show before
        // the description and outcome are set.
        if (gameEntityRepositoryService.TryGetValue(eventInfiltrationActionResult.InfiltratedCityGUID, out gameEntity))
        {
            city = gameEntity as City;
        }
        if (city == null)
        {
            yield break;
        }

        GuiEmpire guiEmpire = null;
        // When the action was performed by the player, the named empire is the city's owner.
        if (!eventInfiltrationActionResult.Suffered)
        {
            guiEmpire = new GuiEmpire(city.Empire);
        }
        else
        {
            // When the action was suffered, the named empire is the first one whose education
            // department lists the spy among its heroes.
            for (int i = 0; i < ((Game)base.Game).Empires.Length; i++)
            {
                DepartmentOfEducation spyTrainer = ((Game)base.Game).Empires[i].GetAgency<DepartmentOfEducation>();
                if (spyTrainer.Heroes.Contains(spy))
                {
                    guiEmpire = new GuiEmpire(spyTrainer.Empire as Empire);
                    break;
                }
            }
        }

        // Set description, show location for foreign objects
        this.DescriptionSW.ResetUp();
        // City-category actions mention the city and show the location button. Any other category
        // uses empire-level wording and hides the button.
        if (eventInfiltrationActionResult.InfiltrationAction.Category == InfiltrationActionOnCity.ReadonlyActionCategory)
        {
            if (!eventInfiltrationActionResult.Suffered)
            {
                this.Description.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%NotificationInfiltrationActionResultFormatCity"), spy.UnitDesign.LocalizedName, AgeLocalizer.Instance.LocalizeString(this.temp), city.LocalizedName, guiEmpire.GetColorizedLocalizedName(playerEmpire));
            }
            else
            {
                this.Description.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%NotificationInfiltrationActionSufferedFormatCity"), city.LocalizedName, AgeLocalizer.Instance.LocalizeString(this.temp));
            }
            this.ShowLocationButton.AgeTransform.Visible = true;
        }
        else
        {
            if (!eventInfiltrationActionResult.Suffered)
            {
                this.Description.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%NotificationInfiltrationActionResultFormatEmpire"), spy.UnitDesign.LocalizedName, AgeLocalizer.Instance.LocalizeString(this.temp), guiEmpire.GetColorizedLocalizedName(playerEmpire));
            }
            else
            {
                this.Description.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%NotificationInfiltrationActionSufferedFormatEmpire"), AgeLocalizer.Instance.LocalizeString(this.temp));
            }
            this.ShowLocationButton.AgeTransform.Visible = false;
        }
        // The label is at least as tall as the viewport and otherwise fits every line. With a 20
        // px line height and 6 lines against a 100 px viewport, the height is 120.
        this.Description.AgeTransform.Height = Mathf.Max(this.DescriptionSW.Viewport.Height, this.Description.Font.LineHeight * this.Description.TextLines.Count);

        // Set outcome description and portrait overlay
        string immersiveImagePath = string.Empty;
        // The overlay and tint are reset first so that a result with no overlay does not keep the
        // previous show's overlay.
        PortraitOverlay.Image = null;
        this.OutcomeDescription.TintColor = this.OutcomeNothingColor;
        if (eventInfiltrationActionResult.AntiSpyResult == DepartmentOfIntelligence.AntiSpyResult.Nothing)
        {
            this.OutcomeDescription.TintColor = this.OutcomeNothingColor;
            if (!eventInfiltrationActionResult.Suffered)
            {
                this.OutcomeDescription.Text = AgeLocalizer.Instance.LocalizeString("%NotificationInfiltrationActionResultOutcomeNothing");
                immersiveImagePath = "Gui/DynamicBitmaps/Notifications/NotificationInfiltrationActionResultOutcomeNothingLarge";
            }
            else
            {
                this.OutcomeDescription.Text = AgeLocalizer.Instance.LocalizeString("%NotificationInfiltrationActionSufferedOutcomeNothing");
                immersiveImagePath = "Gui/DynamicBitmaps/Notifications/NotificationInfiltrationActionSufferedOutcomeNothingLarge";
            }
        }
        else if (eventInfiltrationActionResult.AntiSpyResult == DepartmentOfIntelligence.AntiSpyResult.Wounded)
        {
            this.OutcomeDescription.TintColor = this.OutcomeWoundedColor;
            if (!eventInfiltrationActionResult.Suffered)
            {
                this.OutcomeDescription.Text = AgeLocalizer.Instance.LocalizeString("%NotificationInfiltrationActionResultOutcomeWounded");
                immersiveImagePath = "Gui/DynamicBitmaps/Notifications/NotificationInfiltrationActionResultOutcomeWoundedLarge";
            }
            else
            {
                this.OutcomeDescription.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%NotificationInfiltrationActionSufferedOutcomeWounded"), spy.UnitDesign.LocalizedName, guiEmpire.GetColorizedLocalizedName(playerEmpire));
                immersiveImagePath = "Gui/DynamicBitmaps/Notifications/NotificationInfiltrationActionSufferedOutcomeWoundedLarge";
            }
            this.PortraitOverlay.Image = AgeManager.Instance.FindDynamicTexture("Gui/AtlasedBitmaps/HeroStatus/heroOverlayWoundedSmall", false);
        }
        else if (eventInfiltrationActionResult.AntiSpyResult == DepartmentOfIntelligence.AntiSpyResult.Injured)
        {
            this.OutcomeDescription.TintColor = this.OutcomeInjuredColor;
            if (!eventInfiltrationActionResult.Suffered)
            {
                this.OutcomeDescription.Text = AgeLocalizer.Instance.LocalizeString("%NotificationInfiltrationActionResultOutcomeInjured");
                immersiveImagePath = "Gui/DynamicBitmaps/Notifications/NotificationInfiltrationActionResultOutcomeWoundedLarge";
            }
            else
            {
                this.OutcomeDescription.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%NotificationInfiltrationActionSufferedOutcomeInjured"), spy.UnitDesign.LocalizedName, guiEmpire.GetColorizedLocalizedName(playerEmpire));
                immersiveImagePath = "Gui/DynamicBitmaps/Notifications/NotificationInfiltrationActionSufferedOutcomeWoundedLarge";
            }
            this.PortraitOverlay.Image = AgeManager.Instance.FindDynamicTexture("Gui/AtlasedBitmaps/HeroStatus/heroOverlayInjuredSmall", false);
        }
        else if (eventInfiltrationActionResult.AntiSpyResult == DepartmentOfIntelligence.AntiSpyResult.Captured)
        {
            // A Captured result where the spy is not actually captured uses the elusive wording
            // and overlay, but still gets the captured tint.
            if (DepartmentOfEducation.IsCaptured(spy))
            {
                this.OutcomeDescription.TintColor = this.OutcomeCapturedColor;
                if (!eventInfiltrationActionResult.Suffered)
                {
                    this.OutcomeDescription.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%NotificationInfiltrationActionResultOutcomeCaptured"), guiEmpire.GetColorizedLocalizedName(eventInfiltrationActionResult.Empire as Empire));
                    immersiveImagePath = "Gui/DynamicBitmaps/Notifications/NotificationInfiltrationActionResultOutcomeCapturedLarge";
                }
                else
                {
                    this.OutcomeDescription.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%NotificationInfiltrationActionSufferedOutcomeCaptured"), spy.UnitDesign.LocalizedName, guiEmpire.GetColorizedLocalizedName(playerEmpire));
                    immersiveImagePath = "Gui/DynamicBitmaps/Notifications/NotificationInfiltrationActionSufferedOutcomeCapturedLarge";
                }
                this.PortraitOverlay.Image = AgeManager.Instance.FindDynamicTexture("Gui/AtlasedBitmaps/HeroStatus/heroOverlayCapturedSmall", false);
            }
            else
            {
                this.OutcomeDescription.TintColor = this.OutcomeCapturedColor;
                if (!eventInfiltrationActionResult.Suffered)
                {
                    this.OutcomeDescription.Text = AgeLocalizer.Instance.LocalizeString("%NotificationInfiltrationActionResultOutcomeCapturedElusive");
                    immersiveImagePath = "Gui/DynamicBitmaps/Notifications/NotificationInfiltrationActionResultOutcomeNothingLarge";
                }
                else
                {
                    this.OutcomeDescription.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%NotificationInfiltrationActionSufferedOutcomeCapturedElusive"), spy.UnitDesign.LocalizedName, guiEmpire.GetColorizedLocalizedName(playerEmpire));
                    immersiveImagePath = "Gui/DynamicBitmaps/Notifications/NotificationInfiltrationActionSufferedOutcomeNothingLarge";
                }
                this.PortraitOverlay.Image = AgeManager.Instance.FindDynamicTexture("Gui/AtlasedBitmaps/HeroStatus/heroOverlayCapturedElusiveSmall", false);
            }
        }
        
        // The dark backing behind the overlay is shown only when an overlay image was set.
        if (this.PortraitOverlay.Image != null)
        {
            this.OverlayBackground.AgeTransform.Visible = true;
        }
        else
        {
            this.OverlayBackground.AgeTransform.Visible = false;
        }

        // Set background
        if (string.IsNullOrEmpty(immersiveImagePath))
        {
            immersiveImagePath = "GUI/DynamicBitmaps/Notifications/NotificationInfiltrationActionResultLarge";
        }
        this.ImmersiveImage.Image = AgeManager.Instance.FindDynamicTexture(immersiveImagePath, false);
    }

    /// <summary>
    /// Resolves the city again from the notification, selects and centres it, hides this panel and
    /// shows the world screen. Nothing happens unless the entity is a City and a view service
    /// exists.
    /// </summary>
    private void OnShowLocationCB(GameObject obj)
    {
        GuiNotificationInfiltrationActionResult guiNotificationInfiltrationActionResult = this.guiNotification as GuiNotificationInfiltrationActionResult;
        if (guiNotificationInfiltrationActionResult != null)
        {
            EventInfiltrationActionResult eventInfiltrationActionResult = guiNotificationInfiltrationActionResult.RaisedEvent as EventInfiltrationActionResult;
            if (eventInfiltrationActionResult != null)
            {
                IGameEntityRepositoryService gameEntityRepositoryService = base.Game.Services.GetService<IGameEntityRepositoryService>();
                IGameEntity gameEntity = null;
                if (gameEntityRepositoryService.TryGetValue(eventInfiltrationActionResult.InfiltratedCityGUID, out gameEntity))
                {
                    IViewService viewService = Services.GetService<IViewService>();
                    if (viewService != null && gameEntity is City)
                    {
                        viewService.SelectAndCenter(gameEntity as City, true);
                        this.Hide(false);
                        this.GuiService.GetGuiPanel<GameWorldScreen>().Show(new object[0]);
                    }
                }
            }
        }
    }
}
