/*
 * Lists one status line per player in the game, each filled from the active player controller's
 * empire. On game load it caches the player-controller repository, and the property setter
 * subscribes to the repository's active-controller change event so the cached controller follows
 * it. Each show rebuilds the lines from the player repository. Unloading the game drops the
 * controller and the subscription, and unloading the panel destroys the created lines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeaturePlayersStatus : GuiPanelFeature
{
	public AgeTransform PlayerStatusLineContainer;

	public Transform PlayerStatusLinePrefab;

	private IPlayerControllerRepositoryService playerControllerRepository;

	public PlayerController PlayerController { get; private set; }

	public override StaticString InternalName
	{
		get
		{
			return "PlayersStatus";
		}
		protected set
		{
		}
	}

	/// <summary>
	/// Every assignment moves the event subscription from the old repository to the new one, and
	/// assigning null only unsubscribes. This is why OnUnloadGame clears it through the property.
	/// </summary>
	private IPlayerControllerRepositoryService PlayerControllerRepository
	{
		get
		{
			return this.playerControllerRepository;
		}
		set
		{
			if (this.playerControllerRepository != null)
			{
				this.playerControllerRepository.ActivePlayerControllerChange -= this.PlayerControllerRepository_ActivePlayerControllerChange;
			}
			this.playerControllerRepository = value;
			if (this.playerControllerRepository != null)
			{
				this.playerControllerRepository.ActivePlayerControllerChange += this.PlayerControllerRepository_ActivePlayerControllerChange;
			}
		}
	}

	public void RefreshContent()
	{
		IPlayerRepositoryService playerRepositoryService = base.Game.Services.GetService<IPlayerRepositoryService>();
		global::Cyrotor.Diagnostics.Assert(playerRepositoryService != null);
		this.PlayerStatusLineContainer.Height = 0f;
		// Reserving enough children from the prefab before the refresh lets RefreshChildrenIList
		// bind one line per player; the height is reset first so that ArrangeChildren can
		// recompute it.
		this.PlayerStatusLineContainer.ReserveChildren(playerRepositoryService.Count, this.PlayerStatusLinePrefab, "Player");
		this.PlayerStatusLineContainer.RefreshChildrenIList(playerRepositoryService.AsReadOnlyList(), new AgeTransform.RefreshTableItem<Player>(this.SetupPlayerLine), true, false);
		this.PlayerStatusLineContainer.ArrangeChildren();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.RefreshContent();
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		this.PlayerControllerRepository = base.GameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
		global::Cyrotor.Diagnostics.Assert(this.PlayerControllerRepository != null);
		this.PlayerController = this.PlayerControllerRepository.ActivePlayerController;
		// Loading does not finish until an active controller exists; the loop yields a frame at a
		// time while the change handler sets PlayerController.
		while (this.PlayerController == null)
		{
			yield return null;
		}
	}

	/// <summary>
	/// The controller and repository are cleared before the base unload, and clearing the
	/// repository detaches the event handler.
	/// </summary>
	protected override void OnUnloadGame(Cyrotor.Unity.Game.IGame game)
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
		this.PlayerStatusLineContainer.DestroyAllChildren();
		base.OnUnload();
	}

	protected virtual void PlayerControllerRepository_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs eventArgs)
	{
		global::Cyrotor.Diagnostics.Assert(eventArgs != null);
		this.PlayerController = eventArgs.ActivePlayerController;
	}

	private void SetupPlayerLine(AgeTransform tableItem, Player player, int index)
	{
		FeaturePlayerStatusItem component = tableItem.GetComponent<FeaturePlayerStatusItem>();
		global::Cyrotor.Diagnostics.Assert(component != null, "Item is null");
		// Each line is compared against the active controller's empire, so PlayerController must
		// already be set, which OnLoadGame ensures.
		component.RefreshContent(player, this.PlayerController.Empire as Empire, this.GuiService.GuiPanelHelper);
	}
}
