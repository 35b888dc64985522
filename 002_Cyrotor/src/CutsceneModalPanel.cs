using System;
using System.Collections;
using Cyrotor;
using UnityEngine;

/// <summary>
/// Plays a cutscene (a movie file) over the whole screen, shown with the movie's path and the
/// action to call once it ends. The player may skip it (cancel). No movie player is part of the
/// engine here (the movie primitive draws nothing), so the movie ends on the next frame. The action
/// is called once, and the panel hides.
/// </summary>
public class CutsceneModalPanel : GuiModalPanel
{
	public AgePrimitiveBinkMovie Movie;

	private Action onPlaybackComplete;

	public string MoviePath { get; private set; }

	public bool IsPlaying { get; private set; }

	public override bool HandleCancelRequest()
	{
		if (this.IsPlaying)
		{
			this.CompletePlayback();
		}
		return true;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.MoviePath = (parameters != null && parameters.Length > 0) ? (parameters[0] as string) : null;
		this.onPlaybackComplete = (parameters != null && parameters.Length > 1) ? (parameters[1] as Action) : null;
		this.IsPlaying = true;
		if (this.Movie != null)
		{
			this.Movie.AgeTransform.Visible = true;
		}
		Diagnostics.Log("Playing the cutscene '{0}'.", new object[]
		{
			this.MoviePath
		});
		yield return null;
		if (this.IsPlaying)
		{
			this.CompletePlayback();
		}
	}

	protected override IEnumerator OnHide(bool instant)
	{
		if (this.IsPlaying)
		{
			this.CompletePlayback();
		}
		if (this.Movie != null)
		{
			this.Movie.AgeTransform.Visible = false;
		}
		yield return base.OnHide(instant);
	}

	/// <summary>
	/// Ends the playback: the action is called (once) and the panel hides.
	/// </summary>
	private void CompletePlayback()
	{
		this.IsPlaying = false;
		Action action = this.onPlaybackComplete;
		this.onPlaybackComplete = null;
		if (action != null)
		{
			action();
		}
		if (base.IsVisible && !base.IsHiding)
		{
			this.Hide(false);
		}
	}

	private void OnSkipCB(GameObject obj)
	{
		this.HandleCancelRequest();
	}
}
