/// <summary>
/// Displays one hero on a card. Bind attaches a GuiHero, resolves the owning empire, falling back
/// to the active player's empire, and wires the toggle, double-click and inspection callbacks to
/// the client object or to this card. RefreshContent then fills each optional widget from the
/// hero's data through the private Display methods. Most of those methods check their widgets for
/// null before writing. The GuiHero setter moves the Refreshed subscription from the old unit to
/// the new one, so the card redraws whenever its hero refreshes. Unbind clears the callback target,
/// the repository and the hero, which also drops that subscription.
/// </summary>
public class HeroCard : UnityEngine.MonoBehaviour
{
    public const float FineHealthThreshold = 0.75f;
    public const float InjuredHealthThreshold = 0.25f;

    public AgePrimitiveImage HeroPortrait;
    public AgePrimitiveLabel HeroName;
    public AgePrimitiveLabel HeroClass;
    public AgePrimitiveLabel HeroFaction;
    public AgePrimitiveSector XPGauge;
    public AgePrimitiveLabel XPValue;
    public AgePrimitiveLabel LevelValue;
    public AgeTransform LevelUpImage;
    public AgeTransform HealthGroup;
    public AgePrimitiveImage HealthGauge;
    public AgePrimitiveSector HealthCircularGauge;
    public AgePrimitiveSector HealthCircularGaugeBackground;
    public AgePrimitiveImage HealthIcon;
    public AgePrimitiveLabel HealthValue;
    public AgeTransform DisabledGroup;
    public AgePrimitiveLabel RestoreTurnsLabel;
    public AgePrimitiveLabel UpkeepValue;
    public AgePrimitiveImage AssignmentIcon;
    public AgePrimitiveLabel AssignmentTitle;
    public AgeTransform AssignmentLockGroup;
    public AgePrimitiveLabel AssignmentLockTurnsLabel;
    public AgeTransform DetaineeTypeGroup;
    public AgePrimitiveLabel DetaineeTypeLabel;
    public AgeTransform DetaineeOwnerGroup;
    public AgePrimitiveLabel DetaineeOwnerLabel;
    public AgeTransform EmbarkedImage;
    public AgeControlToggle HeroToggle;
    public AgeControlButton DoubleClickButton;
    public AgeControlButton HeroInspectionButton;
    public AgeTransform SelectionFrame;
    public AgeTransform Foreground;
    /// <summary>
    /// When set, DisplayNameAndPortrait tints the hero name with the owner's color.
    /// </summary>
    public bool UseEmpireColor;


    private GuiHero guiHero;
    private IPlayerControllerRepositoryService playerControllerRepository;

    /// <summary>
    /// Scratch target for the truncated no-hero title that AgeUtils.TruncateString writes in
    /// RefreshContent.
    /// </summary>
    string temp = string.Empty;
	
	/// <summary>
    /// Gets the <see cref="AgeTransform"/> component attached to this object.
    /// </summary>
    public AgeTransform AgeTransform
    {
        // Looks up the component on every access; if the component is missing, the assertion fires
        // and null is returned.
        get
        {
            AgeTransform ageTransform = this.GetComponent<AgeTransform>();
            if (ageTransform == null)
            {
                Cyrotor.Diagnostics.Assert(ageTransform != null, "The HeroCard does not contain a AgeTransform component");
            }

            return ageTransform;
        }
    }

    public GuiHero GuiHero
    {
        get
        {
            return this.guiHero;
        }

        // Unsubscribing before guiHero is replaced stops a previous unit from calling
        // Hero_Refreshed on this card. Subscribing is skipped when the new hero or its Unit is
        // null.
        private set
        {
            if (this.guiHero != null && this.guiHero.Unit != null)
            {
                this.guiHero.Unit.Refreshed -= this.Hero_Refreshed;
            }

            this.guiHero = value;

            if (this.guiHero != null && this.guiHero.Unit != null)
            {
                this.guiHero.Unit.Refreshed += this.Hero_Refreshed;
            }
        }
    }

    public Unit Hero
    {
        // Returns null when no GuiHero is bound; otherwise it defers to TryGetUnit.
        get
        {
            if (this.GuiHero == null)
            {
                return null;
            }

            return this.GuiHero.TryGetUnit();
        }
    }

    public Empire Owner { get; set; }
	
	/// <summary>
	/// Wraps the unit in a new GuiHero. A null hero does nothing and leaves any current binding in
	/// place.
	/// </summary>
	public void Bind(Unit hero, Empire owner, UnityEngine.GameObject client = null)
    {
        if (hero != null)
        {
            this.Bind(new GuiHero(hero), owner, client);
        }
    }

