/*
 * Labels one fortress with its unit count, tints the frame and pin line with the occupant's or
 * owner's colour, and shows a quest button when a quest was given. Bind clears the old state,
 * stores the fortress and quest, and fetches the player-controller repository. RefreshContent then
 * draws the label and does nothing while it is unbound. The selection button is enabled only for
 * fortresses occupied by the active player's empire. IsInScreen tests WantedPosition against the
 * screen bounds.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Gui;
public class FortressLabel : MonoBehaviour
{
    #region Members
    public AgeTransform AgeTransform;
    public AgePrimitiveImage FrameAndBackgroundImage;
    public AgePrimitiveLabel UnitNumber;
    public AgePrimitiveImage FomoriansFortressIcon;
    public AgePrimitiveImage FactionFortressIcon;
    public AgeControlButton QuestButton;
    public AgePrimitiveImage PinLine;
    public AgeControlButton SelectionButton;

    /// <summary>
    /// Set from outside this class; within it, only IsInScreen reads it.
    /// </summary>
    public Vector2 WantedPosition;

    private IPlayerControllerRepositoryService playerControllerRepository;
    #endregion

    #region Properties
    public Fortress Fortress { get; private set; }

    public float Height
    {
        get { return this.AgeTransform.Height; }
    }

    public float Width
    {
        get { return this.AgeTransform.Width; }
    }

    /// <summary>
    /// The pin line's X offset inside the label.
    /// </summary>
    public float LeftOffset
    {
        get { return this.PinLine.AgeTransform.X; }
    }

    public bool IsInScreen
    {
        get
        {
            // Returns false only when the label's box lies wholly past one screen edge. On a
            // 1920-wide screen, a 200-wide label at x = -250 ends at -50 and is off screen, while
            // at x = -150 it still overlaps.
            if (this.WantedPosition.x + this.Width < 0 || this.WantedPosition.x > Screen.width ||
                this.WantedPosition.y + this.AgeTransform.Height < 0 || this.WantedPosition.y > Screen.height)
            {
                return false;
            }

            return true;
        }
    }
    #endregion 
    
    #region Properties - Privates
    private Quest QuestGiven { get; set; }
    #endregion

    #region Methods
    public void Bind(Fortress fortress, Quest questGiven, IGuiService guiService)
    {
        // Clearing first means no fortress, quest or repository from an earlier binding survives a
        // rebind.
        this.Unbind();
        this.Fortress = fortress;
        this.QuestGiven = questGiven;

        IGameService gameService = Services.GetService<IGameService>();
        this.playerControllerRepository = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
    }

    public void Unbind()
    {
        this.Fortress = null;
        this.QuestGiven = null;
        this.playerControllerRepository = null;
    }

    public void RefreshContent()
    {
        if (this.Fortress == null)
        {
            return;
        }

        bool enable = false;
        // The button is enabled only when the occupant is the active player's empire. Without a
        // repository it stays disabled.
        if ((this.playerControllerRepository != null) && (this.Fortress.Occupant == this.playerControllerRepository.ActivePlayerController.Empire))
        {
            enable = true;
        }

        this.SelectionButton.AgeTransform.Enable = enable;

        // Setup the icons.
        if (this.Fortress.IsOccupied)
        {
            this.FactionFortressIcon.AgeTransform.Visible = true;
            this.FomoriansFortressIcon.AgeTransform.Visible = false;
            // A new GuiEmpire is built on each refresh to read the occupant's faction logo and
            // colour.
            GuiEmpire guiEmpire = new GuiEmpire(this.Fortress.Occupant);
            this.FactionFortressIcon.Image = guiEmpire.GuiFaction.GetImageTexture(GuiPanel.IconSize.LogoSmall, false);
            this.FactionFortressIcon.TintColor = guiEmpire.Color;
            this.FrameAndBackgroundImage.TintColor = guiEmpire.Color;
            this.PinLine.TintColor = guiEmpire.Color;

            // Setup tooltip.
            this.SelectionButton.AgeTransform.AgeTooltip.Content = "%FortressOccupiedTooltip";
        }
        else
        {
            this.FactionFortressIcon.AgeTransform.Visible = false;
            this.FomoriansFortressIcon.AgeTransform.Visible = true;
            // For an unoccupied fortress, the fortress's own empire colour tints the frame and pin
            // line. The faction icon is hidden and keeps its previous image.
            this.FrameAndBackgroundImage.TintColor = this.Fortress.Empire.Color;
            this.PinLine.TintColor = this.Fortress.Empire.Color;

            // Setup tooltip.
            this.SelectionButton.AgeTransform.AgeTooltip.Content = "%FortressHostileTooltip";
        }

        // Setup unit number.
        this.UnitNumber.Text = this.Fortress.UnitsCount.ToString();

        // Show the explore quest.
        this.QuestButton.AgeTransform.Visible = (this.QuestGiven != null);
    }
    #endregion

    #region Callbacks
    private void OnDestroy()
    {
        this.Unbind();
    }
    
    private void OnSelectFortressCB()
    {
        IViewService viewService = Services.GetService<IViewService>();
        if (viewService != null)
        {
            // Selects the bound fortress and centres the view on it, but only when a view service
            // is registered.
            viewService.SelectAndCenter(this.Fortress, true);
        }
    }

    private void OnClickQuestCB()
    {
        if (this.QuestGiven != null)
        {
            IGuiService guiService = Services.GetService<IGuiService>();
            GameQuestScreen gameQuestScreen = guiService.GetGuiPanel<GameQuestScreen>();
            // Opens the quest screen with the quest that was stored at bind time.
            gameQuestScreen.Show(this.QuestGiven);
        }
    }
    
    private void OnMouseEnterCB()
    {
        IMouseCursorService mouseCursorService = Services.GetService<IMouseCursorService>();
        Diagnostics.Assert(mouseCursorService != null);
        // The key is the type name, so every FortressLabel shares it; each enter must be matched
        // by a leave.
        mouseCursorService.AddKey(this.GetType().ToString());
    }

    private void OnMouseLeaveCB()
    {
        IMouseCursorService mouseCursorService = Services.GetService<IMouseCursorService>();
        Diagnostics.Assert(mouseCursorService != null);
        mouseCursorService.RemoveKey(this.GetType().ToString());
    }
    #endregion
}
