using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	/// <summary>
	/// The notification panels, which the GUI service creates without their prefabs (nor those of the buttons they
	/// load by path), in a game launched as the program launches one.
	/// </summary>
	[Collection("Framework")]
	public class NotificationPanelTests : IDisposable
	{
		/// <summary>
		/// The end-turn button clicked while the user's city builds nothing: the end of the turn is refused, the idle
		/// city's notification panel opens with that city, and its dismiss button closes it.
		/// </summary>
		[Fact]
		public void AnEndOfTurnRefusedForAnIdleCityOpensItsNotificationWhichIsDismissed()
		{
			global::PlayerController playerController = GameWorldOrderTests.LaunchGameToTheFirstTurn();
			global::Game game = (global::Game)Services.GetService<Cyrotor.Unity.Game.IGameService>().Game;
			City city = GameWorldOrderTests.Colonize((global::Empire)playerController.Empire, playerController);
			global::IGuiService guiService = Services.GetService<global::IGuiService>();
			List<string> errors = new List<string>();
			UnityEngine.Application.LogCallback logged = delegate(string condition, string stackTrace, LogType type)
			{
				if (type == LogType.Exception || condition.Contains("left unloaded"))
				{
					errors.Add(condition);
				}
			};

			UnityEngine.Application.logMessageReceived += logged;
			try
			{
				EndTurnPanel endTurnPanel = guiService.GetGuiPanel<EndTurnPanel>();
				endTurnPanel.gameObject.SendMessage("OnEndTurnCB", endTurnPanel.EndTurnButton.gameObject, SendMessageOptions.RequireReceiver);
				NotificationPanelCityIdle panel = guiService.GetGuiPanel<NotificationPanelCityIdle>();
				GameWorldOrderTests.RunFramesUntil(() => panel.IsVisible && !panel.IsShowing);
				Assert.Equal(0, game.Turn);
				CityIdleLine line = Assert.Single(panel.IdleCitiesTable.GetChildren(), child => child.Visible).GetComponent<CityIdleLine>();
				Assert.Same(city, line.SelectButton.OnActivateDataObject);

				panel.gameObject.SendMessage("OnDismissCB", panel.DefaultAcceptationButton.gameObject, SendMessageOptions.RequireReceiver);
				GameWorldOrderTests.RunFramesUntil(() => !panel.IsVisible);
				Assert.Empty(errors);
			}
			finally
			{
				UnityEngine.Application.logMessageReceived -= logged;
			}
		}

		public void Dispose()
		{
			GameWorldOrderTests.QuitToTheMainMenu();
		}
	}
}