    public void Bind(GuiHero guiHero, Empire owner, UnityEngine.GameObject client = null)
    {
        // Rebinding unbinds first, so the old unit's Refreshed handler is removed and the toggle's
        // callback target is cleared.
        if (this.GuiHero != null)
        {
            this.Unbind();
        }

        this.GuiHero = guiHero;
        this.Owner = owner;

        Cyrotor.Unity.Game.IGameService gameService;
        gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
        // The repository is kept for DisplayUpkeep, which reads the active player's empire for
        // captured heroes.
        this.playerControllerRepository = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
        // A null owner falls back to the active player's empire. The IsCaptured and IsPrisoner
        // checks and the owner-dependent Display methods then use that empire.
        if (this.Owner == null)
        {
            this.Owner = this.playerControllerRepository.ActivePlayerController.Empire as Empire;
        }

        if (this.HeroToggle != null)
        {
            this.HeroToggle.State = false;
            // The toggle is reset to off on every bind, and its switches are dispatched by name to
            // an OnHeroToggle method on the client object.
            this.HeroToggle.OnSwitchMethod = "OnHeroToggle";
            this.HeroToggle.OnSwitchObject = client;
        }

        if (this.DoubleClickButton != null)
        {
            this.DoubleClickButton.OnDoubleClickObject = client;
        }

        if (this.HeroInspectionButton != null)
        {
            // With a hero, the button inspects that hero through this card's OnHeroInspectionCB.
            // With no hero but a client, it calls the client's OnAssignHeroCB. With neither, the
            // button is hidden.
            if (this.GuiHero != null)
            {
                this.HeroInspectionButton.AgeTransform.Visible = true;
                this.HeroInspectionButton.OnActivateMethod = "OnHeroInspectionCB";
                this.HeroInspectionButton.OnActivateObject = this.gameObject;
            }
            else if (client != null)
            {
                this.HeroInspectionButton.AgeTransform.Visible = true;
                this.HeroInspectionButton.OnActivateMethod = "OnAssignHeroCB";
                this.HeroInspectionButton.OnActivateObject = client;
            }
            else
            {
                this.HeroInspectionButton.AgeTransform.Visible = false;
            }
        }
    }

    public void Unbind()
    {
        if (this.HeroToggle != null)
        {
            this.HeroToggle.OnSwitchObject = null;
        }

        this.playerControllerRepository = null;
        // Clearing GuiHero through the property also unsubscribes from the unit's Refreshed event.
        this.GuiHero = null;
    }
	
    /// <summary>
    /// isColossusArmy matters only for an empty card, where it hides the inspection button.
    /// </summary>
    public void RefreshContent(bool isColossusArmy = false)
    {
        if (this.GuiHero != null)
        {
            if (this.HealthGauge != null)
            {
                this.HealthGauge.AgeTransform.Visible = true;
            }

            if (this.HeroInspectionButton != null)
            {
                this.HeroInspectionButton.AgeTransform.Visible = true;
            }

            this.DisplayNameAndPortrait();
            this.DisplayFaction();
            this.DisplayClass();
            this.DisplayXPAndLevel();
            this.DisplayCapturedGroup();
            // An injured hero shows the disabled group with its recovery turns in place of the
            // health gauges; the two Display methods switch both groups in opposite ways.
            if (this.GuiHero.IsInjured)
            {
                this.DisplayDisabledGroup();
            }
            else
            {
                this.DisplayHealthGroup();
            }
            this.DisplayUpkeep();
            this.DisplayAssignment();
            this.DisplayEmbarked();
        }
        else
        {
            if (this.HeroPortrait != null)
            {
                this.HeroPortrait.AgeTransform.Visible = false;
            }

            if (this.HealthGauge != null)
            {
                this.HealthGauge.AgeTransform.Visible = false;
            }

            if (this.LevelUpImage != null)
            {
                this.LevelUpImage.Visible = false;
            }

            if (this.HeroName != null)
            {
                // The full no-hero title is measured against the label width. If it overflows, the
                // short title is truncated to fit instead; otherwise the unlocalized key is
                // assigned as the text.
                if (this.HeroName.Font.ComputeTextWidth(AgeLocalizer.Instance.LocalizeString("%NoHeroTitle"), this.HeroName.ForceCaps, false) > this.HeroName.AgeTransform.Width)
                {
                    AgeUtils.TruncateString(AgeLocalizer.Instance.LocalizeString("%NoHeroShortTitle"), this.HeroName, out this.temp);
                    this.HeroName.Text = this.temp;
                }
                else
                {
                    this.HeroName.Text = "%NoHeroTitle";
                }
            }

            if (isColossusArmy && this.HeroInspectionButton != null)
            {
                this.HeroInspectionButton.AgeTransform.Visible = false;
            }
        }
    }

