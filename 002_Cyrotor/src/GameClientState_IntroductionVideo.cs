/// <summary>
/// Plays the faction's introduction cutscene before the first main turn, then moves to
/// GameClientState_Turn_Main. Begin either skips when cutscenes are disabled or shows
/// CutsceneModalPanel with a callback that flags completion, and Run polls that flag each tick. The
/// static VideoInProgress is shared by all instances and tells End whether the Video cursor key
/// must be removed.
/// </summary>
public class GameClientState_IntroductionVideo : GameClientState
{
	/// <summary>
	/// True from the non-skipped Begin until End, whether or not a video was actually shown.
	/// </summary>
	public static bool VideoInProgress;

	public GameClientState_IntroductionVideo(GameClient gameClient)
		: base(gameClient)
	{
		this.CanSendOrder = true;
		this.CanProcessOrder = true;
	}

	/// <summary>
	/// Run posts the state change once this is true.
	/// </summary>
	public bool VideoPlaybackComplete { get; private set; }

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);

		var service = Cyrotor.Unity.Framework.Services.GetService<IVideoSettingsService>();
		if (service != null && service.EnableCutscenes == false)
		{
			Cyrotor.Diagnostics.Log("GameClientState_IntroductionVideo, skipped.");
			this.VideoPlaybackComplete = true;
			VideoInProgress = false;
			return;
		}

		Cyrotor.Diagnostics.Log("GameClientState_IntroductionVideo.");

		// Assumed complete up front and cleared only when the panel is really shown. A missing
		// service, player, faction, affinity or panel therefore lets Run move on at once.
		this.VideoPlaybackComplete = true;
		VideoInProgress = true;

		IMouseCursorService mouseCursorService = Cyrotor.Unity.Framework.Services.GetService<IMouseCursorService>();
		if (mouseCursorService != null)
		{
			mouseCursorService.AddKey("Video");
		}

		IPlayerControllerRepositoryService playerControllerRepository = this.GameClient.Game.Services.GetService<IPlayerControllerRepositoryService>();
		if (playerControllerRepository != null && playerControllerRepository.ActivePlayerController != null)
		{
			var activeEmpire = playerControllerRepository.ActivePlayerController.Empire as Empire;
			// Custom factions and factions without an affinity get no video.
			if (activeEmpire != null && activeEmpire.Faction != null && activeEmpire.Faction.IsCustom == false && string.IsNullOrEmpty((string)activeEmpire.Faction.Affinity) == false)
			{
				// The "Affinity" prefix is cut off, so an affinity named AffinityX gives X and the
				// file Movies/X/X_Intro.bik under the streaming assets folder.
				var affinityName = activeEmpire.Faction.Affinity.Name.ToString().Substring("Affinity".Length);
				var fileName = string.Format("Movies/{0}/{0}_Intro.bik", affinityName);
				var path = System.IO.Path.Combine(UnityEngine.Application.streamingAssetsPath, fileName);
				Cyrotor.Diagnostics.Log("Playing introduction video '{0}'...", new object[] { path });
				IGuiService guiService = Cyrotor.Unity.Framework.Services.GetService<IGuiService>();
				if (guiService != null)
				{
					var cutsceneModalPanel = guiService.GetGuiPanel<CutsceneModalPanel>();
					if (cutsceneModalPanel != null)
					{
						this.VideoPlaybackComplete = false;
						// The panel receives the video path and OnVideoPlaybackComplete, which
						// sets the completion flag when it is called.
						guiService.Show(typeof(CutsceneModalPanel), new object[] { path, new System.Action(this.OnVideoPlaybackComplete) });
					}
				}
			}
		}
	}

	public override void Run()
	{
		base.Run();

		if (this.VideoPlaybackComplete)
		{
			this.GameClient.PostStateChange(typeof(GameClientState_Turn_Main));
		}
	}

	public override void End(bool abort)
	{
		base.End(abort);

		// Guarded so the key is removed only when the non-skipped Begin added it.
		if (VideoInProgress)
		{
			VideoInProgress = false;
			IMouseCursorService mouseCursorService = Cyrotor.Unity.Framework.Services.GetService<IMouseCursorService>();
			if (mouseCursorService != null)
			{
				mouseCursorService.RemoveKey("Video");
			}
		}
	}

	void OnVideoPlaybackComplete()
	{
		this.VideoPlaybackComplete = true;
	}
}
