/*
 * Shows the game's pending GUI notifications as a scrolling column of NotificationItem rows, and
 * opens, dismisses or accepts them from key shortcuts, right clicks and an automatic show rule.
 * OnLoadGame subscribes to the notification service's collection-change event and the end-turn
 * service's client-state event. Change events are only queued; the UpdateLoop coroutine started by
 * OnShow drains them frame by frame while the client state allows it, rebuilding rows through
 * RefreshContent and SetupEvent and animating them through ProcessAction. After each pass
 * CheckAutoshow may open one unread autoshow notification unless a show delay is pending.
 * OnUnloadGame removes both subscriptions and destroys the rows.
 */
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.View;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;

public class NotificationListPanel : GuiPanel
{
    // Fields
    private bool doUpdate;
    /// <summary>
    /// Checked by DoRefresh and UpdateLoop; while it is true both skip their refresh work.
    /// </summary>
    private bool doRefresh;
    /// <summary>
    /// True only in the client states listed in EndTurnService_GameClientStateChange, or when
    /// CanEndTurn returned true at show time; while false, UpdateLoop leaves the queue alone, so
    /// changes pile up.
    /// </summary>
    private bool canRefresh;
    /// <summary>
    /// Seconds stored by SetShowDelay; the next CheckAutoshow consumes it once and turns it into a
    /// timed block on autoshow.
    /// </summary>
    private float notificationShowDelay;
    /// <summary>
    /// While true, CheckAutoshow opens nothing; cleared only by TerminateShowDelay.
    /// </summary>
    private bool forbidAutoshow;
    private IGuiNotificationService guiNotificationService;
    private float minWidth;
    /// <summary>
    /// Row setup callback built in OnLoadGame and handed to RefreshChildrenIList, which calls it
    /// once per notification.
    /// </summary>
    private AgeTransform.RefreshTableItem<GuiNotification> setupEventDelegate;
    /// <summary>
    /// FIFO of collection changes from the notification service; null outside a loaded game, which
    /// UpdateLoop takes as the signal to stop.
    /// </summary>
    private Queue<CollectionChangeEventArgs> changeQueue;
    private IKeyMappingService keyMapperService;
    public AgeControlScrollView Scrollview;
    public AgeTransform NotificationTable;
    public AgeControlToggle ExpandToggle;
    public AgeModifierPosition PositionModifier;
    public UnityEngine.Transform NotificationItemPrefab;
    
    // Methods
    public void Bind()
    {
        // Looked up on every show; CheckShortcut reads all its key actions through this service.
        this.keyMapperService = Services.GetService<IKeyMappingService>();
        Diagnostics.Assert((this.keyMapperService != null));
    }

