/*
 * Shows a city's pending construction queue and lets the active player cancel, buy out or reorder
 * its items. Bind attaches the panel to a city and subscribes to the empire's refresh, treasury
 * resource changes and queue changes; those handlers only set NeedRefresh, and RefreshContent then
 * rebuilds the table through QueueItemRefresh. Cancel and buyout post orders and set
 * isWaitingForOrderAnswer, which stops RefreshContent until OnOrderResponse clears the flag. While
 * the panel is shown, the UpdateDrag coroutine polls the mouse every frame and drives the shared
 * QueueDragPanel. OnLoadGame must run before Bind, because Bind reads playerControllerRepository.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using System.ComponentModel;
using Cyrotor;

public class CityQueuePanel : GuiCollapsingPanel
{
    #region Constants

    /// <summary>
    /// Same value as the cursor distance that UpdateDrag compares against before an armed drag
    /// starts moving.
    /// </summary>
    public const float DragThreshold = 3f;

    #endregion

    #region Properties

    public City City { get; private set; }

    public Empire Empire { get; private set; }

    public ConstructionQueue ConstructionQueue { get; private set; }

    /// <summary>
    /// The setter unsubscribes from the old treasury before subscribing to the new one, so only one
    /// treasury ever raises refreshes here. Setting null, as Unbind does, just detaches the
    /// handler.
    /// </summary>
    private DepartmentOfTheTreasury DepartmentOfTheTreasury
    {
        get
        {
            return this.departmentOfTheTreasury;
        }
        set
        {
            if (this.departmentOfTheTreasury != null)
            {
                this.departmentOfTheTreasury.ResourcePropertyChange -= new EventHandler<ResourcePropertyChangeEventArgs>(this.DepartmentOfTheTreasury_ResourcePropertyChange);
            }
            this.departmentOfTheTreasury = value;
            if (this.departmentOfTheTreasury != null)
            {
                this.departmentOfTheTreasury.ResourcePropertyChange += new EventHandler<ResourcePropertyChangeEventArgs>(this.DepartmentOfTheTreasury_ResourcePropertyChange);
            }
        }
    }

    /// <summary>
    /// True when the bound city belongs to another empire than the active player's, which keeps the
    /// table disabled. Unbind sets it back to true, so nothing is interactive until the next Bind.
    /// </summary>
    private bool IsOtherEmpire { get; set; }

    /// <summary>
    /// Swaps the GameClientStateChange subscription the same way the treasury setter does, so
    /// loading a game twice never doubles the handler.
    /// </summary>
    private IEndTurnService EndTurnService
    {
        get
        {
            return this.endTurnService;
        }
        set
        {
            if (this.endTurnService != null)
            {
                this.endTurnService.GameClientStateChange -= new EventHandler<GameClientStateChangeEventArgs>(this.EndTurnService_GameClientStateChange);
            }
            this.endTurnService = value;
            if (this.endTurnService != null)
            {
                this.endTurnService.GameClientStateChange += new EventHandler<GameClientStateChangeEventArgs>(this.EndTurnService_GameClientStateChange);
            }
        }
    }
    #endregion


    #region Fields
    /// <summary>
    /// Cursor position when an item is armed, and afterwards the previous frame's cursor while a
    /// drag is moving.
    /// </summary>
    private Vector2 previousMousePosition = Vector2.zero;
    /// <summary>
    /// Loop condition of UpdateDrag; OnHide clears it, so the coroutine ends at its next check.
    /// </summary>
    private bool updateDrag;
    /// <summary>
    /// Design height captured in OnLoad and restored before each rebuild, so the table starts from
    /// its base size before the children are arranged again.
    /// </summary>
    private float queueTableMinHeight;
    private ReadOnlyCollection<Construction> constructions;
    private DepartmentOfTheTreasury departmentOfTheTreasury;
    /// <summary>
    /// Counter passed by ref through every QueueItemRefresh call in index order. RefreshContent
    /// resets it to zero so the items build on it from a fresh start each time.
    /// </summary>
    private int alreadyPassedTurns;
    private bool isWaitingForOrderAnswer;
    private IPlayerControllerRepositoryService playerControllerRepository;
    private IEndTurnService endTurnService;
    private AgeTransform.RefreshTableItem<Construction> queueItemRefreshDelegate;
    /// <summary>
    /// Shared by all item refreshes in one pass and cleared before each pass, on hide and on
    /// unbind.
    /// </summary>
    private List<ConstructionResourceStock> previousConstructionSurplus = new List<ConstructionResourceStock>();
    private bool interactionsAllowed = true;
    public AgeTransform QueueTable;
    public AgeControlScrollView QueueScrollView;
    public Transform QueueItemPrefab;
    #endregion

    #region Binding

    /// <summary>
    /// Rebinding unbinds first, so the old queue and empire handlers are never left attached next
    /// to the new ones.
    /// </summary>
    public void Bind(City city)
    {
        if (this.City != null)
        {
            this.Unbind();
        }
        this.City = city;
        this.Empire = this.City.Empire;
        this.Empire.Refreshed += new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Simulation_Refreshed);
        // Needs playerControllerRepository, which is only set once OnLoadGame has run.
        this.IsOtherEmpire = this.playerControllerRepository.ActivePlayerController.Empire != this.Empire;
        this.DepartmentOfTheTreasury = this.Empire.GetAgency<DepartmentOfTheTreasury>();
        DepartmentOfIndustry departmentOfIndustry = this.Empire.GetAgency<DepartmentOfIndustry>();
        this.ConstructionQueue = departmentOfIndustry.GetConstructionQueue(this.City);
        // QueueDragPanel is a single shared panel: it is rebound to this city and any drag left
        // over from the previous city is dropped.
        this.GuiService.GetGuiPanel<QueueDragPanel>().Bind(this.City);
        this.GuiService.GetGuiPanel<QueueDragPanel>().CancelDrag();
        if (this.ConstructionQueue != null)
        {
            this.constructions = this.ConstructionQueue.PendingConstructions;
            this.ConstructionQueue.CollectionChanged += new CollectionChangeEventHandler(this.ConstructionQueue_CollectionChanged);
        }
        else
        {
            // A city without a queue gets an empty read-only list, so RefreshContent still has a
            // Count of zero to work with.
            this.constructions = new List<Construction>().AsReadOnly();
        }
    }

    public void Unbind()
    {
        this.GuiService.GetGuiPanel<QueueDragPanel>().CancelDrag();
        this.GuiService.GetGuiPanel<QueueDragPanel>().Unbind();
        this.constructions = null;
        this.previousConstructionSurplus.Clear();
        if (this.ConstructionQueue != null)
        {
            this.ConstructionQueue.CollectionChanged -= new CollectionChangeEventHandler(this.ConstructionQueue_CollectionChanged);
            this.ConstructionQueue = null;
        }
        if (this.Empire != null)
        {
            this.Empire.Refreshed -= new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Simulation_Refreshed);
            this.Empire = null;
        }
        if (this.City != null)
        {
            this.City = null;
        }
        this.DepartmentOfTheTreasury = null;
        // Treats the unbound panel as another empire's, keeping the table disabled.
        this.IsOtherEmpire = true;
    }

    public override void RefreshContent()
    {
        // While a cancel, buyout or reorder order is pending, the queue is not redrawn.
        // OnOrderResponse sets NeedRefresh again once the answer arrives.
        if (this.isWaitingForOrderAnswer)
        {
            return;
        }
        base.RefreshContent();
        // Items read and update this shared state in order, so it has to be reset before the first
        // item refreshes.
        this.previousConstructionSurplus.Clear();
        this.alreadyPassedTurns = 0;
        this.QueueTable.Height = this.queueTableMinHeight;
        // Makes sure there are enough prefab instances for every pending construction before they
        // are filled in.
        this.QueueTable.ReserveChildren(this.constructions.Count, this.QueueItemPrefab, "Construction");
        this.QueueTable.RefreshChildrenIList<Construction>(this.constructions, this.queueItemRefreshDelegate, true, false);
        this.QueueTable.ArrangeChildren();
        this.QueueScrollView.OnPositionRecomputed();
        // Editing is allowed only for the player's own empire and only while orders can be sent.
        this.QueueTable.Enable = (!this.IsOtherEmpire && this.interactionsAllowed);
    }
    #endregion

    #region FrameMoveMethods

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        // Reads the order permission now, since no state change may fire while the panel is
        // visible.
        this.interactionsAllowed = this.playerControllerRepository.ActivePlayerController.CanSendOrders();
        this.updateDrag = true;
        // Started after the flag is set, because the coroutine exits as soon as updateDrag is
        // false.
        this.StartCoroutine(this.UpdateDrag());
        this.isWaitingForOrderAnswer = false;
        this.NeedRefresh = true;
        yield break;
    }

    /// <summary>
    /// Stops refreshes and ends the drag coroutine, then cancels any drag that was still in
    /// progress before the base hide runs.
    /// </summary>
    protected override IEnumerator OnHide(bool instant)
    {
        this.NeedRefresh = false;
        this.previousConstructionSurplus.Clear();
        this.updateDrag = false;
        // Stop any drag
        this.GuiService.GetGuiPanel<QueueDragPanel>().CancelDrag();
        yield return base.OnHide(instant);
        yield break;
    }

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
        this.playerControllerRepository = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
        // Assigning through the property subscribes to turn-state changes.
        this.EndTurnService = Services.GetService<IEndTurnService>();
        yield break;
    }

    /// <summary>
    /// Hides and unbinds before the services are released, then clears the EndTurnService so its
    /// handler is detached.
    /// </summary>
    protected override void OnUnloadGame(IGame game)
    {
        this.Hide(true);
        this.Unbind();
        this.QueueTable.DestroyAllChildren();
        this.EndTurnService = null;
        this.playerControllerRepository = null;
        base.OnUnloadGame(game);
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        this.UseRefreshLoop = true;
        // The delegate is created once and reused by every RefreshChildrenIList call.
        this.queueItemRefreshDelegate = new AgeTransform.RefreshTableItem<Construction>(this.QueueItemRefresh);
        this.isWaitingForOrderAnswer = false;
        this.queueTableMinHeight = this.QueueTable.Height;
        yield break;
    }

    protected override void OnUnload()
    {
        this.QueueTable.DestroyAllChildren();
        this.queueItemRefreshDelegate = null;
        base.OnUnload();
    }
    #endregion

    #region ObserverMethods

    /// <summary>
    /// When the list contents changes
    /// </summary>
    private void ConstructionQueue_CollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        // Reads the list again and reserves children right away, so the table's child count
        // matches the queue before the deferred refresh fills them in.
        this.constructions = this.ConstructionQueue.PendingConstructions;
        this.QueueTable.ReserveChildren(this.constructions.Count, this.QueueItemPrefab, "Construction");
        this.QueueTable.ArrangeChildren();
        this.QueueScrollView.OnPositionRecomputed();
        this.NeedRefresh = true;
    }

    private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
    {
        if (!this.IsVisible)
        {
            return;
        }
        // Only bank account changes trigger a redraw; other resource properties are ignored.
        if (e.ResourcePropertyName == SimulationProperties.BankAccount)
        {
            this.NeedRefresh = true;
            return;
        }
        return;
    }

    /// <summary>
    /// Acts only when the permission to send orders actually flips. When orders become disallowed,
    /// an active drag is cancelled and any open message panel, such as the cancel confirmation, is
    /// hidden.
    /// </summary>
    private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        if (!this.IsVisible)
        {
            return;
        }
        if (this.playerControllerRepository != null && this.playerControllerRepository.ActivePlayerController != null)
        {
            bool canSendOrders = this.playerControllerRepository.ActivePlayerController.CanSendOrders();
            if (this.interactionsAllowed != canSendOrders)
            {
                this.interactionsAllowed = canSendOrders;
                this.QueueTable.Enable = (!this.IsOtherEmpire && this.interactionsAllowed);
                QueueDragPanel queueDragPanel = this.GuiService.GetGuiPanel<QueueDragPanel>();
                if (!this.interactionsAllowed && queueDragPanel.DragStatus != QueueDragStatus.NONE)
                {
                    this.GuiService.GetGuiPanel<QueueDragPanel>().CancelDrag();
                }
                if (!this.interactionsAllowed && MessagePanel.Instance.IsVisible)
                {
                    MessagePanel.Instance.Hide(false);
                }
            }
        }
        return;
    }

    private void Simulation_Refreshed(object sender)
    {
        this.NeedRefresh = true;
    }
    #endregion

    #region EventHandlers

    /// <summary>
    /// Called by RefreshChildrenIList once per construction. It hands each item the shared surplus
    /// list and the running turn counter by ref.
    /// </summary>
    private void QueueItemRefresh(AgeTransform tableItem, Construction construction, int index)
    {
        QueueGuiItem queueGuiItem = tableItem.GetComponent<QueueGuiItem>();
        Diagnostics.Assert(queueGuiItem != null);
        if (queueGuiItem != null)
        {
            queueGuiItem.RefreshContent(this.City, construction, this.previousConstructionSurplus, ref this.alreadyPassedTurns, index, this.GuiService, base.gameObject);
        }
    }
    #endregion

    #region Queue Item panel interactions

    /// <summary>
    /// Holds the construction between OnCancelQueueItem showing the confirmation and
    /// OnConfirmCancelQueueItem receiving the answer. It is cleared after either answer.
    /// </summary>
    private Construction pendingConstructionToCancel;

    private void OnConfirmCancelQueueItem(object sender, MessagePanelResultEventArgs e)
    {
        // Only a Yes answer posts the cancel order; any other result just drops the pending
        // construction.
        if (e.Result == MessagePanelResult.Yes)
        {
            Diagnostics.Assert(this.pendingConstructionToCancel != null);
            OrderCancelConstruction order = new OrderCancelConstruction(this.City.Empire.Index, this.City.GUID, this.pendingConstructionToCancel.GUID);
            Ticket ticket;
            this.playerControllerRepository.ActivePlayerController.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnOrderResponse));
            this.isWaitingForOrderAnswer = true;
        }
        this.pendingConstructionToCancel = null;
    }

    private void OnCancelQueueItem(GameObject obj)
    {
        AgeControlButton button = obj.GetComponent<AgeControlButton>();
        Construction construction = button.OnActivateDataObject as Construction;
        Diagnostics.Assert(construction != null);
        if (construction != null)
        {
            // A confirmation is needed when the item was bought out, or when any non-instant cost
            // already holds stock. Example: a non-instant cost with stock 12 asks first, while all
            // stocks at 0 cancel at once.
            bool needsConfirmation = false;
            if (construction.IsBuyout)
            {
                needsConfirmation = true;
            }
            else
            {
                for (int i = 0; i < construction.CurrentConstructionStock.Length; i++)
                {
                    // Costs and stocks are paired by index, so both arrays must have the same
                    // length.
                    Diagnostics.Assert(construction.ConstructibleElement.Costs.Length == construction.CurrentConstructionStock.Length);
                    if (!construction.ConstructibleElement.Costs[i].Instant && (double)construction.CurrentConstructionStock[i].Stock > 0.0)
                    {
                        needsConfirmation = true;
                        break;
                    }
                }
            }
            if (needsConfirmation)
            {
                this.pendingConstructionToCancel = construction;
                MessagePanel.Instance.Show("%ConfirmOrderCancelConstruction", "%Confirmation", MessagePanelButtons.YesNo, new MessagePanel.EventHandler(this.OnConfirmCancelQueueItem), MessagePanelType.INFORMATIVE, new MessagePanelButton[0]);
                return;
            }
            OrderCancelConstruction order = new OrderCancelConstruction(this.City.Empire.Index, this.City.GUID, construction.GUID);
            // Set before posting, so a refresh triggered by the order does not redraw the stale
            // queue.
            this.isWaitingForOrderAnswer = true;
            Ticket ticket;
            this.playerControllerRepository.ActivePlayerController.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnOrderResponse));
        }
    }

    private void OnBuyoutQueueItem(GameObject obj)
    {
        AgeControlButton button = obj.GetComponent<AgeControlButton>();
        Construction construction = button.OnActivateDataObject as Construction;
        Diagnostics.Assert(construction != null);
        DepartmentOfTheTreasury treasury = this.City.Empire.GetAgency<DepartmentOfTheTreasury>();
        // The treasury check is given the negated buyout cost. If the transfer is not possible, no
        // order is posted and the panel stays unchanged.
        float buyoutCost = -global::DepartmentOfTheTreasury.GetBuyoutCostWithBonus(this.City, construction);
        if (!treasury.IsTransferOfResourcePossible(this.City.Empire, global::DepartmentOfTheTreasury.Resources.Buyout, ref buyoutCost))
        {
            return;
        }
        if (construction != null)
        {
            this.isWaitingForOrderAnswer = true;
            OrderBuyoutConstruction order = new OrderBuyoutConstruction(this.City.Empire.Index, this.City.GUID, construction.GUID);
            Ticket ticket;
            this.playerControllerRepository.ActivePlayerController.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnOrderResponse));
        }
    }

    /// <summary>
    /// Shared answer handler for cancel, buyout and drag reorder orders. It lifts the refresh block
    /// and requests a redraw.
    /// </summary>
    private void OnOrderResponse(object sender, TicketRaisedEventArgs args)
    {
        this.isWaitingForOrderAnswer = false;
        this.NeedRefresh = true;
    }
    #endregion

    #region DragAndDrop methods
    /// <summary>
    /// Runs once per frame while shown and acts on the QueueDragPanel status. With no drag, a left
    /// press on a control whose ancestor chain contains a QueueGuiItem arms that item. On release,
    /// an armed item is cancelled and a moving item is dropped. While the button is held, an armed
    /// item waits for the threshold and a moving item tracks the cursor.
    /// </summary>
    private IEnumerator UpdateDrag()
    {
        while (this.updateDrag)
        {
            if (this.GuiService.GetGuiPanel<QueueDragPanel>().DragStatus == QueueDragStatus.NONE)
            {
                if (Input.GetMouseButtonDown(0) && AgeManager.Instance.ActiveControl != null)
                {
                    AgeTransform ageTransform = AgeManager.Instance.ActiveControl.AgeTransform;
                    // Walks up from the clicked control, so a press on a child button or label
                    // still finds its queue item.
                    while (ageTransform != null)
                    {
                        QueueGuiItem queueGuiItem = ageTransform.GetComponent<QueueGuiItem>();
                        if (queueGuiItem != null)
                        {
                            this.previousMousePosition = AgeManager.Instance.Cursor;
                            this.GuiService.GetGuiPanel<QueueDragPanel>().Arm(queueGuiItem);
                            break;
                        }
                        ageTransform = ageTransform.GetParent();
                    }
                }
            }
            else if (Input.GetMouseButtonUp(0))
            {
                // A release before the cursor moved past the threshold counts as a click, not a
                // drag.
                if (this.GuiService.GetGuiPanel<QueueDragPanel>().DragStatus == QueueDragStatus.ARMED)
                {
                    this.GuiService.GetGuiPanel<QueueDragPanel>().CancelDrag();
                }
                else
                {
                    // Compute target rank
                    int toRank = 0;

                    if (this.ConstructionQueue != null)
                    {
                        // Dropping outside any item targets the end of the queue. With 4 items, a
                        // release over empty space gives rank 4, while a release over the item
                        // with rank 1 gives rank 1.
                        toRank = this.ConstructionQueue.Length;
                    }

                    if (AgeManager.Instance.ActiveControl != null)
                    {
                        AgeTransform parent = AgeManager.Instance.ActiveControl.AgeTransform;
                        Rect rect = new Rect();
                        parent.ComputeGlobalPosition(out rect);

                        while (parent != null)
                        {
                            QueueGuiItem queueGuiItem = parent.GetComponent<QueueGuiItem>();
                            if (queueGuiItem != null)
                            {
                                toRank = queueGuiItem.Rank;
                                break;
                            }
                            parent = parent.GetParent();
                        }
                    }

                    this.GuiService.GetGuiPanel<QueueDragPanel>().ValidateDrag(this.QueueTable, toRank, new EventHandler<TicketRaisedEventArgs>(this.OnOrderResponse));
                }
            }
            else
            {
                if (this.GuiService.GetGuiPanel<QueueDragPanel>().DragStatus == QueueDragStatus.ARMED)
                {
                    float magnitude = (this.previousMousePosition - AgeManager.Instance.Cursor).magnitude;
                    // Compares the distance from the arm position. Example: (100,100) to (102,102)
                    // is about 2.83 and stays armed, while (103,102) is about 3.6 and starts the
                    // move.
                    if ((double)magnitude > 3.0)
                    {
                        this.GuiService.GetGuiPanel<QueueDragPanel>().MovedBeyongThreshold();
                        this.previousMousePosition = AgeManager.Instance.Cursor;
                    }
                }
                else
                {
                    // Acts only when the cursor moved since last frame. Leaving the scroll view's
                    // global rect cancels the drag, and moving inside it updates the drag.
                    if (this.previousMousePosition.x != AgeManager.Instance.Cursor.x || this.previousMousePosition.y != AgeManager.Instance.Cursor.y)
                    {
                        Rect scrollViewRect = new Rect();

                        this.QueueScrollView.AgeTransform.ComputeGlobalPosition(out scrollViewRect);
                        if (!scrollViewRect.Contains(AgeManager.Instance.Cursor))
                        {
                            this.GuiService.GetGuiPanel<QueueDragPanel>().CancelDrag();
                        }
                        else
                        {
                            this.GuiService.GetGuiPanel<QueueDragPanel>().Moving();
                        }
                    }
                    this.previousMousePosition = AgeManager.Instance.Cursor;
                }
            }
            // Yields one frame, so input is polled once per frame until updateDrag is cleared.
            yield return null;
        }
        yield break;
    }
    #endregion
}
