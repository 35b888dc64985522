/*
 * Lists one status line per player in the game, each refreshed against the active player's empire.
 * OnLoadGame binds the player controller repository and takes the current active controller. The
 * repository setter moves the active-controller-change subscription from the old repository to the
 * new one, and the handler keeps the controller current after that. Each OnShow rebuilds the lines
 * after the base show, and OnUnload destroys them. Setting the repository to null in OnUnloadGame
 * detaches the handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeatureRewardPlayersCompletion : GuiPanelFeature
{
    public AgeTransform RewardPlayerCompletionLineContainer;

    public Transform RewardPlayerCompletionLinePrefab;

    private IPlayerControllerRepositoryService playerControllerRepository;

    public PlayerController PlayerController { get; private set; }

    public override StaticString InternalName { get { return "PlayersStatus"; } protected set { } }

    private IPlayerControllerRepositoryService PlayerControllerRepository
    {
        get
        {
            return this.playerControllerRepository;
        }
        set
        {
            // Unsubscribing before replacing keeps the handler attached to at most one repository,
            // so reassignment or unload leaves no stale subscription.
            if (this.playerControllerRepository != null)
            {
                this.playerControllerRepository.ActivePlayerControllerChange -= new EventHandler<ActivePlayerControllerChangeEventArgs>(this.PlayerControllerRepository_ActivePlayerControllerChange);
            }
            this.playerControllerRepository = value;
            if (this.playerControllerRepository != null)
            {
                this.playerControllerRepository.ActivePlayerControllerChange += new EventHandler<ActivePlayerControllerChangeEventArgs>(this.PlayerControllerRepository_ActivePlayerControllerChange);
            }
        }
    }

    public void RefreshContent()
    {
        IPlayerRepositoryService service = Game.Services.GetService<IPlayerRepositoryService>();
        Diagnostics.Assert(service != null);

        this.RewardPlayerCompletionLineContainer.Height = 0f;
        // The row count follows the player repository's count, one row per player.
        this.RewardPlayerCompletionLineContainer.ReserveChildren(service.Count, this.RewardPlayerCompletionLinePrefab, "Player");
        this.RewardPlayerCompletionLineContainer.RefreshChildrenIList<Player>(service.AsReadOnlyList(), new AgeTransform.RefreshTableItem<Player>(this.SetupPlayerLine), true, false);
        this.RewardPlayerCompletionLineContainer.ArrangeChildren();
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);

        RefreshContent();
    }

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
        this.PlayerControllerRepository = GameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
        Diagnostics.Assert(this.PlayerControllerRepository != null);
        this.PlayerController = this.PlayerControllerRepository.ActivePlayerController;
        // Waits one frame at a time until a controller is set, either just above or by the change
        // handler.
        while (ReferenceEquals(PlayerController, null))
        {
            yield return null;
        }
    }

    protected override void OnUnloadGame(IGame game)
    {
        this.PlayerController = null;
        this.PlayerControllerRepository = null;
        base.OnUnloadGame(game);
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
    }

    protected override void OnUnload()
    {
        this.RewardPlayerCompletionLineContainer.DestroyAllChildren();
        base.OnUnload();
    }

    protected virtual void PlayerControllerRepository_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs eventArgs)
    {
        Diagnostics.Assert(eventArgs != null);
        // Keeps the empire used by SetupPlayerLine in step with the active player; lines already
        // shown update on the next refresh.
        this.PlayerController= eventArgs.ActivePlayerController;
    }
    private void SetupPlayerLine(AgeTransform tableItem, Player player, int index)
    {
        FeaturePlayerStatusItem featurePlayerStatusItem = tableItem.GetComponent<FeaturePlayerStatusItem>();
        Diagnostics.Assert(featurePlayerStatusItem != null, "Item is null");
        // Each line is refreshed with the active controller's empire as reference, so the
        // controller must be set, which OnLoadGame waits for.
        featurePlayerStatusItem.RefreshContent(player, this.PlayerController.Empire as Empire, GuiService.GuiPanelHelper);
    }
}