    private void Hero_Refreshed(object sender)
    {
        // Redraws only while the card is visible, so hidden cards skip the work when their unit
        // refreshes.
        if (this.AgeTransform.Visible)
        {
            this.RefreshContent(false);
        }
    }

    private void OnHeroInspectionCB(UnityEngine.GameObject obj)
    {
        if (this.GuiHero != null)
        {
            // When the hero's garrison is in an encounter, the inspection panel is opened with the
            // extra "readonly" argument.
            if (this.GuiHero.Unit != null && this.GuiHero.Unit.Garrison != null && this.GuiHero.Unit.Garrison.IsInEncounter)
            {
                Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Gui.IGuiService>().Show(typeof(HeroInspectionModalPanel), this.GuiHero.Unit, "readonly");
            }
            else
            {
                Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Gui.IGuiService>().Show(typeof(HeroInspectionModalPanel), this.GuiHero.Unit);
            }
        }
    }

    private void DisplayAssignment()
    {
        // Chooses one state in this order: captured, prisoner, ongoing infiltration, otherwise
        // normal. The first three fill the lock group themselves and return early. The trailing
        // lock block therefore runs only for the normal state or when the icon or title widget is
        // missing.
        if (this.AssignmentIcon != null && this.AssignmentTitle != null)
        {
            string titleText;
            string tooltipContent;
            UnityEngine.Texture2D iconTexture;

            if (this.GuiHero.IsCaptured(Owner))
            {
                this.GuiHero.ComputeLocalized(GuiHero.HeroStateType.Captured, out titleText, out tooltipContent, out iconTexture);
                this.AssignmentTitle.Text = titleText;
                this.AssignmentTitle.AgeTransform.AgeTooltip.Content = tooltipContent;
                this.AssignmentIcon.AgeTransform.AgeTooltip.Content = tooltipContent;
                this.AssignmentIcon.Image = iconTexture;

                // Compute remaining turns
                DepartmentOfEducation doe = Owner.GetAgency<DepartmentOfEducation>();
                // Turns for captured and prisoner heroes come from the owner's
                // DepartmentOfEducation, keyed by the hero's GUID.
                float lockedTurns = doe.GetNumberOfTurnBeforeRelease(this.Hero.GUID);
                // Locking...
                if (this.AssignmentLockGroup != null && this.AssignmentLockTurnsLabel != null)
                {
                    this.AssignmentLockGroup.Visible = true;
                    string remainingTurns = GuiFormater.FormatGui(lockedTurns);
                    this.AssignmentLockTurnsLabel.Text = remainingTurns;
                    this.AssignmentLockGroup.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%AcademyCapturedForNTurnsDescription").Replace("$NumberOfTurns", remainingTurns);
                }

                return;
            }
            else if (this.GuiHero.IsPrisoner(Owner))
            {
                this.GuiHero.ComputeLocalized(GuiHero.HeroStateType.Prisoner, out titleText, out tooltipContent, out iconTexture);
                this.AssignmentTitle.Text = titleText;
                this.AssignmentTitle.AgeTransform.AgeTooltip.Content = tooltipContent;
                this.AssignmentIcon.AgeTransform.AgeTooltip.Content = tooltipContent;
                this.AssignmentIcon.Image = iconTexture;

                // Compute remaining turns
                DepartmentOfEducation doe = Owner.GetAgency<DepartmentOfEducation>();
                float lockedTurns = doe.GetNumberOfTurnBeforeRelease(this.Hero.GUID);
                // Locking...
                if (this.AssignmentLockGroup != null && this.AssignmentLockTurnsLabel != null)
                {
                    this.AssignmentLockGroup.Visible = true;
                    string remainingTurns = GuiFormater.FormatGui(lockedTurns);
                    this.AssignmentLockTurnsLabel.Text = remainingTurns;
                    this.AssignmentLockGroup.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%AcademyPrisonerForNTurnsDescription").Replace("$NumberOfTurns", remainingTurns);
                }

                return;
            }
            else if (Owner != null)
            {
                DepartmentOfIntelligence doi = Owner.GetAgency<DepartmentOfIntelligence>();

                IGarrison infiltratedGarrison = null;
                InfiltrationProcessus.InfiltrationState infiltrationState = InfiltrationProcessus.InfiltrationState.None;
                // Only an ongoing infiltration changes the display; a spy in any other
                // infiltration state is shown as normal.
                if (doi != null && doi.TryGetGarrisonForSpy(this.Hero, out infiltratedGarrison, out infiltrationState) && infiltrationState == InfiltrationProcessus.InfiltrationState.OnGoing)
                {
                    this.GuiHero.ComputeLocalized(GuiHero.HeroStateType.Infiltration, out titleText, out tooltipContent, out iconTexture);
                    // The infiltration title carries a $Garrison placeholder, which is replaced
                    // with the infiltrated garrison's localized name.
                    titleText = titleText.Replace("$Garrison", infiltratedGarrison.LocalizedName);
                    this.AssignmentTitle.Text = titleText;
                    this.AssignmentTitle.AgeTransform.AgeTooltip.Content = tooltipContent;
                    this.AssignmentIcon.AgeTransform.AgeTooltip.Content = tooltipContent;
                    this.AssignmentIcon.Image = iconTexture;

                    // Locking...
                    if (this.AssignmentLockGroup != null && this.AssignmentLockTurnsLabel != null)
                    {
                        // Infiltration turns come from the GuiHero, not from the department used
                        // for detainees.
                        float lockedTurns = this.GuiHero.InfiltrationTurnsRemaining;
                        this.AssignmentLockGroup.Visible = true;
                        string remainingTurns = GuiFormater.FormatGui(lockedTurns);
                        this.AssignmentLockTurnsLabel.Text = remainingTurns;
                        this.AssignmentLockGroup.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%HeroInfiltrationLockedTurnsDescription").Replace("$NumberOfTurns", remainingTurns);
                    }

                    return;
                }
                else
                {
                    this.GuiHero.ComputeLocalized(GuiHero.HeroStateType.Normal, out titleText, out tooltipContent, out iconTexture);
                    this.AssignmentTitle.Text = titleText;
                    this.AssignmentTitle.AgeTransform.AgeTooltip.Content = tooltipContent;
                    this.AssignmentIcon.AgeTransform.AgeTooltip.Content = tooltipContent;
                    this.AssignmentIcon.Image = iconTexture;
                }
            }
            else
            {
                this.GuiHero.ComputeLocalized(GuiHero.HeroStateType.Normal, out titleText, out tooltipContent, out iconTexture);
                this.AssignmentTitle.Text = titleText;
                this.AssignmentTitle.AgeTransform.AgeTooltip.Content = tooltipContent;
                this.AssignmentIcon.AgeTransform.AgeTooltip.Content = tooltipContent;
                this.AssignmentIcon.Image = iconTexture;
            }
        }

        // Locking...
        if (this.AssignmentLockGroup != null && this.AssignmentLockTurnsLabel != null)
        {
            // A positive lock count shows the lock group with the count wrapped in color markup,
            // so 3 becomes "#A0A030#3#REVERT#" in both the title and the tooltip. Zero or less
            // hides the group and clears the tooltip.
            float lockedTurns = this.GuiHero.LockedTurnsRemaining;
            if (lockedTurns > 0)
            {
                this.AssignmentLockGroup.Visible = true;
                string remainingTurns = string.Concat("#A0A030#", lockedTurns, "#REVERT#");
                this.AssignmentLockTurnsLabel.Text = AgeLocalizer.Instance.LocalizeString("%HeroAssignmentLockedTurnsTitle").Replace("$NumberOfTurns", remainingTurns);
                this.AssignmentLockGroup.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%HeroAssignmentLockedTurnsDescription").Replace("$NumberOfTurns", remainingTurns);
            }
            else
            {
                lockedTurns = 0f;
                this.AssignmentLockGroup.Visible = false;
                this.AssignmentLockGroup.AgeTooltip.Content = string.Empty;
            }
        }
    }

