/*
 * Marks a city's dry dock with a label. The selection button is enabled only for cities of the
 * active player's empire, and a forbidden icon shows when the dry-dock tile is frozen water. Bind
 * clears any earlier binding, then sets the city and a GuiEmpire wrapper whose setters hook
 * Refreshed events, and fetches game services; Unbind releases these in reverse. Refresh events
 * from the city or its empire redraw the content. Selecting the label switches the cursor to a
 * dry-dock district placement cursor for the city.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Gui;
public class DryDockLabel : MonoBehaviour
{
    #region Members
    public AgeTransform AgeTransform;
    public AgeControlButton SelectionButton;
    public AgeTransform Foreground;
    public AgeTransform ForbiddenIcon;

    private City city;
    private GuiEmpire guiEmpire;
    private IPlayerControllerRepositoryService playerControllerRepository;
    private IWorldPositionningService worldPositionningService;
    #endregion

    #region Properties
    public City City
    {
        get
        {
            return this.city;
        }
        // The handler is detached from the old city before the swap, so a label rebound to another
        // city stops reacting to the old city's refreshes.
        private set
        {
            // Unsubscribe from the previous city, if any.
            if (this.city != null)
            {
                this.city.Refreshed -= new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.City_Refreshed);
            }

            this.city = value;

            // Subscribe for this new city, if any.
            if (this.city != null)
            {
                this.city.Refreshed += new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.City_Refreshed);
            }
        }
    }

    public GuiEmpire GuiEmpire
    {
        get
        {
            return this.guiEmpire;
        }
        // The handler is attached to the wrapped Empire's Refreshed event, not to the GuiEmpire
        // object itself.
        private set
        {
            // Unsubscribe from the previous guiEmpire, if any.
            if (this.guiEmpire != null)
            {
                this.guiEmpire.Empire.Refreshed -= new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Empire_Refreshed);
            }

            this.guiEmpire = value;

            // Subscribe for this new guiEmpire, if any.
            if (this.guiEmpire != null)
            {
                this.guiEmpire.Empire.Refreshed += new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Empire_Refreshed);
            }
        }
    }

    public float Height
    {
        get { return this.AgeTransform.Height; }
    }

    public float Width
    {
        get { return this.AgeTransform.Width; }
    }
    #endregion 

    #region Methods
    public void Bind(City city, IGuiPanelHelper helper)
    {
        this.Unbind();
        this.City = city;
        // This reads City.Empire, so passing a null city to Bind throws here, after the previous
        // binding has already been cleared.
        this.GuiEmpire = new GuiEmpire(this.City.Empire);

        IGameService gameService = Services.GetService<IGameService>();
        this.playerControllerRepository = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
        this.worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
    }

    public void Unbind()
    {
        this.worldPositionningService = null;
        this.playerControllerRepository = null;
        // Assigning null runs the property setters, which detach the city and empire refresh
        // handlers.
        this.GuiEmpire = null;
        this.City = null;
    }

    public void RefreshContent()
    {
        if (this.City == null)
        {
            return;
        }

        if (this.City.Empire == null)
        {
            return;
        }

        bool enable = false;
        // Enabled only when the city's empire is the active player's empire. Without a repository
        // the button stays disabled.
        if ((this.playerControllerRepository != null) && (this.City.Empire == this.playerControllerRepository.ActivePlayerController.Empire))
        {
            enable = true;
        }

        this.SelectionButton.AgeTransform.Enable = enable;

        // With no positioning service, the forbidden icon keeps whatever visibility it had before.
        if (this.worldPositionningService != null)
        {
            if (this.worldPositionningService.IsFrozenWaterTile(this.City.DryDockPosition))
            {
                this.ForbiddenIcon.Visible = true;
            }
            else
            {
                this.ForbiddenIcon.Visible = false;
            }
        }
    }
    #endregion

    #region Callbacks
    /// <summary>
    /// Unbinding on destroy detaches the handlers, so the city's and empire's events no longer hold
    /// this destroyed label.
    /// </summary>
    private void OnDestroy()
    {
        this.Unbind();
    }

    private void OnSelectCB()
    {
        if (this.City == null)
        {
            return;
        }

        ICursorService cursorService = Services.GetService<ICursorService>();
        if (cursorService != null)
        {
            // The current cursor is backed up before the switch, and the placement cursor receives
            // the bound city as its only argument.
            cursorService.Backup();
            cursorService.ChangeCursor(typeof(DryDockDistrictWorldPlacementCursor), new object[] { this.City });
        }
    }

    private void OnMouseEnterCB()
    {
        IMouseCursorService mouseCursorService = Services.GetService<IMouseCursorService>();
        Diagnostics.Assert(mouseCursorService != null);
        // The key is the type name, so every DryDockLabel shares it; each enter must be matched by
        // a leave.
        mouseCursorService.AddKey(this.GetType().ToString());
    }

    private void OnMouseLeaveCB()
    {
        IMouseCursorService mouseCursorService = Services.GetService<IMouseCursorService>();
        Diagnostics.Assert(mouseCursorService != null);
        mouseCursorService.RemoveKey(this.GetType().ToString());
    }

    private void City_Refreshed(object sender)
    {
        this.RefreshContent();
    }

    private void Empire_Refreshed(object sender)
    {
        this.RefreshContent();
    }
    #endregion
}
