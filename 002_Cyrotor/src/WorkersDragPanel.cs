using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// Follows the mouse with a worker count while workers are dragged between jobs, then posts the
/// move order or cancels.
/// </summary>
public class WorkersDragPanel : GuiPanel
{

    public AgePrimitiveLabel WorkersNumber;

    public Vector2 CursorOffset; // Offset du curseur par rapport à la miniature liée à ce panneau (en Px)

    public bool DragInProgress; // Drag en cours ?

    public bool DragMoved; // La souris a bougée stp ?

    public StaticString StartingWorkerType; // Type de travailleur d'origine (pop/farmer/worker/scientist/dust)

    public int NumberOfWorkers; // Nombre de worker à bouger

    private bool updateDragPosition; // Désactive le script lorsque le panel est désactivé

    private Vector2 cursor; // Position curseur en cours
    private IPlayerControllerRepositoryService playerRepositoryService;

    public City City
    {
        get;
        private set;
    }

    /// <summary>
    /// Sets up the drag without showing the panel; it only appears once StartDrag reports that the
    /// mouse moved.
    /// </summary>
    public void InitDrag(City city, StaticString workerType, int numberOfWorkers)
    {
        DragInProgress = true;
        DragMoved = false;
        City = city;
        StartingWorkerType = workerType;
        NumberOfWorkers = numberOfWorkers;
        WorkersNumber.Text = NumberOfWorkers.ToString();
    }

    public void StartDrag()
    {
        DragMoved = true;
        Show();
    }

    public void ValidateDrag(AgeTransform lockedTable, StaticString destinationWorkerType, System.EventHandler<TicketRaisedEventArgs> handler)
    {
        // Zero or negative counts cancel instead of posting an empty order.
        if (NumberOfWorkers <= 0)
        {
            CancelDrag();
            return;
        }

        // Check que le nombre de worker souhaité soit inférieur ou égal au nombre de population ici
        float populationNumber = City.GetPropertyValue(StartingWorkerType);
        // The count is checked against the city's current value for the starting type, so a city
        // that lost workers during the drag cancels the move.
        if (populationNumber < NumberOfWorkers)
        {
            CancelDrag();
            return;
        }

        // The table stays disabled after the order is posted; re-enabling it is left to the ticket
        // handler.
        lockedTable.Enable = false; // Désactive les interactions de la table verrouillée

        Ticket ticket;
        OrderMovePopulation orderMovePopulation = new OrderMovePopulation(City.Empire.Index, City.GUID, StartingWorkerType, destinationWorkerType, NumberOfWorkers);
        this.playerRepositoryService.ActivePlayerController.PostOrder(orderMovePopulation, out ticket, handler);

        Hide(false);
    }

    public void CancelDrag()
    {
        Hide(false);
    }

    protected override System.Collections.IEnumerator OnHide(bool instant)
    {
        // Clearing the flag ends the position coroutine on its next frame, since the loop checks
        // it each iteration.
        updateDragPosition = false;

        DragInProgress = false;
        DragMoved = false;
        City = null;
        yield return base.OnHide(instant);
    }

    protected override System.Collections.IEnumerator OnLoad()
    {
        yield return base.OnLoad();
    }

    protected override System.Collections.IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
        playerRepositoryService = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
        yield break;
    }

    protected override System.Collections.IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);

        updateDragPosition = true;

        Cyrotor.Unity.UnityCoroutine.StartCoroutine(this, UpdateDragPosition(), null);
    }

    protected override void OnUnloadGame(Cyrotor.Unity.Game.IGame game)
    {
        City = null;
        playerRepositoryService = null;
        base.OnUnloadGame(game);
    }

    private System.Collections.IEnumerator UpdateDragPosition()
    {
        // update position
        while (updateDragPosition)
        {
            cursor = Input.mousePosition;
            // Input.mousePosition counts Y from the bottom of the screen, while GUI Y counts from
            // the top; at height 1080, a mouse Y of 100 becomes 980.
            cursor.y = Screen.height - cursor.y; // Vertical flip for GUI

            AgeTransform.X = cursor.x + CursorOffset.x;
            AgeTransform.Y = cursor.y + CursorOffset.y;
            yield return null;
        }
    }

}