    private void DisplayClass()
    {
        if (this.HeroClass != null)
        {
            this.HeroClass.Text = this.GuiHero.ClassTitle;
            this.HeroClass.AgeTransform.AgeTooltip.Content = this.GuiHero.ClassDescription;
        }
    }

    private void DisplayDisabledGroup()
    {
        if (this.HealthGroup != null)
        {
            this.HealthGroup.Visible = false;
        }

        if (this.DisabledGroup != null)
        {
            this.DisabledGroup.Visible = true;
        }

        if (this.RestoreTurnsLabel != null)
        {
            // The label joins the disabled title and the formatted recovery turns with a space.
            this.RestoreTurnsLabel.Text = string.Format("{0} {1}", AgeLocalizer.Instance.LocalizeString("%HeroDisabledTitle"), QueueGuiItem.FormatNumberOfTurns(this.GuiHero.TurnsBeforRecovery));
        }

        if (DisabledGroup != null)
        {
            this.DisabledGroup.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%HeroDisabledDescription").Replace("$NumberOfTurns", "#A0A030#" + QueueGuiItem.FormatNumberOfTurns(this.GuiHero.TurnsBeforRecovery) + "#REVERT#");
        }
    }

    private void DisplayCapturedGroup()
    {
        // All four detainee widgets are required; if any is missing, nothing changes.
        if (this.DetaineeTypeGroup != null && this.DetaineeOwnerGroup != null && this.DetaineeTypeLabel != null && this.DetaineeOwnerLabel != null)
        {
            // The department's IsCaptured decides visibility. GuiHero's IsCaptured and IsPrisoner,
            // judged relative to Owner, then choose which side's text appears.
            if (DepartmentOfEducation.IsCaptured(this.Hero))
            {
                this.DetaineeTypeGroup.Visible = true;
                this.DetaineeOwnerGroup.Visible = true;

                // When the hero is captured from the owner's view, the label names the jailer
                // empire colorized relative to Owner, or "???" when no jailer is found.
                if (this.guiHero.IsCaptured(Owner))
                {
                    this.DetaineeTypeLabel.Text = "%HeroCapturedTypeTitle";

                    DepartmentOfEducation doe = Owner.GetAgency<DepartmentOfEducation>();
                    Empire jailerEmpire = doe.GetJailerEmpire(this.Hero.GUID);
                    GuiEmpire guiJailerEmpire;
                    if (jailerEmpire != null)
                    {
                        guiJailerEmpire = new GuiEmpire(jailerEmpire);
                        this.DetaineeOwnerLabel.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%HeroCapturedDetainerTitle"), guiJailerEmpire.GetColorizedLocalizedName(Owner));
                    }
                    else
                    {
                        this.DetaineeOwnerLabel.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%HeroCapturedDetainerTitle"), "???");
                    }
                }
                else if (this.guiHero.IsPrisoner(Owner))
                {
                    // When the hero is held as the owner's prisoner, the owner is the detainer, so
                    // its own colorized name is shown.
                    this.DetaineeTypeLabel.Text = "%HeroPrisonerTypeTitle";
                    GuiEmpire guiEmpire = new GuiEmpire(this.Owner);
                    this.DetaineeOwnerLabel.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%HeroPrisonerOwnerTitle"), guiEmpire.GetColorizedLocalizedName());
                }
            }
            else
            {
                this.DetaineeTypeGroup.Visible = false;
                this.DetaineeOwnerGroup.Visible = false;
            }
        }
    }