    /// <summary>
    /// Reacts to keys only when no modal panel is open and the focused control, if any, does not
    /// claim key input. The pop-up and accept keys are exclusive within one call: the accept key is
    /// tested only when the pop-up key was not pressed.
    /// </summary>
    public void CheckShortcut()
    {
        if (GuiModalPanel.GuiModalManager.CurrentModalPanel == null)
        {
            if ((AgeManager.Instance.FocusedControl == null) || ((AgeManager.Instance.FocusedControl != null) && (!AgeManager.Instance.FocusedControl.IsKeyExclusive)))
            {
                if (this.keyMapperService.GetKeyDown(KeyAction.ControlBindingsMinMaxNotification))
                {
                    // The state is flipped first so OnToggleExpandCB reads the new value back from
                    // the toggle component.
                    this.ExpandToggle.State = !this.ExpandToggle.State;
                    this.OnToggleExpandCB(this.ExpandToggle.gameObject);
                }
                if (this.keyMapperService.GetKeyDown(KeyAction.ControlBindingsNotificationPopUp))
                {
                    List<NotificationItem> notificationItems = this.NotificationTable.GetChildren<NotificationItem>(true);
                    if (notificationItems.Count > 0)
                    {
                        // The pop-up key always works on the last row in the table.
                        NotificationItem newestItem = notificationItems[notificationItems.Count - 1];
                        if (newestItem.GuiNotification.Open)
                        {
                            base.GuiService.Hide(newestItem.GuiNotification.GuiNotificationPanelType);
                        }
                        else
                        {
                            // Only the first open row's panel is hidden before the last row is
                            // opened, since the loop stops at the first match.
                            for (int j = 0; j < notificationItems.Count; j++)
                            {
                                NotificationItem openItem = notificationItems[j];
                                if (openItem.GuiNotification.Open)
                                {
                                    base.GuiService.Hide(openItem.GuiNotification.GuiNotificationPanelType);
                                    break;
                                }
                            }
                            newestItem.GuiNotification.Open = true;
                            // DontRequireReceiver lets the message go to an item with no handler
                            // without an error.
                            newestItem.SendMessage("OnToggleEventCB", newestItem.Toggle.gameObject, SendMessageOptions.DontRequireReceiver);
                        }
                    }
                }
                else if (this.keyMapperService.GetKeyDown(KeyAction.ControlBindingsAcceptNotification))
                {
                    List<NotificationItem> notificationItems = this.NotificationTable.GetChildren<NotificationItem>(true);
                    if (notificationItems.Count > 0)
                    {
                        for (int i = 0; i < notificationItems.Count; i++)
                        {
                            NotificationItem notificationItem = notificationItems[i];
                            if (notificationItem.GuiNotification.Open)
                            {
                                GuiPanel[] guiPanelArray;
                                // The lookup can succeed with a null or empty array, so both are
                                // checked; only the first panel of that type is used.
                                if ((base.GuiService.TryGetGuiPanelByType(notificationItem.GuiNotification.GuiNotificationPanelType, out guiPanelArray) && (guiPanelArray != null)) && (guiPanelArray.Length > 0))
                                {
                                    NotificationPanelBase notificationPanel = guiPanelArray[0] as NotificationPanelBase;
                                    if (notificationPanel != null)
                                    {
                                        AgeControlButton defaultAcceptationButton = notificationPanel.DefaultAcceptationButton;
                                        // The accept button is pressed only if it is enabled,
                                        // visible and has both a target object and a method name
                                        // to send.
                                        if (((defaultAcceptationButton != null) && (defaultAcceptationButton.AgeTransform != null)) && ((defaultAcceptationButton.AgeTransform.Enable && defaultAcceptationButton.AgeTransform.Visible) && (!string.IsNullOrEmpty(defaultAcceptationButton.OnActivateMethod) && (defaultAcceptationButton.OnActivateObject != null))))
                                        {
                                            defaultAcceptationButton.OnActivateObject.SendMessage(defaultAcceptationButton.OnActivateMethod, defaultAcceptationButton.gameObject);
                                        }
                                    }
                                }
                                // The scan stops at the first open row whether or not its button
                                // fired.
                                break;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Opens at most one notification per call. A pending delay is turned into a block:
    /// forbidAutoshow is set, TerminateShowDelay is scheduled and the delay is zeroed so it is not
    /// scheduled twice. Example: after SetShowDelay(2), the next call blocks autoshow for 2
    /// seconds, then TerminateShowDelay lifts the block and calls back here. Rows are scanned in
    /// table order, and the scan stops at the first open row, so only rows before it can be
    /// auto-opened.
    /// </summary>
    public void CheckAutoshow()
    {
        if (this.notificationShowDelay > 0f)
        {
            this.forbidAutoshow = true;
            base.Invoke("TerminateShowDelay", this.notificationShowDelay);
            this.notificationShowDelay = 0f;
        }
        if (!this.forbidAutoshow)
        {
            List<NotificationItem> list = this.NotificationTable.GetChildren<NotificationItem>(true);
            for (int i = 0; i < list.Count; i++)
            {
                NotificationItem item = list[i];
                if (item.GuiNotification.Open)
                {
                    break;
                }
                if (item.GuiNotification.Autoshow && item.GuiNotification.Unread)
                {
                    item.GuiNotification.Open = true;
                    item.SendMessage("OnToggleEventCB", item.Toggle.gameObject, SendMessageOptions.DontRequireReceiver);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Every row bound to this notification gets the dismiss message; matching is by reference, and
    /// this SendMessage requires a receiver.
    /// </summary>
    public void DismissNotification(GuiNotification guiNotification)
    {
        List<NotificationItem> list = this.NotificationTable.GetChildren<NotificationItem>(true);
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].GuiNotification == guiNotification)
            {
                list[i].SendMessage("OnDismissItemCB", list[i].gameObject);
            }
        }
    }

    /// <summary>
    /// Dismisses every row whose global rectangle contains the cursor and returns true if at least
    /// one was dismissed.
    /// </summary>
    public bool HandleRightClick()
    {
        bool dismissed = false;
        Rect rect = new Rect();
        List<NotificationItem> list = this.NotificationTable.GetChildren<NotificationItem>(true);
        for (int i = 0; i < list.Count; i++)
        {
            list[i].AgeTransform.ComputeGlobalPosition(out rect);
            if (rect.Contains(AgeManager.Instance.Cursor))
            {
                list[i].SendMessage("OnDismissItemCB", list[i].gameObject);
                dismissed = true;
            }
        }
        return dismissed;
    }

    /// <summary>
    /// Rebuilds one row per notification from the prefab and binds each through SetupEvent. The
    /// table height is zeroed beforehand and read back after ArrangeChildren as the content height.
    /// </summary>
    public override void RefreshContent()
    {
        this.ExpandToggle.AgeTransform.Visible = this.guiNotificationService.GuiNotifications.Count > 0;
        this.NotificationTable.Height = 0f;
        this.NotificationTable.ReserveChildren(this.guiNotificationService.GuiNotifications.Count, this.NotificationItemPrefab, "Item");
        this.NotificationTable.RefreshChildrenIList<GuiNotification>(this.guiNotificationService.GuiNotifications, this.setupEventDelegate, true, false);
        this.NotificationTable.ArrangeChildren();
        // Space for the list is the panel height minus the scroll view's top and bottom margins.
        // Example: a 600 px panel with margins 20 and 30 leaves 550; a 200 px table then shrinks
        // the scroll view to 200, detaches its top and offsets the table by Y = 350.
        float height = base.AgeTransform.Height - this.Scrollview.AgeTransform.PixelMarginTop - this.Scrollview.AgeTransform.PixelMarginBottom;
        if (this.NotificationTable.Height < height)
        {
            this.Scrollview.AgeTransform.AttachTop = false;
            this.Scrollview.AgeTransform.Height = this.NotificationTable.Height;
            this.NotificationTable.Y = height - this.NotificationTable.Height;
        }
        else
        {
            // When the rows fill or exceed the space, the scroll view is attached to the top
            // again.
            this.Scrollview.AgeTransform.AttachTop = true;
        }
    }

    /// <summary>
    /// Opens only the first row bound to the given notification; does nothing if no row matches.
    /// </summary>
    public void ShowGuiNotification(GuiNotification guiNotification)
    {
        List<NotificationItem> list = this.NotificationTable.GetChildren<NotificationItem>(true);
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].GuiNotification == guiNotification)
            {
                list[i].GuiNotification.Open = true;
                list[i].SendMessage("OnToggleEventCB", list[i].Toggle.gameObject, SendMessageOptions.DontRequireReceiver);
                return;
            }
        }
    }

    /// <summary>
    /// Stores the delay for the next CheckAutoshow and resends the toggle message to every row that
    /// is open.
    /// </summary>
    public void SetShowDelay(float delay)
    {
        this.notificationShowDelay = delay;
        List<NotificationItem> list = this.NotificationTable.GetChildren<NotificationItem>(true);
        for (int i = 0; i < list.Count; i++)
        {
            NotificationItem item = list[i];
            if (item.GuiNotification.Open)
            {
                item.SendMessage("OnToggleEventCB", item.Toggle.gameObject);
            }
        }
    }

    public void Unbind()
    {
    }

    /// <summary>
    /// Rescales minWidth and sets row spacing to 2 px times the scale, rounded; scale 1.5 gives 3.
    /// A refresh 0.1 s later is started only while a game is loaded, which is when changeQueue is
    /// not null.
    /// </summary>
    protected void OnApplyHighDefinition(float scale)
    {
        this.minWidth = Mathf.Round(scale * this.minWidth);
        this.NotificationTable.VerticalSpacing = Mathf.Round(scale * 2f);
        if (this.changeQueue != null)
        {
            UnityCoroutine.StartCoroutine(this, this.DoRefresh(0.1f), null);
        }
    }

    /// <summary>
    /// Clearing doUpdate ends the running UpdateLoop after its current frame.
    /// </summary>
    protected override IEnumerator OnHide(bool instant)
    {
        this.doUpdate = false;
        this.Unbind();
        yield return base.OnHide(instant);
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        // The modifier's start width becomes the collapsed width, and OnLoadGame applies it;
        // automatic modifier playback is turned off, so the expand animation runs only through
        // OnToggleExpandCB.
        this.minWidth = this.PositionModifier.StartWidth;
        this.NotificationTable.VerticalSpacing = 2f * AgeUtils.CurrentUpscaleFactor();
        this.autoPlayModifiers = false;
    }

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
        // Each loaded game gets a fresh queue, starts collapsed at minWidth, and clears
        // NotificationPanelBase.OpenedPanel.
        this.changeQueue = new Queue<CollectionChangeEventArgs>();
        this.guiNotificationService = Services.GetService<IGuiNotificationService>();
        if (this.guiNotificationService != null)
        {
            this.guiNotificationService.GuiNotificationCollectionChange += new CollectionChangeEventHandler(this.GuiEventService_GuiEventCollectionChange);
        }
        this.ExpandToggle.State = false;
        base.AgeTransform.Width = this.minWidth;
        this.setupEventDelegate = new AgeTransform.RefreshTableItem<GuiNotification>(this.SetupEvent);
        NotificationPanelBase.OpenedPanel = null;
        this.EndTurnService = Services.GetService<IEndTurnService>();
        if (this.EndTurnService != null)
        {
            this.EndTurnService.GameClientStateChange += new EventHandler<GameClientStateChangeEventArgs>(this.EndTurnService_GameClientStateChange);
        }
    }

    /// <summary>
    /// Depends on OnLoadGame having set both services. canRefresh is seeded from CanEndTurn until
    /// the next client-state event overrides it, and each show starts a new UpdateLoop.
    /// </summary>
    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        this.Bind();
        this.RefreshContent();
        this.canRefresh = this.EndTurnService.CanEndTurn();
        UnityCoroutine.StartCoroutine(this, this.UpdateLoop(), null);
    }

    protected override void OnUnloadGame(IGame game)
    {
        if (this.EndTurnService != null)
        {
            // Removing a newly built delegate works because delegates compare equal by target and
            // method.
            this.EndTurnService.GameClientStateChange -= new EventHandler<GameClientStateChangeEventArgs>(this.EndTurnService_GameClientStateChange);
            this.EndTurnService = null;
        }
        if (this.guiNotificationService != null)
        {
            this.guiNotificationService.GuiNotificationCollectionChange -= new CollectionChangeEventHandler(this.GuiEventService_GuiEventCollectionChange);
            this.guiNotificationService = null;
        }
        this.setupEventDelegate = null;
        this.NotificationTable.DestroyAllChildren();
        // A null queue makes any UpdateLoop still running stop on its next pass.
        this.changeQueue = null;
        base.OnUnloadGame(game);
    }

    /// <summary>
    /// Counts the duration down by each frame's delta time, then refreshes; zero or less refreshes
    /// at once. Example: 0.25 s at 0.1 s per frame yields three frames (0.15, 0.05, -0.05) and
    /// refreshes on the next resume.
    /// </summary>
    private IEnumerator DoRefresh(float duration)
    {
        if (!this.doRefresh)
        {
            if (duration > 0f)
            {
                float timer = duration;
                while (timer > 0f)
                {
                    timer -= UnityEngine.Time.deltaTime;
                    yield return null;
                }
            }
            this.RefreshContent();
            this.doRefresh = false;
        }
    }

    private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        // States are matched by type name string; any state not listed disables refresh.
        this.canRefresh = false;
        string name = e.GameClientStateType.Name;
        switch (name)
        {
            case "GameClientState_DealWithGameEndingConditions":
            case "GameClientState_Turn_Main":
            case "GameClientState_Turn_Finished":
            case "GameClientState_Turn_FinishedAndLocked":
                this.canRefresh = true;
                break;
        }
    }

    private void GuiEventService_GuiEventCollectionChange(object sender, CollectionChangeEventArgs e)
    {
        // Only queues the change; all handling waits for UpdateLoop.
        this.changeQueue.Enqueue(e);
    }

    /// <summary>
    /// Plays the panel's modifiers forward or back according to the toggle state, then animates
    /// every row to match.
    /// </summary>
    private void OnToggleExpandCB(GameObject obj)
    {
        AgeControlToggle toggle = obj.GetComponent<AgeControlToggle>();
        base.AgeTransform.StartAllModifiers(toggle.State, false);
        List<NotificationItem> list = this.NotificationTable.GetChildren<NotificationItem>(true);
        for (int i = 0; i < list.Count; i++)
        {
            list[i].AnimateExpand(toggle.State);
        }
    }

    /// <summary>
    /// Rows are matched to the changed element by reference. Add slides the matching rows in and
    /// plays the OnLoadEvent sound from an ExtendedGuiElement when that sound is not empty; Remove
    /// slides them out; other actions do nothing here.
    /// </summary>
    private void ProcessAction(CollectionChangeEventArgs e)
    {
        switch (e.Action)
        {
            case CollectionChangeAction.Add:
                {
                    List<NotificationItem> list = this.NotificationTable.GetChildren<NotificationItem>(true);
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (list[i].GuiNotification == e.Element)
                        {
                            list[i].AnimateHorizontal(true);
                            GuiElement element;
                            if (base.GuiService.GuiPanelHelper.TryGetGuiElement(list[i].GuiNotification.RaisedEvent.EventName, out element))
                            {
                                ExtendedGuiElement extendedElement = element as ExtendedGuiElement;
                                if (((extendedElement != null) && (extendedElement.Sounds != null)) && (extendedElement.Sounds[GuiNotification.OnLoadEvent] != string.Empty))
                                {
                                    AgeAudio.AgeAudioInterface.PlaySound(extendedElement.Sounds[GuiNotification.OnLoadEvent]);
                                }
                            }
                        }
                    }
                    return;
                }
            case CollectionChangeAction.Remove:
                {
                    List<NotificationItem> list = this.NotificationTable.GetChildren<NotificationItem>(true);
                    for (int j = 0; j < list.Count; j++)
                    {
                        if (list[j].GuiNotification == e.Element)
                        {
                            list[j].AnimateHorizontal(false);
                        }
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// Run by the Invoke in CheckAutoshow; lifts the block and retries at once.
    /// </summary>
    private void TerminateShowDelay()
    {
        this.forbidAutoshow = false;
        this.CheckAutoshow();
    }

    /// <summary>
    /// Hidden notifications still get a row, but it is disabled and fully transparent.
    /// </summary>
    private void SetupEvent(AgeTransform eventItem, GuiNotification guiEvent, int index)
    {
        NotificationItem notificationItem = eventItem.GetComponent<NotificationItem>();
        notificationItem.InitContent(guiEvent, base.gameObject, this.ExpandToggle.State);
        eventItem.Enable = guiEvent.Visible;
        if (!guiEvent.Visible)
        {
            eventItem.Alpha = 0f;
        }
    }

    /// <summary>
    /// Each frame while refresh is allowed, handles the run of consecutive changes with the same
    /// action at the head of the queue. Add and Refresh rebuild the table first so the new rows
    /// exist before ProcessAction animates them. Example: queue Add, Add, Remove: one frame
    /// rebuilds and handles both Adds, the next handles the Remove and then refreshes after the
    /// slide-out duration. Exceptions are logged and the loop goes on.
    /// </summary>
    private IEnumerator UpdateLoop()
    {
        this.doUpdate = true;
        while (this.doUpdate)
        {
            yield return null;
            try
            {
                if (this.canRefresh && !this.doRefresh)
                {
                    if (this.changeQueue == null)
                    {
                        // A null queue means the game was unloaded, so the loop ends.
                        break;
                    }
                    if (this.changeQueue.Count > 0)
                    {
                        CollectionChangeAction action = this.changeQueue.Peek().Action;
                        if ((action == CollectionChangeAction.Add) || (action == CollectionChangeAction.Refresh))
                        {
                            this.RefreshContent();
                        }
                        while ((this.changeQueue.Count > 0) && (this.changeQueue.Peek().Action == action))
                        {
                            this.ProcessAction(this.changeQueue.Peek());
                            this.changeQueue.Dequeue();
                        }
                        if ((action == CollectionChangeAction.Remove) && (this.NotificationTable.GetChildren().Count > 0))
                        {
                            // The wait before the refresh uses the first row's horizontal slide
                            // duration.
                            NotificationItem item = this.NotificationTable.GetChildren()[0].GetComponent<NotificationItem>();
                            UnityCoroutine.StartCoroutine(this, this.DoRefresh(item.HorizontalModifier.Duration), null);
                        }
                    }
                    this.CheckAutoshow();
                }
            }
            catch (Exception ex)
            {
                Diagnostics.LogError("{0}\n\n{1}", new object[] { ex.Message, ex.StackTrace });
            }
        }
    }

    // Properties
    [Service]
    private IEndTurnService EndTurnService { get; set; }
}
