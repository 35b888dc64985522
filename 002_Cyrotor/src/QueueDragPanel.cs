#region

using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using UnityEngine;

#endregion

/// <summary>
/// Manages an item in city production queue.
/// 
/// The system shows initial item from where drag has started. Dragging item under cursor. Dragging item under the cursor 
/// when mouse hovers a new position on the queue. Move the dragging item under clicked item when finished dragging without moving.
/// Finalize the queue configuration on the server when moving was validated.
/// 
/// </summary>
public class QueueDragPanel : GuiPanel
{
    #region Public variables

    public Transform QueueItemPrefab;
    public float MarginInQueue = 3;

    #endregion

    #region Private variables

    /// <summary>
    /// Working item is the item instance on this panel.
    /// </summary>
    private QueueGuiItem queueItem;

    /// <summary>
    /// Reference item is the item instance being under cursor when dragging started.
    /// </summary>
    private QueueGuiItem referenceQueueItem;

    private bool armLoaded = false;

    #endregion

    #region Public Members

    /// <summary>
    /// Initialize.
    /// </summary>
    public void Arm(QueueGuiItem item)
    {
        // Arm can be called before the panel has loaded; loading here makes sure queueItem exists
        // before it is filled.
        if (! this.armLoaded)
        {
            this.Load();
        }
        this.DragStatus = QueueDragStatus.ARMED;
        this.queueItem.ItemName.Text = item.ItemName.Text;
        this.queueItem.ItemImage.Image = item.ItemImage.Image;
        this.queueItem.TurnValue.Text = item.TurnValue.Text;
        this.queueItem.ConstructionGauge.PercentLeft = item.ConstructionGauge.PercentLeft;
        this.queueItem.ConstructionGauge.PercentRight = item.ConstructionGauge.PercentRight;
        // The dragged copy is display-only, so its cancel and buyout buttons are hidden.
        this.queueItem.CancelButton.AgeTransform.Visible = false;
        this.queueItem.BuyoutButton.AgeTransform.Visible = false;

        // The source item is kept to compare its rank on drop and to reset its interaction once
        // the drag really moves.
        referenceQueueItem = item;
    }

    /// <summary>
    /// Bind panel to this city.
    /// </summary>
    /// <param name="city"></param>
    public void Bind(City city)
    {
        this.City = city;
        DepartmentOfIndustry departmentOfIndustry = city.Empire.GetAgency<DepartmentOfIndustry>();
        this.ConstructionQueue = departmentOfIndustry.GetConstructionQueue(this.City);
        if (this.ConstructionQueue != null)
        {
            // Any change to the queue cancels a drag in progress, because the source item's rank
            // may no longer hold.
            this.ConstructionQueue.CollectionChanged += this.ConstructionQueue_CollectionChanged;
        }

        // Binding always starts with no drag active.
        this.CancelDrag();
    }

    /// <summary>
    /// Cancel the current drag.
    /// </summary>
    public void CancelDrag()
    {
        this.Hide(false);
        this.DragStatus = QueueDragStatus.NONE;
        this.referenceQueueItem = null;
    }

    /// <summary>
    /// Track cursor when dragging inside this panel. This item has started dragged before.
    /// </summary>
    public void Moving()
    {
        // Keeps the panel centred on the cursor. For example, a width of 106 places X at cursor.x
        // - 53.
        this.AgeTransform.X = AgeManager.Instance.Cursor.x - 0.5f * this.AgeTransform.Width;
        this.AgeTransform.Y = AgeManager.Instance.Cursor.y - 0.5f * this.AgeTransform.Height;
    }

    /// <summary>
    /// Mouse down is not enough for drag and dropping. This is confirmed after mouse move. Mous not moved is just a classic left of right click.
    /// </summary>
    public void MovedBeyongThreshold()
    {
        this.Show();
        // Disabled, and loaded with CoversMouse false, so the queue item under the cursor still
        // receives the hover and drop.
        this.AgeTransform.Enable = false;
        this.AgeTransform.X = AgeManager.Instance.Cursor.x - 0.5f * this.AgeTransform.Width;
        this.AgeTransform.Y = AgeManager.Instance.Cursor.y - 0.5f * this.AgeTransform.Height;
        if (referenceQueueItem != null)
            referenceQueueItem.SendMessage("OnResetInteraction", SendMessageOptions.DontRequireReceiver);
        DragStatus = QueueDragStatus.MOVED;
    }

