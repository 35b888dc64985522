using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Runtime;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	/// <summary>
	/// The pause screen of a game launched from New game: its options panel, whose rows are copies of its tab's
	/// templates, and its main-menu button.
	/// </summary>
	[Collection("Framework")]
	public class OptionsPanelTests
	{
		/// <summary>
		/// The options open from the pause screen with a tab for each settings category and a row for each of
		/// its options; a slider, a checkbox and a drop list changed through their rows and validated are applied
		/// and kept in the registry, and read back at the next start (a latent one, depth of field, once the
		/// confirmation's Ok button is clicked); a change cancelled is put back.
		/// </summary>
		[Fact]
		public void AnOptionChangedThroughItsRowAndValidatedIsKeptAtTheNextStartAndACancelPutsItBack()
		{
			GameWorldOrderTests.LaunchGameToTheFirstTurn();
			IAudioSettingsService audio = Services.GetService<IAudioSettingsService>();
			IAdvancedVideoSettingsService video = Services.GetService<IAdvancedVideoSettingsService>();
			float volume = audio.MasterVolume;
			bool enhancedAnimation = video.ActivateEnhancedAnimation;
			bool depthOfField = video.ActivateDepthOfField;
			string postProcessing = video.PostProcessingQualityLevel;
			try
			{
				OptionsModalPanel options = OptionsPanelTests.OpenOptions();
				Assert.Equal(new string[] { "Audio", "Video", "AdvancedVideo", "UI", "Controls", "Notifications" }, options.TabTogglesTable.GetChildren().Select(toggle => toggle.GetComponent<OptionsTabToggle>().CategoryName));
				foreach (AgeTransform tab in options.TabPanelsContainer.GetChildren())
				{
					OptionsTabPanel tabPanel = tab.GetComponent<OptionsTabPanel>();
					Assert.Equal(tabPanel.Options.OrderBy(option => option.PropertyName), tabPanel.OptionsTable.GetChildren().Select(row => row.GetComponent<OptionAttributeItem>().Option).OrderBy(option => option.PropertyName));
				}

				OptionAttributeSlider slider = OptionsPanelTests.Row<OptionAttributeSlider>(options, "MasterVolume");
				slider.Slider.CurrentValue = 0.5f;
				slider.SendMessage("OnSliderReleasedCB", slider.Slider.gameObject);
				OptionAttributeCheckbox checkbox = OptionsPanelTests.Row<OptionAttributeCheckbox>(options, "ActivateEnhancedAnimation");
				checkbox.Toggle.State = !enhancedAnimation;
				checkbox.SendMessage("OnSwitchCB", checkbox.Toggle.gameObject);
				OptionAttributeDropList dropList = OptionsPanelTests.Row<OptionAttributeDropList>(options, "PostProcessingQualityLevel");
				dropList.DropList.SelectedItem = (int)PostProcessingQualityLevel.Low;
				dropList.SendMessage("OnEntrySelectedCB", dropList.DropList.gameObject);
				OptionAttributeCheckbox latent = OptionsPanelTests.Row<OptionAttributeCheckbox>(options, "ActivateDepthOfField");
				latent.Toggle.State = !depthOfField;
				latent.SendMessage("OnSwitchCB", latent.Toggle.gameObject);
				options.SendMessage("OnValidateCB", null);
				MessagePanel confirmation = MessagePanel.Instance;
				GameWorldOrderTests.RunFramesUntil(() => confirmation.IsVisible && !confirmation.IsShowing);
				confirmation.SendMessage("OnButton1CB", confirmation.ButtonsProperties.ButtonProperties[0].Button.gameObject);
				GameWorldOrderTests.RunFramesUntil(() => !options.IsVisible && !confirmation.IsVisible);
				Assert.Equal(0.5f, audio.MasterVolume);
				Assert.Equal(!enhancedAnimation, video.ActivateEnhancedAnimation);
				Assert.Equal(PostProcessingQualityLevel.Low.ToString(), video.PostProcessingQualityLevel);
				Assert.Equal(!depthOfField, video.ActivateDepthOfField);
				Assert.Equal(0.5f, Cyrotor.Unity.Framework.Application.Registry.GetValue<float>("Settings/Audio/MasterVolume", 1f));
				Assert.Equal(!enhancedAnimation, Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>("Settings/Video/Advanced/ActivateEnhancedAnimation", enhancedAnimation));
				Assert.Equal("Low", Cyrotor.Unity.Framework.Application.Registry.GetValue<string>("Settings/Video/Advanced/PostProcessingQualityLevel", null));

				// Changed again, then cancelled (the cancel request, as escape sends it): the validated value is back.
				options = OptionsPanelTests.OpenOptions();
				slider = OptionsPanelTests.Row<OptionAttributeSlider>(options, "MasterVolume");
				slider.Slider.CurrentValue = 0.8f;
				slider.SendMessage("OnSliderReleasedCB", slider.Slider.gameObject);
				Assert.NotEqual(0.5f, audio.MasterVolume);
				options.HandleCancelRequest();
				GameWorldOrderTests.RunFramesUntil(() => !options.IsVisible);
				Assert.Equal(0.5f, audio.MasterVolume);
				Assert.Equal(0.5f, Cyrotor.Unity.Framework.Application.Registry.GetValue<float>("Settings/Audio/MasterVolume", 1f));

				OptionsPanelTests.Restart();
				Assert.Equal(0.5f, Services.GetService<IAudioSettingsService>().MasterVolume);
				Assert.Equal(!enhancedAnimation, Services.GetService<IAdvancedVideoSettingsService>().ActivateEnhancedAnimation);
				Assert.Equal("Low", Services.GetService<IAdvancedVideoSettingsService>().PostProcessingQualityLevel);
				Assert.Equal(!depthOfField, Services.GetService<IAdvancedVideoSettingsService>().ActivateDepthOfField);
			}
			finally
			{
				GameWorldOrderTests.QuitToTheMainMenu();
				Services.GetService<IAudioSettingsService>().MasterVolume = volume;
				Services.GetService<IAdvancedVideoSettingsService>().ActivateEnhancedAnimation = enhancedAnimation;
				Services.GetService<IAdvancedVideoSettingsService>().PostProcessingQualityLevel = postProcessing;
				Services.GetService<IAdvancedVideoSettingsService>().ActivateDepthOfField = depthOfField;
				Cyrotor.Unity.Framework.Application.SaveRegistry();
			}
		}

		/// <summary>
		/// The pause screen's main-menu button leaves the game for the main menu (with nothing logged as an error
		/// or an assert meanwhile), from which New game starts another game.
		/// </summary>
		[Fact]
		public void ThePauseScreensMainMenuButtonLeavesTheGameAndNewGameStartsAnother()
		{
			GameWorldOrderTests.LaunchGameToTheFirstTurn();
			List<string> logged = new List<string>();
			System.Action<Diagnostics.LogMessage> handler = message =>
			{
				if (message.Type == Diagnostics.LogType.Error || message.Type == Diagnostics.LogType.Assert)
				{
					logged.Add(message.Message);
				}
			};
			try
			{
				IGame game = Services.GetService<IGameService>().Game;
				global::IGuiService guiService = Services.GetService<global::IGuiService>();
				guiService.GetGuiPanel<GameWorldScreen>().HandleCancelRequest();
				GamePauseScreen pauseScreen = guiService.GetGuiPanel<GamePauseScreen>();
				GameWorldOrderTests.RunFramesUntil(() => pauseScreen.IsVisible);
				Diagnostics.MessageLogged += handler;
				pauseScreen.SendMessage("OnMainMenuCB", null);
				IRuntimeService runtimeService = Services.GetService<IRuntimeService>();
				GameWorldOrderTests.RunFramesUntil(() => runtimeService.Runtime.FiniteStateMachine.CurrentState is RuntimeState_OutGame && guiService.GetGuiPanel<MenuMainScreen>().IsVisible);
				Diagnostics.MessageLogged -= handler;
				Assert.Empty(logged);
				Assert.Null(Services.GetService<IGameService>().Game);
				Assert.False(pauseScreen.IsVisible);

				guiService.GetGuiPanel<MenuMainScreen>().SendMessage("OnNewGameCB", null);
				GameWorldOrderTests.RunFramesUntil(() => Services.GetService<IGameService>().Game != null && Services.GetService<IEndTurnService>().CanEndTurn());
				Assert.NotSame(game, Services.GetService<IGameService>().Game);
				Assert.Equal(0, ((global::Game)Services.GetService<IGameService>().Game).Turn);
			}
			finally
			{
				Diagnostics.MessageLogged -= handler;
				GameWorldOrderTests.QuitToTheMainMenu();
			}
		}

		/// <summary>
		/// Escape on the world screen, then the pause screen's Options button, as its click calls it.
		/// </summary>
		private static OptionsModalPanel OpenOptions()
		{
			global::IGuiService guiService = Services.GetService<global::IGuiService>();
			guiService.GetGuiPanel<GameWorldScreen>().HandleCancelRequest();
			GamePauseScreen pauseScreen = guiService.GetGuiPanel<GamePauseScreen>();
			GameWorldOrderTests.RunFramesUntil(() => pauseScreen.IsVisible && !pauseScreen.IsShowing);
			pauseScreen.SendMessage("OnOptionsCB", null);
			OptionsModalPanel options = guiService.GetGuiPanel<OptionsModalPanel>();
			GameWorldOrderTests.RunFramesUntil(() => options.IsVisible && !options.IsShowing);
			return options;
		}

		/// <summary>
		/// The row of the option of that name, of the kind it is.
		/// </summary>
		private static T Row<T>(OptionsModalPanel options, string propertyName) where T : OptionAttributeItem
		{
			IEnumerable<AgeTransform> rows = options.TabPanelsContainer.GetChildren().SelectMany(tab => tab.GetComponent<OptionsTabPanel>().OptionsTable.GetChildren());
			return Assert.IsType<T>(rows.Select(row => row.GetComponent<OptionAttributeItem>()).Single(item => item.Option.PropertyName == propertyName));
		}

		/// <summary>
		/// Quits the program, saving the registry as quitting does, and starts it again in the same folders as in a
		/// new process (its managers not ignited yet, its modules found and its registry read anew).
		/// </summary>
		private static void Restart()
		{
			string dataPath = UnityEngine.Application.dataPath;
			string rootFolder = System.IO.Path.GetDirectoryName(UnityEngine.Application.persistentDataPath);
			Cyrotor.Unity.Framework.Application.SaveRegistry();
			GameManagerTests.Stop();
			typeof(Cyrotor.Unity.Framework.Bootloader).GetProperty("HasIgnitedManagers").GetSetMethod(true).Invoke(null, new object[] { false });
			Databases.GetDatabase<Cyrotor.Unity.Runtime.RuntimeModule>(true).Clear();
			typeof(Cyrotor.Unity.Framework.Application).GetProperty("Registry").GetSetMethod(true).Invoke(null, new object[] { new Registry() });
			PlayerLoop.Initialize(dataPath, rootFolder, Screen.width, Screen.height);
			new GameObject("Bootloader").AddComponent<global::Bootloader>();
			GameWorldOrderTests.RunFramesUntil(() => Services.GetService<IRuntimeService>() != null && Services.GetService<IRuntimeService>().Runtime != null && Services.GetService<IRuntimeService>().Runtime.FiniteStateMachine.CurrentState is RuntimeState_OutGame);
		}
	}
}
