/*
 * Screen that binds to the active player controller's Empire in the same way as the panels. It
 * adds a cancel handler that falls back to the game world screen, aligns its title buttons on show
 * and records itself as the last navigable screen. Binding follows the repository's change event,
 * which is subscribed in OnLoadGame and released in OnUnloadGame.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GuiPlayerControllerScreen : GuiScreen
{
	public ButtonAligner TitleGroup;

	/// <summary>
	/// Shared by all screens of this type: the most recently shown screen whose EnableNavigation
	/// was true.
	/// </summary>
	internal static GuiPlayerControllerScreen LastSelection;

	private PlayerController playerController;

	private IPlayerControllerRepositoryService playerControllerRepository;

	public Empire Empire
	{
		get;
		private set;
	}

	public bool EnableNavigation
	{
		get;
		protected set;
	}

	public PlayerController PlayerController
	{
		get
		{
			return playerController;
		}
		private set
		{
			// The old controller is unbound before the new one is stored; a null controller, or
			// one whose Empire is not an Empire, leaves the screen unbound.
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

	public override bool HandleCancelRequest()
	{
		bool result = false;
		// A right-click is first offered to the notification list. If the list does not handle it,
		// or the cancel came from another input, the game world screen is shown and the request
		// counts as handled, so the method returns true on every path.
		if (UnityEngine.Input.GetMouseButtonDown(1))
		{
			result = base.GuiService.GetGuiPanel<NotificationListPanel>().HandleRightClick();
		}
		if (!result)
		{
			base.GuiService.GetGuiPanel<GameWorldScreen>().Show();
			result = true;
		}
		return result;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		if (TitleGroup != null)
		{
			TitleGroup.Align();
		}
		if (EnableNavigation)
		{
			LastSelection = this;
		}
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		PlayerControllerRepository = GameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
		Diagnostics.Assert(PlayerControllerRepository != null);
		PlayerController = PlayerControllerRepository.ActivePlayerController;
		// The load coroutine waits here until an active controller exists.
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
