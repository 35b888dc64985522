/*
 * Backs the leader panel for one army. Binding stores the Army on top of the base leader binding.
 * The assign button is hidden whenever any standard unit's design carries the solitary tag. A hero
 * choice becomes an OrderChangeHeroAssignment posted through the active player controller. The
 * player controller repository service is fetched in OnLoadGame and cleared in OnUnloadGame, so
 * ActivePlayerController and hero orders only work between those calls. For privateer armies the
 * order waits for a Yes in a confirmation box, and the chosen hero is held in selectedHero until
 * the answer comes.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;

public class ArmyCommanderPanel : LeaderBasePanel
{
    public Army Army { get; private set; }
    /// <summary>
    /// Yields null before a game has loaded or after it unloads, since the service field is only
    /// set in OnLoadGame.
    /// </summary>
    public PlayerController ActivePlayerController
    {
        get
        {
            if (this.playerControllerRepositoryService == null)
            {
                return null;
            }
            return this.playerControllerRepositoryService.ActivePlayerController;
        }
    }

    public void Bind(Army army)
    {
        // The base binding runs before Army is set, so base code sees the army only through its
        // own binding.
        base.Bind(army);
        this.Army = army;
    }

    public override void Unbind()
    {
        base.Unbind();
        if (this.Army != null)
        {
            this.Army = null;
        }
    }

    /// <summary>
    /// Any non-null unit passes; no further ability test is made here.
    /// </summary>
    protected override bool CheckLeaderAbility(Unit unit)
    {
        return unit != null;
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        yield break;
    }

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
        this.playerControllerRepositoryService = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
        Diagnostics.Assert(this.playerControllerRepositoryService != null);
        yield break;
    }

    protected override void OnUnloadGame(IGame game)
    {
        this.playerControllerRepositoryService = null;
        base.OnUnloadGame(game);
    }

    /// <summary>
    /// If even one of five standard units has the solitary tag, the button is hidden and the base
    /// refresh is skipped entirely, so it cannot make the button visible again.
    /// </summary>
    protected override void RefreshAssignButton()
    {
        if (this.Army != null)
        {
            foreach (Unit unit in this.Army.StandardUnits)
            {
                if (unit.UnitDesign != null && unit.UnitDesign.Tags.Contains(DownloadableContent9.TagSolitary))
                {
                    this.AssignmentButton.AgeTransform.Visible = false;
                    return;
                }
            }
        }
        base.RefreshAssignButton();
    }

    private void ValidateHeroChoice(Unit hero)
    {
        this.selectedHero = hero;
        if (this.Army.IsPrivateers)
        {
            string text = string.Format(AgeLocalizer.Instance.LocalizeString("%ConfirmHeroAssignmentToPrivateers"), new object[0]);
            MessagePanel.Instance.Show(text, string.Empty, MessagePanelButtons.YesNo, new MessagePanel.EventHandler(this.ConfirmAssignment), MessagePanelType.IMPORTANT, new MessagePanelButton[0]);
            return;
        }
        // The non-privateer path posts at once and clears the choice straight away.
        OrderChangeHeroAssignment order = new OrderChangeHeroAssignment(this.Army.Empire.Index, this.selectedHero.GUID, this.Army.GUID);
        this.playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
        this.selectedHero = null;
    }

    /// <summary>
    /// Called by the message panel. Any answer other than Yes drops the choice, and selectedHero is
    /// cleared in every case so a later callback cannot post it again.
    /// </summary>
    private void ConfirmAssignment(object sender, MessagePanelResultEventArgs e)
    {
        if (e.Result == MessagePanelResult.Yes && this.selectedHero != null)
        {
            OrderChangeHeroAssignment order = new OrderChangeHeroAssignment(this.Army.Empire.Index, this.selectedHero.GUID, this.Army.GUID);
            this.playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
        }
        this.selectedHero = null;
    }

    private IPlayerControllerRepositoryService playerControllerRepositoryService;

    private Unit selectedHero;
}