    private void DisplayEmbarked()
    {
        if (this.EmbarkedImage == null)
        {
            return;
        }

        // Mirrors the unit's Embarked flag on every refresh.
        this.EmbarkedImage.Visible = this.guiHero.Unit.Embarked;
    }

    private void DisplayHealthGroup()
    {
        if (this.HealthGroup != null)
        {
            this.HealthGroup.Visible = true;
        }

        if (this.DisabledGroup != null)
        {
            this.DisabledGroup.Visible = false;
        }

        if (this.HealthCircularGauge != null)
        {
            // The circular gauge sweeps HealthRatio times 360 degrees, and the background starts
            // where the gauge ends. A ratio of 0.6 fills 216 degrees, and the background begins at
            // 216.
            this.HealthCircularGauge.MaxAngle = this.GuiHero.HealthRatio * 360f;
        }

        if (this.HealthCircularGaugeBackground != null)
        {
            this.HealthCircularGaugeBackground.MinAngle = this.HealthCircularGauge.MaxAngle;
        }

        if (this.HealthGauge != null)
        {
            // The vertical gauge is cropped from the top by the missing share of health, so a
            // ratio of 0.6 gives a PercentTop of 40.
            this.HealthGauge.AgeTransform.PercentTop = 100f * (1f - this.GuiHero.HealthRatio);
        }

        if (this.HealthValue != null)
        {
            this.HealthValue.Text = this.GuiHero.HealthTitle;
            this.HealthValue.AgeTransform.AgeTooltip.Content = this.GuiHero.HealthDescription;
        }

        // One health color tints the icon and both gauges so they match.
        UnityEngine.Color color = this.GuiHero.HealthColor;

        if (this.HealthIcon != null)
        {
            this.HealthIcon.TintColor = color;
        }

        if (this.HealthCircularGauge != null)
        {
            this.HealthCircularGauge.TintColor = color;
        }

        if (this.HealthGauge != null)
        {
            this.HealthGauge.TintColor = color;
        }
    }

