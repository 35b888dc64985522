/*
 * Drives the launch of an opened lobby session. Begin wraps the Launch enumerator in a coroutine
 * and publishes the local member as Ready. Run advances the coroutine by one step per call and,
 * once it is finished, posts a switch to the launched state. The coroutine does the local work
 * first: it plays the start sound, fades the master volume and shows the loading screen. It then
 * launches the server side when hosting and the client side in every case.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Coroutine = Cyrotor.Coroutine;

public class SessionState_OpenedAndLaunching : SessionState
{
	/// <summary>
	/// Set to true just before the master volume fade. Being public and static, it outlives this
	/// state instance and is shared by every instance.
	/// </summary>
	public static bool MasterVolumeRestorationNeeded;

	/// <summary>
	/// The master volume as read just before the fade to 0f starts, so it holds the level in use
	/// before launching.
	/// </summary>
	public static float MasterVolumeBeforeManualMute;

	/// <summary>
	/// Advanced only from Run, so Launch makes progress only while this state is running.
	/// </summary>
	private Coroutine coroutine;

	public SessionState_OpenedAndLaunching(Session session)
		: base(session)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.coroutine = Coroutine.StartCoroutine(this.Launch(), null);
		this.Session.SetLobbyMemberData("Ready", true);
	}

	public override void Run()
	{
		base.Run();
		// Each Run moves the enumerator to its next yield. Posting the change requests the switch
		// to launched rather than applying it here.
		this.coroutine.Run();
		if (this.coroutine.IsFinished)
		{
			this.Session.PostStateChange(typeof(SessionState_OpenedAndLaunched), new object[0]);
		}
	}

	private IEnumerator Launch()
	{
		Diagnostics.MultiplayerProgress.Clear();
		var uiService = Services.GetService<IGuiService>();
		// Without a GUI service, the sound, volume fade and loading screen are all skipped, and
		// the launch itself still runs.
		if (uiService != null)
		{
			var audioEventService = Services.GetService<IAudioEventService>();
			audioEventService.Play2DEvent("Gui/Interface/Lobby/StartGame");

			var audioService = Services.GetService<IAudioService>();
			MasterVolumeRestorationNeeded = true;
			// The volume is read before SetCategoryVolume so that the stored value is the pre-fade
			// level.
			MasterVolumeBeforeManualMute = audioService.MasterVolume;
			audioService.SetCategoryVolume("master", 0f, 2.5f);

			var loading = uiService.GetGuiPanel<LoadingScreen>();
			if (loading != null)
			{
				uiService.Show(typeof(LoadingScreen), new object[] { true });
				var transform = loading.GetComponent<AgeTransform>();
				if (transform != null)
				{
					// Yields once per Run while the loading screen's transform still has modifiers
					// running. The launch therefore waits for the screen to finish appearing.
					while (transform.ModifiersRunning)
					{
						yield return null;
					}
				}
			}
		}
		// A host launches its server before its own client. Other members only launch the client.
		if (this.Session.IsHosting)
		{
			((IGameServerLauncher)this.Session).Launch();
		}

		((IGameClientLauncher)this.Session).Launch();
		// The final yield keeps the enumerator alive one more step after both launches, so
		// IsFinished turns true on a later Run.
		yield return null;
	}
}
