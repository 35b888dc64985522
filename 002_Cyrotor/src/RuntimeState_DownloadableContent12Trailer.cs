/*
 * Plays the DownloadableContent12 trailer at most once per run, guarded by a static flag, then
 * always posts the out-game state. Run steps the playback coroutine until the cutscene panel
 * signals completion, or moves on at once when trailers are disabled or there is no GUI service.
 */
using System;
using System.Collections;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;

public class RuntimeState_DownloadableContent12Trailer : RuntimeState
{
	private Coroutine coroutine;

	public static bool PlayedOnceAlready { get; private set; }

	public bool VideoPlaybackComplete { get; private set; }

	public override void Begin(params object[] parameters)
	{
		// On a later entry no coroutine starts, so the first Run posts the out-game state straight
		// away.
		if (!PlayedOnceAlready)
		{
			PlayedOnceAlready = true;
			coroutine = Coroutine.StartCoroutine(RunAsync());
		}
	}

	public override void Run()
	{
		base.Run();
		if (coroutine != null)
		{
			coroutine.Run();
			if (!coroutine.IsFinished)
			{
				return;
			}
			coroutine = null;
		}
		IRuntimeService service = Services.GetService<IRuntimeService>();
		service.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame));
	}

	protected IEnumerator RunAsync()
	{
		// Set true first so the early-exit paths leave it complete; it becomes false only just
		// before the video is shown.
		VideoPlaybackComplete = true;
		IVideoSettingsService service = Services.GetService<IVideoSettingsService>();
		if (service != null && !service.EnableTrailers)
		{
			yield break;
		}
		IGuiService serviceInstance = Services.GetService<IGuiService>();
		if (serviceInstance != null)
		{
			CutsceneModalPanel cutsceneModalPanel = serviceInstance.GetGuiPanel<CutsceneModalPanel>();
			// Polls each frame until the GUI service can return the cutscene panel.
			while (cutsceneModalPanel == null)
			{
				cutsceneModalPanel = serviceInstance.GetGuiPanel<CutsceneModalPanel>();
				yield return null;
			}
			if (Cyrotor.Unity.Framework.Application.Bootstrapper != null)
			{
				Cyrotor.Unity.Framework.Application.Bootstrapper.gameObject.SetActive(value: false);
			}
			string path = "Movies/Trailer/DustToDustTrailer.bik";
			string fullPath = System.IO.Path.Combine(UnityEngine.Application.streamingAssetsPath, path);
			VideoPlaybackComplete = false;
			Diagnostics.Log("Launching trailer '{0}'...", fullPath);
			// Passes OnVideoPlaybackComplete as the callback; the wait below ends only when it
			// sets the flag.
			serviceInstance.Show(typeof(CutsceneModalPanel), fullPath, new Action(OnVideoPlaybackComplete));
			StaticString key = string.Format("DownloadableContent/{0}/RunOnce/Played", DownloadableContent12.ReadOnlyName);
			// Marks the trailer as played in the registry under a key built from the name of
			// DownloadableContent12.
			Cyrotor.Unity.Framework.Application.Registry.SetValue(key, true);
			while (!VideoPlaybackComplete)
			{
				yield return null;
			}
		}
	}

	private void OnVideoPlaybackComplete()
	{
		VideoPlaybackComplete = true;
	}
}
