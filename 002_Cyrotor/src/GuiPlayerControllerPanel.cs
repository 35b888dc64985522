/*
 * Non-modal panel that binds to the Empire of the repository's active player controller and
 * follows it as it changes. OnLoadGame obtains and subscribes to the repository, then waits frame
 * by frame for a controller. OnUnloadGame clears the controller, then the repository, so the panel
 * ends unbound and unsubscribed.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GuiPlayerControllerPanel : GuiPanel
{
	private PlayerController playerController;

	private IPlayerControllerRepositoryService playerControllerRepository;

	public Empire Empire
	{
		get;
		private set;
	}

	public PlayerController PlayerController
	{
		get
		{
			return playerController;
		}
		private set
		{
			// Setting a controller always unbinds the previous one first; only a controller whose
			// Empire is an Empire leads to Bind, and the other cases log an error and leave the
			// panel unbound.
			if (playerController != null)
			{
				Unbind();
			}
			playerController = value;
			if (playerController == null)
			{
				return;
			}
			if (playerController.Empire == null)
			{
				Diagnostics.LogError("The PlayerController.Empire is null");
			}
			else if (!(playerController.Empire is Empire))
			{
				Diagnostics.LogError("The PlayerController.Empire is not Empire");
			}
			else
			{
				Bind(playerController.Empire as Empire);
			}
		}
	}

	private IPlayerControllerRepositoryService PlayerControllerRepository
	{
		get
		{
			return playerControllerRepository;
		}
		set
		{
			// The handler moves with the repository: it is removed from the old one and added to
			// the new one when that is not null.
			if (playerControllerRepository != null)
			{
				playerControllerRepository.ActivePlayerControllerChange -= PlayerControllerRepository_ActivePlayerControllerChange;
			}
			playerControllerRepository = value;
			if (playerControllerRepository != null)
			{
				playerControllerRepository.ActivePlayerControllerChange += PlayerControllerRepository_ActivePlayerControllerChange;
			}
		}
	}

	public virtual void Bind(Empire empire)
	{
		if (Empire == empire)
		{
			return;
		}
		if (Empire != null)
		{
			Unbind();
		}
		Empire = empire;
	}

	public virtual void Unbind()
	{
		Empire = null;
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		PlayerControllerRepository = GameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
		Diagnostics.Assert(PlayerControllerRepository != null);
		PlayerController = PlayerControllerRepository.ActivePlayerController;
		// Yields each frame until the setter receives a non-null controller, either here or from
		// the change event.
		while (PlayerController == null)
		{
			yield return null;
		}
	}

	protected override void OnUnloadGame(Cyrotor.Unity.Game.IGame game)
	{
		PlayerController = null;
		PlayerControllerRepository = null;
		base.OnUnloadGame(game);
	}

	protected virtual void PlayerControllerRepository_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs eventArgs)
	{
		Diagnostics.Assert(eventArgs != null);
		PlayerController = eventArgs.ActivePlayerController;
	}
}
