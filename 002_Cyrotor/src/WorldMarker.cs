/*
 * Places a quest marker in the world for any game entity with a world position, and shows its mesh
 * only to the empire the quest belongs to. Ignite copies the position, parents the object under
 * its world patch and fetches the player controller and quest repositories. It then subscribes to
 * active player changes and builds the marker mesh into helper content before a first visibility
 * check. Each later change of active player reruns the check. Release clears the mesh content and
 * unsubscribes.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System;
using System.Collections;
using UnityEngine;

public class WorldMarker : WorldEntity
{
    #region members...

    /// <summary>
    /// Protected so subclasses can read the entity's position source; set in Ignite and non-null
    /// once past the type check.
    /// </summary>
    protected IGameEntityWithWorldPosition gameEntityWithWorldPosition;
    private WorldEntityHelper.WorldEntityHelperContent worldEntityHelperContent;

    #endregion

    #region properties...

    private IPlayerControllerRepositoryService PlayerControllerRepositoryService
    {
        get;
        set;
    }

    private QuestMarker QuestMarker
    {
        get;
        set;
    }

    private IQuestRepositoryService QuestRepositoryService
    {
        get;
        set;
    }

    #endregion

    #region methods...

    public override IEnumerator Ignite(IGameEntity gameEntity, Cyrotor.Unity.Framework.IServiceProvider serviceProvider)
    {
        yield return base.Ignite(gameEntity, serviceProvider);

        // link simulation object with world entity.
        this.QuestMarker = gameEntity as QuestMarker;

        // link simulation object with world entity.
        IGlobalPositionningService globalPositionningService = serviceProvider.GetService<IGlobalPositionningService>();
        this.gameEntityWithWorldPosition = (gameEntity as IGameEntityWithWorldPosition);
        if (this.gameEntityWithWorldPosition == null)
        {
            throw new System.InvalidOperationException("The game entity is not a game entity with a world position.");
        }

        // init world position.
        this.WorldPosition = this.gameEntityWithWorldPosition.WorldPosition;

        // attach to parent transform.
        WorldPatch parent = globalPositionningService.GetWorldPatch(base.WorldPosition);
        if (parent == null)
        {
            global::Cyrotor.Diagnostics.LogError("Invalid null world patch for world position '{0}'.", new object[]
            {
                base.WorldPosition.ToString()
            });
            // Leaving here skips the service lookup, the subscription and the mesh creation, which
            // is why Release checks both fields for null.
            yield break;
        }
        base.transform.parent = parent.RootedTransform;
        Vector3 targetPosition = globalPositionningService.Get3DPosition(base.WorldPosition);
        base.transform.position = targetPosition;

        // initialize services..
        Cyrotor.Unity.Game.IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
        this.PlayerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
        this.PlayerControllerRepositoryService.ActivePlayerControllerChange += PlayerControllerRepositoryService_ActivePlayerControllerChange;
        this.QuestRepositoryService = gameService.Game.Services.GetService<IQuestRepositoryService>();

        this.worldEntityHelperContent = new WorldEntityHelper.WorldEntityHelperContent();
        // The combined marker mesh is collected in worldEntityHelperContent, so SetVisible can
        // toggle it and Clear in Release can remove it.
        WorldEntityHelper.CombinesMeshIFP(this, this.WorldPosition, PrimitiveLayerMask.Marker, PrimitiveLayerMask.Marker, worldEntityHelperContent);

        this.UpdateVisibility();
    }

    public override void Release()
    {
        base.Release();

        if (this.worldEntityHelperContent != null)
        {
            this.worldEntityHelperContent.Clear();
            this.worldEntityHelperContent = null;
        }

        if (this.PlayerControllerRepositoryService != null)
        {
            this.PlayerControllerRepositoryService.ActivePlayerControllerChange -= PlayerControllerRepositoryService_ActivePlayerControllerChange;
            this.PlayerControllerRepositoryService = null;
        }
    }

    /// <summary>
    /// Virtual so derived markers can react differently; the base just rechecks visibility for the
    /// new active player.
    /// </summary>
    protected virtual void PlayerControllerRepositoryService_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs e)
    {
        this.UpdateVisibility();
    }

    private void UpdateVisibility()
    {
        Quest quest;
        // Visible only when the quest exists and its EmpireBits equals the active empire's Bits
        // exactly, not merely overlaps. For example, quest bits 0b0101 against empire bits 0b0001
        // hide the marker.
        if (this.QuestMarker != null && this.QuestRepositoryService.TryGetValue(this.QuestMarker.QuestGUID, out quest) && quest.EmpireBits == this.PlayerControllerRepositoryService.ActivePlayerController.Empire.Bits)
        {
            this.worldEntityHelperContent.SetVisible(true);
        }
        else
        {
            this.worldEntityHelperContent.SetVisible(false);
        } 
    }

    #endregion

}
