/*
 * Shows tutorial instructions as a panel with a title, typewriter-animated content, and either an
 * action line or a Next button. The static Show records the instruction in the shared
 * WaitingInstruction and starts DelayShow. After a few frames, CheckShowable displays it, but only
 * if no tracked notification or modal panel is in the way, unless the instruction is allowed over
 * them. Notification-service and event-service callbacks keep static lists of blocking panels.
 * When a blocker appears, the visible instruction is saved back into WaitingInstruction and
 * hidden; when blockers clear, it is shown again with instant text. Initialize fetches services,
 * OnTutorialLoad subscribes, OnLoadGame adds the victory handler, and OnTutorialRelease undoes all
 * of it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;

using Cyrotor;
using UnityEngine;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Runtime;

public class TutorialInstructionPanel : GuiPanel
{
    #region Members

    /// <summary>
    /// Snapshot of everything CheckShowable needs to rebuild the panel. Frame is the frame count
    /// when Show queued it, 0 when saved from the visible panel, and -1 initially.
    /// </summary>
    public struct InstructionData
    {
        public string Title;
        public string Content;
        public string Action;
        public bool Modal;
        public bool WheelGrabber;
        public bool DisplayNextButton;
        public bool OverNotifications;
        public bool OverModals;
        public string WaitForPanelTypeName;
        public string WaitForPanelName;
        public TutorialInstructionPlacement Placement;
        public int Frame;
    }

    #endregion

    // Inspector Attributes.
    public const float CharacterAppearanceSpeed = 0.025f;
    /// <summary>
    /// Both speeds are seconds per character of cleaned text: 200 characters take 5 s normally and
    /// 1.8 s at the fast speed used after a click.
    /// </summary>
    public const float FastCharacterAppearanceSpeed = 0.009f;
    public AgeTransform PanelFrame;
    public AgePrimitiveLabel TitleLabel;
    public AgePrimitiveLabel ContentLabel;
    public AgePrimitiveImage ActionIcon;
    public AgePrimitiveLabel ActionLabel;
    public AgeControlButton NextButton;
    public AgeTransform ModalFrame;
    public AgeTransform MouseCoverage;
    public AgeTransform ContentGroup;
    public AgeTransform ActionGroup;
    public AgeTransform BackgroundMask;

    // Members.
    private Cyrotor.Unity.Gui.IGuiNotificationService guiNotificationService;
    private Cyrotor.Unity.Event.IEventService eventService;
    private IVictoryManagementService victoryService;
    private AgeModifierTypewriter modifierContentLabel;
    private AgeModifierTypewriter modifierActionLabel;
    /// <summary>
    /// Set when a victory condition is raised; blocks the Show override until OnTutorialLoad clears
    /// it.
    /// </summary>
    private bool permanentHide = false;
    /// <summary>
    /// Base margin in pixels, scaled by placement: 40 from the top, 8 from the bottom and left, and
    /// 56 from the right.
    /// </summary>
    private readonly float placemantMargin = 8f;
    /// <summary>
    /// Compared with Time.frameCount in DelayShow, so this counts frames, not seconds.
    /// </summary>
    private readonly float delayShowDuration = 5f;
    /// <summary>
    /// Full type name compared with PanelTypeName in panel events to spot the pause screen.
    /// </summary>
    private string guiPauseScreenName = typeof(GamePauseScreen).ToString();
    /// <summary>
    /// Reused by each typewriter duration computation; its length is reset to 0 before every use.
    /// </summary>
    private StringBuilder stringBuilder = new StringBuilder();

    public TutorialInstructionPlacement Placement { get; set; }

    /// <summary>
    /// When true, on-screen notification panels do not hide this panel.
    /// </summary>
    public bool OverNotifications { get; set; }

    /// <summary>
    /// When true, modal panels shown later are not tracked as blockers.
    /// </summary>
    public bool OverModals { get; set; }

    /// <summary>
    /// Type name of the panel this instruction is tied to; while set, the instruction stays up only
    /// while a panel of that type is visible.
    /// </summary>
    public string WaitForPanelTypeName { get; set; }

    public string WaitForPanelName { get; set; }

    /// <summary>
    /// Set by OnHide when the highlight panel had to be hidden, and consumed by OnShow to bring it
    /// back.
    /// </summary>
    public bool ShouldShowHighlight { get; set; }

    /// <summary>
    /// Handed to AgeManager as the focused control while a modal instruction is displayed.
    /// </summary>
    public KeyExclusiveControl ModalControl { get; private set; }


    // Static attributes.
    public static InstructionData WaitingInstruction = new InstructionData
    {
        Title = string.Empty,
        Content = string.Empty,
        Action = string.Empty,
        Modal = false,
        DisplayNextButton = false,
        OverNotifications = false,
        OverModals = false,
        WaitForPanelTypeName = string.Empty,
        WaitForPanelName = string.Empty,
        Placement = TutorialInstructionPlacement.TOP,
        Frame = -1,
        WheelGrabber = false,
    };
    /// <summary>
    /// Both lists are static and shared by every instance. OnTutorialRelease empties them, and
    /// CheckShowable refuses to display while either holds a panel it is not allowed over.
    /// </summary>
    private static List<NotificationPanelBase> onScreenNotificationPanels = new List<NotificationPanelBase>();
    private static List<GuiModalPanel> onScreenModalPanels = new List<GuiModalPanel>();

    // Public methods.
    public static void Show(string title,
                            string content,
                            string action,
                            bool modal,
                            bool wheelGrabber,
                            bool displayNextButton,
                            bool overNotifications,
                            bool overModals,
                            string waitForPanelTypeName,
                            string waitForPanelName,
                            TutorialInstructionPlacement placement = TutorialInstructionPlacement.SAME)
    {
        // Outside an active tutorial the call does nothing at all. Otherwise the current frame is
        // stored so DelayShow can count from it.
        if (TutorialManager.IsActivated)
        {
            WaitingInstruction.Title = title;
            WaitingInstruction.Content = content;
            WaitingInstruction.Action = action;
            WaitingInstruction.Modal = modal;
            WaitingInstruction.DisplayNextButton = displayNextButton;
            WaitingInstruction.OverNotifications = overNotifications;
            WaitingInstruction.OverModals = overModals;
            WaitingInstruction.WaitForPanelTypeName = waitForPanelTypeName;
            WaitingInstruction.WaitForPanelName = waitForPanelName;
            WaitingInstruction.Placement = placement;
            WaitingInstruction.Frame = UnityEngine.Time.frameCount;
            WaitingInstruction.WheelGrabber = wheelGrabber;

            // The blocking flags are applied to the panel at once so event handlers running during
            // the delay use the new values. Placement is only applied later, in CheckShowable.
            TutorialInstructionPanel tutorialInstructionPanel = Services.GetService<IGuiService>().GetGuiPanel<TutorialInstructionPanel>();
            tutorialInstructionPanel.OverNotifications = overNotifications;
            tutorialInstructionPanel.OverModals = overModals;
            tutorialInstructionPanel.WaitForPanelName = waitForPanelName;
            tutorialInstructionPanel.WaitForPanelTypeName = waitForPanelTypeName;
            // Each call starts its own DelayShow. All of them wait on the shared Frame, so a later
            // Show pushes back every pending one, and they all display the latest instruction.
            tutorialInstructionPanel.StartCoroutine(tutorialInstructionPanel.DelayShow());
        }
    }

    public override bool HandleCancelRequest()
    {
        // Asks for confirmation and hides immediately. ConfirmQuitTutorial either leaves to the
        // out-game state or shows the panel again.
        MessagePanel.Instance.Show("%ConfirmQuitTutorial", "%Confirmation", MessagePanelButtons.YesNo, this.ConfirmQuitTutorial, MessagePanelType.INFORMATIVE);
        this.Hide(true);
        return true;
    }

    public override void Initialize()
    {
        this.eventService = Services.GetService<IEventService>();
        // The notification service is only looked up when an event service exists, and is then
        // asserted to be present.
        if (this.eventService != null)
        {
            this.guiNotificationService = Services.GetService<IGuiNotificationService>();
            Diagnostics.Assert(this.guiNotificationService != null);
        }
        base.Initialize();
    }

    public void OnTutorialLoad()
    {
        // Clears the victory lock so the Show override works again for a new tutorial.
        this.permanentHide = false;
        foreach (ButtonAligner buttonAligner in base.GetComponentsInChildren<ButtonAligner>())
        {
            buttonAligner.Align();
        }
        if (this.guiNotificationService != null)
        {
            // Each call adds another subscription, so calls should alternate with
            // OnTutorialRelease, which removes these same handlers.
            this.guiNotificationService.GuiNotificationCollectionChange += new CollectionChangeEventHandler(this.OnNotificationChanged);
        }
        if (this.eventService != null)
        {
            this.eventService.EventRaise += new System.EventHandler<Cyrotor.Unity.Event.EventRaiseEventArgs>(this.EventService_EventRaise);
        }
    }

    public void OnTutorialRelease()
    {
        if (this.guiNotificationService != null)
        {
            // A new delegate built from the same target and method compares equal, so this removes
            // the handler added in OnTutorialLoad.
            this.guiNotificationService.GuiNotificationCollectionChange -= new CollectionChangeEventHandler(this.OnNotificationChanged);
        }
        if (this.eventService != null)
        {
            this.eventService.EventRaise -= new System.EventHandler<Cyrotor.Unity.Event.EventRaiseEventArgs>(this.EventService_EventRaise);
        }
        if (this.victoryService != null)
        {
            // This removes the handler that OnLoadGame subscribed.
            this.victoryService.VictoryConditionRaised -= new EventHandler<VictoryConditionRaisedEventArgs>(this.VictoryService_VictoryConditionRaised);
        }
        // Hide runs before the lists and Content are cleared. With Content empty,
        // OnNotificationHide will not bring the panel back.
        this.Hide(true);
        onScreenNotificationPanels.Clear();
        onScreenModalPanels.Clear();
        WaitingInstruction.Content = string.Empty;
        this.MouseCoverage.Visible = false;
        this.ShouldShowHighlight = false;

        this.BackgroundMask.Visible = false;
    }

    public override void RefreshContent()
    {
        base.RefreshContent();
        // Frame height is the content group's top margin, plus the content label's height and
        // margins, plus the action group's height.
        float contentHeight = this.ContentLabel.AgeTransform.PixelMarginTop + this.ContentLabel.AgeTransform.Height + this.ContentLabel.AgeTransform.PixelMarginBottom;
        this.PanelFrame.Height = this.ContentGroup.PixelMarginTop + contentHeight + this.ActionGroup.Height;
        if (this.Placement == TutorialInstructionPlacement.TOP)
        {
            // TOP centers horizontally: with a 1920-pixel screen and a 600-pixel frame, X = 960 -
            // 300 = 660, and Y is 40.
            this.PanelFrame.X = Screen.width * 0.5f - 0.5f * this.PanelFrame.Width;
            this.PanelFrame.Y = this.placemantMargin * 5;
        }
        else if (this.Placement == TutorialInstructionPlacement.BOTTOM)
        {
            this.PanelFrame.X = Screen.width * 0.5f - 0.5f * this.PanelFrame.Width;
            this.PanelFrame.Y = Screen.height - this.PanelFrame.Height - this.placemantMargin;
        }
        else if (this.Placement == TutorialInstructionPlacement.LEFT)
        {
            this.PanelFrame.X = this.placemantMargin;
            this.PanelFrame.Y = Screen.height * 0.5f - 0.5f * this.PanelFrame.Height;
        }
        else if (this.Placement == TutorialInstructionPlacement.RIGHT)
        {
            this.PanelFrame.X = Screen.width - this.PanelFrame.Width - this.placemantMargin * 7;
            this.PanelFrame.Y = Screen.height * 0.5f - 0.5f * this.PanelFrame.Height;
        }
        else if (this.Placement == TutorialInstructionPlacement.SAME)
        {
            // Nothing.
        }
        else
        {
            // Any other placement value centers the frame on both axes.
            this.PanelFrame.X = Screen.width * 0.5f - 0.5f * this.PanelFrame.Width;
            this.PanelFrame.Y = Screen.height * 0.5f - 0.5f * this.PanelFrame.Height;
        }
    }

    public override void Show(params object[] parameters)
    {
        // The panel stays hidden outside an active tutorial and after a victory.
        if (TutorialManager.IsActivated && !this.permanentHide)
        {
            base.Show(parameters);
        }
    }

    // Awake
    protected override void Awake()
    {
        base.Awake();
        // The typewriter modifiers are cached here because CheckShowable and OnClickCB set their
        // durations on every instruction.
        this.ModalControl = this.ModalFrame.GetComponent<KeyExclusiveControl>();
        this.modifierContentLabel = this.ContentLabel.GetComponent<AgeModifierTypewriter>();
        this.modifierActionLabel = this.ActionLabel.GetComponent<AgeModifierTypewriter>();
        this.ContentLabel.Text = string.Empty;
    }

    // OnHide
    protected override IEnumerator OnHide(bool instant)
    {
        TutorialHighlightPanel highlightPanel = this.GuiService.GetGuiPanel<TutorialHighlightPanel>();
        if (highlightPanel != null)
        {
            // A highlight that is still hiding counts too; it is hidden instantly and flagged so
            // OnShow restores it.
            if (highlightPanel.IsVisible || highlightPanel.IsHiding)
            {
                this.ShouldShowHighlight = true;
                highlightPanel.Hide(true);
            }
        }
        return base.OnHide(instant);
    }

    protected override IEnumerator OnLoadGame()
    {
        // Uses the game's own service container, not the global Services, to find the victory
        // service.
        this.victoryService = this.Game.Services.GetService<IVictoryManagementService>();
        if (this.victoryService != null)
        {
            this.victoryService.VictoryConditionRaised += new EventHandler<VictoryConditionRaisedEventArgs>(this.VictoryService_VictoryConditionRaised);
        }
        return base.OnLoadGame();
    }

    // Show
    protected override IEnumerator OnShow(params object[] parameters)
    {
        // The base show finishes first. The highlight is then restored and the layout recomputed,
        // so the frame is sized after labels have their text.
        yield return base.OnShow(parameters);
        if (this.ShouldShowHighlight)
        {
            this.ShouldShowHighlight = false;
            TutorialHighlightPanel highlightPanel = this.GuiService.GetGuiPanel<TutorialHighlightPanel>();
            if (highlightPanel != null)
            {
                highlightPanel.ShowOrRefresh();
            }
        }
        this.RefreshContent();
        yield break;
    }

    private void AddNotificationPanel(NotificationPanelBase notificationPanel)
    {
        onScreenNotificationPanels.Add(notificationPanel);
        // If the instruction is allowed over notifications, nothing is hidden. Otherwise the
        // visible instruction is only saved when none is pending, so a queued Show is not
        // overwritten.
        if (!this.OverNotifications)
        {
            if (string.IsNullOrEmpty(WaitingInstruction.Content))
            {
                this.UpdateWaitingInstruction();
            }
            this.Hide(true);
        }
    }

    private void OnApplyHighDefinition(float scale)
    {
        // Recomputes size and placement when the display scale changes.
        this.RefreshContent();
    }

    private void CheckShowable(bool instantText = false)
    {
        // Displays nothing while a notification or modal panel is tracked, unless the matching
        // Over flag allows it. WaitingInstruction is then kept for a later attempt.
        if (this.OverNotifications || !(onScreenNotificationPanels.Count > 0))
        {
            if (this.OverModals || !(onScreenModalPanels.Count > 0))
            {
                // Title.
                this.TitleLabel.Text = WaitingInstruction.Title;
                this.TitleLabel.AgeTransform.StartAllModifiers(true, false);

                // Content.
                this.ContentLabel.Text = string.Empty;
                // The label is emptied and given zero height before the new text goes in, so no
                // size from the previous instruction remains.
                this.ContentLabel.AgeTransform.Height = 0;
                this.ContentLabel.Text = AgeLocalizer.Instance.LocalizeString(WaitingInstruction.Content);

                // Action.
                if (WaitingInstruction.DisplayNextButton)
                {
                    this.ActionGroup.Height = this.NextButton.AgeTransform.Height;
                    this.ActionLabel.AgeTransform.Visible = false;
                    this.ActionIcon.AgeTransform.Visible = false;
                    this.NextButton.AgeTransform.Visible = true;
                }
                else
                {
                    this.ActionLabel.AgeTransform.Visible = true;
                    this.ActionIcon.AgeTransform.Visible = true;
                    this.NextButton.AgeTransform.Visible = false;

                    this.ActionLabel.Text = string.Empty;
                    this.ActionLabel.AgeTransform.Height = 0;
                    this.ActionLabel.Text = AgeLocalizer.Instance.LocalizeString(WaitingInstruction.Action);

                    // The action area takes the taller of the icon and the label with its margins.
                    // For example, a 32-pixel icon and a 40-pixel label with 4-pixel margins give
                    // 48.
                    this.ActionGroup.Height = this.ActionIcon.AgeTransform.Height;
                    float computeActionLabelHeight = this.ActionLabel.AgeTransform.Height + this.ActionLabel.AgeTransform.PixelMarginTop + this.ActionLabel.AgeTransform.PixelMarginBottom;
                    if (computeActionLabelHeight > this.ActionGroup.Height)
                    {
                        this.ActionGroup.Height = computeActionLabelHeight;
                    }
                }

                // The content group's bottom margin equals the action area, which keeps content
                // clear of it.
                this.ContentGroup.PixelMarginBottom = this.ActionGroup.Height;

                // Others properties.
                this.Placement = WaitingInstruction.Placement;
                this.OverNotifications = WaitingInstruction.OverNotifications;
                this.WaitForPanelName = WaitingInstruction.WaitForPanelName;
                this.WaitForPanelTypeName = WaitingInstruction.WaitForPanelTypeName;
                this.ModalFrame.Visible = WaitingInstruction.Modal;
                this.MouseCoverage.Visible = this.ModalFrame.Visible;
                this.AgeTransform.GrabsWheel = WaitingInstruction.WheelGrabber;
                // A modal instruction takes key focus and shows the background mask. A non-modal
                // one also hides the highlight panel's modal backdrop.
                if (WaitingInstruction.Modal)
                {
                    AgeManager.Instance.FocusedControl = this.ModalControl;
                    this.BackgroundMask.Visible = true;
                }
                else
                {
                    this.BackgroundMask.Visible = false;
                    TutorialHighlightPanel highlightPanel = this.GuiService.GetGuiPanel<TutorialHighlightPanel>();
                    if (highlightPanel != null)
                    {
                        highlightPanel.ModalBackdrop.Visible = false;
                    }
                }
                this.AgeTransform.StartAllModifiers(true, false);

                // Typewriters
                this.stringBuilder.Length = 0;
                AgeUtils.CleanLine(AgeLocalizer.Instance.LocalizeString(this.ContentLabel.Text), ref this.stringBuilder);
                // instantText gives a zero duration. Otherwise 120 cleaned characters give 120 ×
                // 0.025 = 3 s.
                this.modifierContentLabel.Duration = instantText ? 0f : CharacterAppearanceSpeed * this.stringBuilder.Length;
                this.modifierContentLabel.StartAnimation();

                this.stringBuilder.Length = 0;
                AgeUtils.CleanLine(AgeLocalizer.Instance.LocalizeString(this.ActionLabel.Text), ref this.stringBuilder);
                this.modifierActionLabel.Duration = instantText ? 0f : CharacterAppearanceSpeed * this.stringBuilder.Length;
                this.modifierActionLabel.StartAnimation();

                // Show.
                this.ShowOrRefresh();
                this.StopCoroutine(this.WaitForPanel());
                // WaitForPanel is only started when a type name or panel name is set; with both
                // empty, its loop would never end.
                if (!string.IsNullOrEmpty(WaitForPanelTypeName) || !string.IsNullOrEmpty(WaitForPanelName))
                {
                    StartCoroutine(this.WaitForPanel());
                }
            }
        }
    }

    private void ConfirmQuitTutorial(object sender, MessagePanelResultEventArgs e)
    {
        // Yes leaves the tutorial through a runtime state change. Any other answer shows the panel
        // again, still subject to the Show override's checks.
        if (e.Result == MessagePanelResult.Yes)
        {
            IRuntimeService runtimeService = Services.GetService<IRuntimeService>();
            if (runtimeService != null)
            {
                runtimeService.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame), new object[0]);
            }
        }
        else
        {
            this.Show();
        }
    }

    private IEnumerator DelayShow()
    {
        // The loop runs while frameCount ≤ Frame + 5, so an instruction queued at frame 100 is
        // shown at frame 106.
        while (WaitingInstruction.Frame + this.delayShowDuration >= UnityEngine.Time.frameCount)
        {
            yield return null;
        }
        this.CheckShowable();
        this.StopCoroutine("DelayShow");
        yield break;
    }

    private void EventService_EventRaise(object sender, EventRaiseEventArgs e)
    {
        // bringUp means another panel came over the tutorial and the instruction must hide.
        // bringDown means the way is clear and it can reappear with instant text.
        bool bringUp = false;
        bool bringDown = false;
        if (e.RaisedEvent is EventTutorialPanelShowed)
        {
            EventTutorialPanelShowed eventTutorialPanelShowed = e.RaisedEvent as EventTutorialPanelShowed;
            GuiModalPanel modalPanel = eventTutorialPanelShowed.Panel as GuiModalPanel;

            // The checks are exclusive and run in order. An untracked modal panel is handled as a
            // blocker before the pause-screen and awaited-panel checks are reached.
            if (!this.OverModals && modalPanel != null && !onScreenModalPanels.Contains(modalPanel))
            {
                onScreenModalPanels.Add(modalPanel);
                bringUp = true;
            }
            else if (eventTutorialPanelShowed.PanelTypeName == (StaticString)this.guiPauseScreenName)
            {
                bringUp = true;
            }
            else if (!string.IsNullOrEmpty(this.WaitForPanelTypeName) && ((StaticString)this.WaitForPanelTypeName) == eventTutorialPanelShowed.PanelTypeName)
            {
                bringDown = true;
            }
            else if (!string.IsNullOrEmpty(this.WaitForPanelName) && ((StaticString)this.WaitForPanelName) == eventTutorialPanelShowed.PanelName)
            {
                bringDown = true;
            }
        }
        else if (e.RaisedEvent is EventTutorialPanelHidden)
        {
            EventTutorialPanelHidden eventTutorialPanelHidden = e.RaisedEvent as EventTutorialPanelHidden;
            GuiModalPanel modalPanel = eventTutorialPanelHidden.Panel as GuiModalPanel;

            if (modalPanel != null)
            {
                // Removing an untracked modal does no harm. The instruction only comes back once
                // no tracked modal remains.
                onScreenModalPanels.Remove(modalPanel);
                bringDown = onScreenModalPanels.Count == 0;
            }
            else if (eventTutorialPanelHidden.PanelTypeName == (StaticString)this.guiPauseScreenName)
            {
                bringDown = true;
            }
            else if (!string.IsNullOrEmpty(this.WaitForPanelTypeName) && ((StaticString)this.WaitForPanelTypeName) == eventTutorialPanelHidden.PanelTypeName)
            {
                bringUp = true;
            }
            else if (!string.IsNullOrEmpty(this.WaitForPanelName) && ((StaticString)this.WaitForPanelName) == eventTutorialPanelHidden.PanelName)
            {
                bringUp = true;
            }
        }

        if (bringUp)
        {
            // The visible instruction is saved only when nothing is pending, so a newer queued
            // instruction wins when the panel reappears.
            if (string.IsNullOrEmpty(WaitingInstruction.Content))
            {
                this.UpdateWaitingInstruction();
            }
            this.Hide(true);
        }
        else if (bringDown)
        {
            // CheckShowable still applies its blocker checks, so a remaining notification can keep
            // the panel hidden.
            this.CheckShowable(true);
        }
    }

    private void OnClickCB()
    {
        // Only the durations change, to 0.009 s per character, so 120 characters take 1.08 s.
        if (this.modifierContentLabel != null)
        {
            this.stringBuilder.Length = 0;
            AgeUtils.CleanLine(AgeLocalizer.Instance.LocalizeString(this.ContentLabel.Text), ref this.stringBuilder);
            this.modifierContentLabel.Duration = FastCharacterAppearanceSpeed * this.stringBuilder.Length;
        }
        if (this.modifierActionLabel != null)
        {
            this.stringBuilder.Length = 0;
            AgeUtils.CleanLine(AgeLocalizer.Instance.LocalizeString(this.ActionLabel.Text), ref this.stringBuilder);
            this.modifierActionLabel.Duration = FastCharacterAppearanceSpeed * this.stringBuilder.Length;
        }
    }

    private void OnDragMovedCB(Vector2 offset)
    {
        // The drag offset is not used; the frame is just clamped on screen. A 600-pixel frame on a
        // 1920-pixel screen keeps X between 0 and 1320.
        this.PanelFrame.X = Mathf.Clamp(this.PanelFrame.X, 0f, Screen.width - this.PanelFrame.Width);
        this.PanelFrame.Y = Mathf.Clamp(this.PanelFrame.Y, 0f, Screen.height - this.PanelFrame.Height);
    }

    private void OnNextCB(GameObject obj)
    {
        // The click is only reported; this handler does not hide the panel.
        this.eventService.Notify(new EventTutorialInstructionNextClicked());
    }

    private void OnNotificationChanged(object sender, CollectionChangeEventArgs e)
    {
        if (TutorialManager.IsActivated)
        {
            Cyrotor.Unity.Gui.GuiNotification guiNotification = e.Element as Cyrotor.Unity.Gui.GuiNotification;
            // Only additions of a GuiNotification are handled; removals reach the panel through
            // OnNotificationHide.
            if (e.Action == CollectionChangeAction.Add && guiNotification != null)
            {
                GuiPanel[] panels;
                if (base.GuiService.TryGetGuiPanelByType(guiNotification.GuiNotificationPanelType, out panels))
                {
                    foreach (GuiPanel guiPanel in panels)
                    {
                        NotificationPanelBase notificationPanel = guiPanel as NotificationPanelBase;
                        if (notificationPanel != null)
                        {
                            // A notification panel counts as on screen if it is visible or merely
                            // enabled. Show and hide handlers are attached when it is first
                            // tracked.
                            if (notificationPanel.AgeTransform.Visible || notificationPanel.AgeTransform.Enable)
                            {
                                if (!onScreenNotificationPanels.Contains(notificationPanel))
                                {
                                    this.AddNotificationPanel(notificationPanel);
                                    notificationPanel.OnShowEvent += this.OnNotificationShow;
                                    notificationPanel.OnHideEvent += this.OnNotificationHide;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    
    private void OnNotificationShow(NotificationPanelBase notificationPanel)
    {
        // A notification panel that has already been hooked up and shows again is put back in the
        // list.
        if (!onScreenNotificationPanels.Contains(notificationPanel))
        {
            this.AddNotificationPanel(notificationPanel);
        }
    }

    private void OnNotificationHide(NotificationPanelBase notificationPanel)
    {
        // The modal list is not checked here, but CheckShowable still checks it.
        onScreenNotificationPanels.Remove(notificationPanel);
        // do not ever hide when is visible, it will break things !
        if (!this.IsVisible && onScreenNotificationPanels.Count == 0 && !string.IsNullOrEmpty(WaitingInstruction.Content))
        {
            this.CheckShowable(true);
        }
    }

    private void OnQuitTutorialCB(GameObject obj)
    {
        this.HandleCancelRequest();
    }

    private void UpdateWaitingInstruction()
    {
        // Rebuilds the pending instruction from what the widgets currently show, with Frame 0.
        // CheckShowable can then restore it exactly.
        WaitingInstruction = new InstructionData
        {
            Title = this.TitleLabel.Text,
            Content = this.ContentLabel.Text,
            Action = this.ActionLabel.Text,
            Modal = this.ModalFrame.Visible,
            DisplayNextButton = this.NextButton.AgeTransform.Visible,
            OverNotifications = this.OverNotifications,
            OverModals = this.OverModals,
            WaitForPanelTypeName = this.WaitForPanelTypeName,
            WaitForPanelName = this.WaitForPanelName,
            Placement = this.Placement,
            Frame = 0,
            WheelGrabber = this.AgeTransform.GrabsWheel
        };
    }

    private void VictoryService_VictoryConditionRaised(object sender, VictoryConditionRaisedEventArgs e)
    {
        // Only a victory with both an empire and a condition counts. Emptying Content and setting
        // permanentHide stops any later reshow until the next OnTutorialLoad.
        if (e.Empire != null && e.VictoryCondition != null)
        {
            WaitingInstruction.Content = string.Empty;
            permanentHide = true;
            this.Hide(false);
        }
    }

    private IEnumerator WaitForPanel()
    {
        // The loop keeps waiting while this panel is hidden or hiding, or while every named panel
        // is visible. For example, with only a type name set, the panel hides once no panel of
        // that type is visible.
        while (!this.IsVisible || this.IsHiding
            || ((string.IsNullOrEmpty(WaitForPanelTypeName) || QuestBehaviourTreeNode_ConditionCheck_Tutorial_IsGuiElementVisible.IsPanelTypeVisible(WaitForPanelTypeName, base.GuiService))
            && (string.IsNullOrEmpty(WaitForPanelName) || QuestBehaviourTreeNode_ConditionCheck_Tutorial_IsGuiElementVisible.IsPanelVisible(WaitForPanelName, false, base.GuiService))))
        {
            yield return null;
        }
        this.Hide(true);
        yield break;
    }
}
