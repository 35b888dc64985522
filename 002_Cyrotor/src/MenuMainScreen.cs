using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using UnityEngine;

/// <summary>
/// The main menu (shown by the out-game state): a new game, the mods and the module playlists,
/// and quitting. Its breadcrumb is the root of the menus' trail, and it shows the program's
/// version. The buttons that lead out of it are disabled while it is showing or hiding.
/// </summary>
public class MenuMainScreen : GuiMenuScreen
{
	public AgePrimitiveLabel VersionLabel;

	public AgeControlButton NewGameButton;

	public AgeControlButton ModsButton;

	public AgeControlButton ModuleSetupButton;

	public AgeControlButton QuitButton;

	public override string MenuName
	{
		get
		{
			return "%BreadcrumbMainMenuTitle";
		}
		set
		{
		}
	}

	/// <summary>
	/// The program's version as shown.
	/// </summary>
	public string VersionText
	{
		get
		{
			return (Cyrotor.Unity.Framework.Application.Version != null) ? Cyrotor.Unity.Framework.Application.Version.ToString() : string.Empty;
		}
	}

	/// <summary>
	/// A cancel on the main menu is always taken (there is no menu above it).
	/// </summary>
	public override bool HandleCancelRequest()
	{
		return true;
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		if (this.VersionLabel != null)
		{
			this.VersionLabel.Text = this.VersionText;
		}
		bool enable = !base.IsShowing && !base.IsHiding;
		AgeControlButton[] buttons = new AgeControlButton[]
		{
			this.NewGameButton,
			this.ModsButton,
			this.ModuleSetupButton,
			this.QuitButton
		};
		for (int index = 0; index < buttons.Length; index++)
		{
			if (buttons[index] != null)
			{
				buttons[index].AgeTransform.Enable = enable;
			}
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		this.SetBreadcrumbIfAny();
		yield return base.OnShow(parameters);
		this.RefreshContent();
	}

	/// <summary>
	/// Opens a session for a new game (the lobby's state, given nothing).
	/// </summary>
	private void OnNewGameCB(GameObject obj)
	{
		IRuntimeService runtimeService = Services.GetService<IRuntimeService>();
		if (runtimeService != null && runtimeService.Runtime != null)
		{
			runtimeService.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_Lobby), new object[0]);
		}
	}

	private void OnModsCB(GameObject obj)
	{
		this.GoDown<MenuModScreen>();
	}

	private void OnModuleSetupCB(GameObject obj)
	{
		this.GoDown<MenuModuleSetupScreen>();
	}

	private void OnQuitCB(GameObject obj)
	{
		UnityEngine.Application.Quit();
	}

	/// <summary>
	/// Leaves the main menu for a menu below it, both moving the way of going deeper.
	/// </summary>
	private void GoDown<T>() where T : GuiMenuScreen
	{
		T menu = base.GuiService.GetGuiPanel<T>();
		if (menu == null)
		{
			return;
		}
		this.SetupDepthDown();
		menu.SetupDepthDown();
		this.Hide(false);
		menu.Show(new object[0]);
	}

	private void SetBreadcrumbIfAny()
	{
		if (this.MenuBreadcrumb != null)
		{
			this.SetBreadcrumb(null);
		}
	}
}
