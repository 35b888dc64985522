/*
 * Extends the framework camera manager so the camera's aspect ratio follows video resolution
 * changes. BindServices subscribes to the video settings service's ResolutionChange event once
 * that service is bound, and Releasing unsubscribes and drops the reference.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Cyrotor;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Video;


public class CameraManager : Cyrotor.Unity.View.CameraManager
{

	private IVideoSettingsService videoSettingsService;

	public override IEnumerator BindServices()
	{
		yield return base.BindServices();

		yield return base.BindService<IVideoSettingsService>(delegate(IVideoSettingsService service)
		{
			this.videoSettingsService = service;
		});

		this.videoSettingsService.ResolutionChange += this.VideoSettingsService_ResolutionChange;
	}


	protected override void Releasing()
	{
		base.Releasing();

		if (this.videoSettingsService != null)
		{
			this.videoSettingsService.ResolutionChange -= this.VideoSettingsService_ResolutionChange;
			this.videoSettingsService = null;
		}
	}

	void VideoSettingsService_ResolutionChange(object sender, VideoResolutionChangeEventArgs e)
	{
		Diagnostics.Log("CameraManager.VideoSettingsService_ResolutionChange.");

		if (this.Camera != null)
		{
			float oldAspect = this.Camera.aspect;
			// Width is divided as a float; e.g. 1920 by 1080 gives about 1.778, where integer
			// division would give 1.
			this.Camera.aspect = e.Resolution.width / (float)e.Resolution.height;
			Diagnostics.Log("Resetting Camera Aspect has been changed {0} -> {1}.", oldAspect, this.Camera.aspect);
		}
	}
}
