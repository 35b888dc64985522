/*
 * Base notification type built on the framework notification. It gives subclasses the running game
 * and the active player's empire through service lookups, and lets a tutorial setting block a
 * notification type before the framework loads it. It also swaps a fixed set of color codes in
 * titles. Derived notifications reach the tutorial check when they call base.LoadEvent after their
 * own checks.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;

public class GuiNotification : global::Cyrotor.Unity.Gui.GuiNotification
{
	public GuiNotification()
	{
	}

	public Empire PlayerEmpire
	{
		get
		{
			// This resolves through the game's own service container, so the Game lookup must
			// succeed first.
			IPlayerControllerRepositoryService service = this.Game.Services.GetService<IPlayerControllerRepositoryService>();
			Diagnostics.Assert(service != null);
			return service.ActivePlayerController.Empire as Empire;
		}
	}

	public Game Game
	{
		get
		{
			global::Cyrotor.Unity.Game.IGameService service = Cyrotor.Unity.Framework.Services.GetService<global::Cyrotor.Unity.Game.IGameService>();
			Diagnostics.Assert(service != null);
			return service.Game as Game;
		}
	}

	public override bool LoadEvent(global::Cyrotor.Unity.Event.Event notification)
	{
		if (TutorialManager.IsActivated)
		{
			ITutorialService service = TutorialManager.GetService();
			if (service != null)
			{
				// The runtime type's full name is the tutorial key, so each subclass has its own
				// flag. A missing flag defaults to true.
				StaticString staticStringFromType = (StaticString)base.GetType().ToString();
				if (!service.GetValue<bool>(staticStringFromType, true))
				{
					// A false flag rejects the event before the framework loads it.
					return false;
				}
			}
		}
		return base.LoadEvent(notification);
	}

	protected string AdaptColorsToTitleBackground(string title)
	{
		// Each call swaps exactly one color code, e.g. "#2B6515#" becomes "#123A02#". Codes not
		// listed are left as they are.
		title = title.Replace("#2B6515#", "#123A02#");
		title = title.Replace("#235EA0#", "#013B7C#");
		title = title.Replace("#5E3981#", "#441174#");
		title = title.Replace("#C02C2C#", "#DC3737#");
		return title;
	}
}