    /// <summary>
    /// Unbind panel to this city
    /// </summary>
    public void Unbind()
    {
        if (this.City != null)
        {
            this.City = null;
        }
        if (this.ConstructionQueue != null)
        {
            this.ConstructionQueue.CollectionChanged -= ConstructionQueue_CollectionChanged;
            this.ConstructionQueue = null;
        }
    }

    /// <summary>
    /// Finish drag by sending an order to server.
    /// </summary>
    /// <param name="lockedTable">
    /// Table can be locked during drag when the server did not validated order ,from which it originates.
    /// </param>
    /// <param name="newRank">target construction queue rank</param>
    /// <param name="orderResponse">response callback</param>
    public void ValidateDrag(AgeTransform lockedTable, int newRank, System.EventHandler<TicketRaisedEventArgs> orderResponse)
    {
        // Do we need to order a server change by checking rank change
        if (newRank != referenceQueueItem.Rank)
        {
            // Reached only when the rank changed. referenceQueueItem must be set, so this must be
            // called after Arm and before CancelDrag. The table is re-enabled only when an order
            // is actually posted.
            lockedTable.Enable = true;
            IPlayerControllerRepositoryService playerControllerRepositoryService = Game.Services.GetService<IPlayerControllerRepositoryService>();
            Diagnostics.Assert(playerControllerRepositoryService != null);
            if (playerControllerRepositoryService != null)
            {
                OrderMoveConstruction order = new OrderMoveConstruction(City.Empire.Index, City.GUID, referenceQueueItem.ConstructionGUID, newRank);
                Ticket ticket;
                // The outcome reaches the caller through orderResponse; the local queue is not
                // reordered here.
                playerControllerRepositoryService.ActivePlayerController.PostOrder(order, out ticket, orderResponse);
            }
        }

        // Complete drag operation
        CancelDrag();
    }

    #endregion

    #region Protected Members

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        this.armLoaded = true;
        this.AgeTransform.NoOverroll = true;
        this.AgeTransform.CoversMouse = false;

        // One item instance is created per load and reused for every drag.
        Transform newItem = Instantiate<Transform>(this.QueueItemPrefab);
        newItem.name = "1DragItem";
        newItem.parent = this.AgeTransform.transform;

        AgeTransform item = newItem.GetComponent<AgeTransform>();
        item.Init();
        queueItem = newItem.GetComponent<QueueGuiItem>();

        // The margin surrounds the item on all sides. For example, an item width of 100 with a
        // margin of 3 gives a panel width of 106 and the item at X 3.
        this.AgeTransform.Width = item.Width + (2 * this.MarginInQueue);
        this.AgeTransform.Height = item.Height + (2 * this.MarginInQueue);
        item.X = this.MarginInQueue;
        item.Y = this.MarginInQueue;
        this.AgeTransform.Z = 0.99f;

        this.CancelDrag();
    }

    protected override void OnUnload()
    {
        // Clearing armLoaded makes the next Arm load again and recreate the item.
        DestroyObject(queueItem.gameObject);
        armLoaded = false;
        base.OnUnload();
    }

    protected override void OnUnloadGame(IGame game)
    {
        this.Unbind();
        base.OnUnloadGame(game);
    }


    #endregion

    #region Private Members

    private void ConstructionQueue_CollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs args)
    {
        // A queue change under an active drag ends the drag without posting an order.
        this.CancelDrag();
    }

    #endregion

    #region Public Properties

    public QueueDragStatus DragStatus { get; private set; }

    public City City { get; private set; }

    public ConstructionQueue ConstructionQueue { get; private set; }

    #endregion
}