    private void DisplayFaction()
    {
        if (this.HeroFaction != null)
        {
            this.HeroFaction.Text = this.GuiHero.AffinityTitle;
            this.HeroFaction.AgeTransform.AgeTooltip.Content = this.GuiHero.AffinityDescription;
        }
    }

    private void DisplayNameAndPortrait()
    {
        if (this.HeroName != null)
        {
            this.HeroName.Text = GuiUnitDesign.GetTruncatedTitle(this.GuiHero.UnitDesign, this.HeroName);

            if (this.UseEmpireColor)
            {
                this.HeroName.TintColor = this.Owner.Color;
            }
        }

        if (this.HeroPortrait != null)
        {
            // The large portrait is the default. It is replaced only when the content checked by
            // IsShared is shared, the hero is shifted, and both the element lookup by design name
            // and the ShiftedLarge texture lookup succeed.
            this.HeroPortrait.Image = this.GuiHero.GetPortraitTexture(GuiPanel.IconSize.Large);
            this.HeroPortrait.AgeTransform.Visible = true;
            Cyrotor.Unity.Gui.IGuiPanelHelper guiPanelHelper = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Gui.IGuiService>().GuiPanelHelper;
            Cyrotor.Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");

            IDownloadableContentService dlcService = Cyrotor.Unity.Framework.Services.GetService<IDownloadableContentService>();
            if (dlcService != null && dlcService.IsShared(DownloadableContent13.ReadOnlyName) && this.GuiHero.IsShifted)
            {
                Cyrotor.Unity.Gui.GuiElement guiElement;
                UnityEngine.Texture2D guiElementTexture2D;
                if (guiPanelHelper.TryGetGuiElement(this.GuiHero.UnitDesign.Name, out guiElement) && guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.ShiftedLarge, out guiElementTexture2D))
                {
                    this.HeroPortrait.Image = guiElementTexture2D;
                }
            }
        }
    }
	
	private void DisplayUpkeep()
    {
        if (this.UpkeepValue != null)
        {
            this.UpkeepValue.Text = string.Empty;
            float upkeep = 0f;
            // Captured heroes use the prisoner upkeep computed for the active player's empire
            // rather than Owner; all other heroes read their HeroUpkeep property.
            if (DepartmentOfEducation.IsCaptured(this.Hero))
            {
                upkeep = DepartmentOfEducation.GetPrisonerUpkeep((Empire)this.playerControllerRepository.ActivePlayerController.Empire, this.Hero.GUID);
            }
            else
            {
                upkeep = this.Hero.GetPropertyValue(SimulationProperties.HeroUpkeep);
            }
            this.UpkeepValue.Text = this.GuiHero.FormatUpkeep(upkeep);
        }
    }

    private void DisplayXPAndLevel()
    {
        float cx = this.GuiHero.CurrentExperience;
        float nlx = this.GuiHero.NextLevelExperience;
        if (this.XPGauge != null)
        {
            // The XP sector fills by the fraction of the next level reached, so 150 of 200
            // experience sweeps 270 degrees. The label shows the formatted current value, a slash,
            // and the threshold as a plain number.
            this.XPGauge.MaxAngle = (cx / nlx) * 360f;
        }

        if (this.XPValue != null)
        {
            this.XPValue.Text = GuiFormater.FormatGui(cx, false, true, false, 1) + "/" + nlx;
        }

        if (this.LevelValue != null)
        {
            this.LevelValue.Text = string.Format("{0} {1}", AgeLocalizer.Instance.LocalizeString("%HeroLevelTitle"), this.GuiHero.LevelDisplayed.ToString());
        }

        if (this.LevelUpImage != null)
        {
            // The level-up marker appears while unspent skill points remain, that is, while
            // maximum skill points minus points spent is above zero.
            float usedAmout = this.Hero.GetPropertyValue(SimulationProperties.MaximumSkillPoints) - this.Hero.GetPropertyValue(SimulationProperties.SkillPointsSpent);
            this.LevelUpImage.Visible = usedAmout > 0;
        }
    }
}
