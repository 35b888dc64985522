/*
 * Tracks graphics-device loss and operating-system suspend state behind IVideoStateService. A loss
 * is reported by calling OnDeviceLostDetected during a frame. LateUpdate moves the report into the
 * last-frame flag, clears it, and on each change of state raises OnDeviceLost or
 * OnDeviceNoLongerLost and starts or fades out the camera's fade effect. BindServices registers
 * the service, subscribes to power-mode events that drive OsIsSuspended, and logs render texture
 * format support.
 */
using System;
using System.Collections;

using Cyrotor;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Video;
using Cyrotor.Unity.Framework;
using Microsoft.Win32;
using UnityEngine;

/// <summary> Manage changes in screen: lost graphics device and operating system suspend state.
/// </summary>
[Diagnostics.Tag("Video")]
public class VideoStateManager : Manager, IVideoStateService
{
    #region Fields

    /// <summary>
    /// The report as it stood at the last LateUpdate; comparing it with its earlier value detects
    /// transitions.
    /// </summary>
    private bool lastFrameDeviceLostDetected;

    /// <summary>
    /// Set by OnDeviceLostDetected and cleared at the end of every LateUpdate, so it covers only
    /// the current frame.
    /// </summary>
    private bool thisFrameDeviceLostDetected;

    // operatingSystemIsSuspended is used to know if operating system is in hibernate / suspend mode
    private bool operatingSystemIsSuspended = false;

    #endregion

    #region Public Events

    public event EventHandler<EventArgs> OnDeviceLost;

    public event EventHandler<EventArgs> OnDeviceNoLongerLost;

    #endregion

    #region Public Properties

    /// <summary>
    /// A single report keeps this true from the call until the LateUpdate of the following frame.
    /// </summary>
    public bool DeviceLost
    {
        get
        {
            return this.thisFrameDeviceLostDetected || this.lastFrameDeviceLostDetected;
        }
    }

    public bool OsIsSuspended
    {
        get
        {
            return this.operatingSystemIsSuspended;
        }
    }
    #endregion

    #region Base Class Overriders

    /// <summary>
    /// Registers the service before subscribing to power-mode events; the format check only logs.
    /// </summary>
    public override IEnumerator BindServices()
    {
        yield return base.BindServices();

        yield return this.BindVideoStateService();

        SystemEvents.PowerModeChanged += this.OnPowerModeChangedEvent;

        DisplayWarningAboutNotSupportedRenderTextureFormat();
    }

    public void OnDeviceLostDetected()
    {
        this.thisFrameDeviceLostDetected = true;
    }

    /// <summary>
    /// Example: a report in frame 10 turns the last-frame flag on at that LateUpdate, raising
    /// OnDeviceLost and activating the fade. With no report in frame 11, the flag drops, raising
    /// OnDeviceNoLongerLost and calling DeactivateAndFade. Reports in consecutive frames raise
    /// nothing new.
    /// </summary>
    public void LateUpdate()
    {
        var wasDeviceLost = this.lastFrameDeviceLostDetected;
        this.lastFrameDeviceLostDetected = this.thisFrameDeviceLostDetected;

        // Without a camera service the events still fire, but the fade step is skipped.
        ICameraService cameraService = Services.GetService<ICameraService>();
        if (wasDeviceLost != this.lastFrameDeviceLostDetected)
        {
            if (this.lastFrameDeviceLostDetected)
            {
                Diagnostics.Log(@"Device lost");

                if (this.OnDeviceLost != null)
                    this.OnDeviceLost(this, new EventArgs());

                if (cameraService != null)
                {
                    Diagnostics.Assert(cameraService.Camera != null);
                    FullScreenPostProcessEffectWithFadeOff fadeEffect = cameraService.Camera.GetComponent<FullScreenPostProcessEffectWithFadeOff>();
                    if (fadeEffect != null)
                    {
                        fadeEffect.Activate();
                    }
                }
            }
            else
            {
                Diagnostics.Log(@"Device is no longer lost");

                if (this.OnDeviceNoLongerLost != null)
                    this.OnDeviceNoLongerLost(this, new EventArgs());

                if (cameraService != null)
                {
                    Diagnostics.Assert(cameraService.Camera != null);
                    FullScreenPostProcessEffectWithFadeOff fadeEffect = cameraService.Camera.GetComponent<FullScreenPostProcessEffectWithFadeOff>();
                    if (fadeEffect != null)
                    {
                        fadeEffect.DeactivateAndFade();
                    }
                }
            }
        }

        // A loss must be reported again in each frame to stay active.
        this.thisFrameDeviceLostDetected = false;
    }
   
    protected IEnumerator BindVideoStateService()
    {
        Services.AddService<IVideoStateService>(this);
        yield return null;
    }
    #endregion
    #region Display messages

    /// <summary>
    /// Logs an error for each of the four listed formats that is unsupported; only when at least
    /// one fails does it also log the support status of every RenderTextureFormat value.
    /// </summary>
    private void DisplayWarningAboutNotSupportedRenderTextureFormat()
    {
        bool atLeastOneFailedSupported = false;

        RenderTextureFormat[] testedFormat = new RenderTextureFormat[] { RenderTextureFormat.ARGB32, RenderTextureFormat.R8, RenderTextureFormat.Depth, RenderTextureFormat.Default };
        for (int i = 0; i < testedFormat.Length; i++)
        {
            bool supported = SystemInfo.SupportsRenderTextureFormat(testedFormat[i]);
            if (!supported)
            {
                Diagnostics.LogError("A needed render texture format {0} is not supported.", testedFormat[i]);
                atLeastOneFailedSupported = true;
            }
        }

        if (atLeastOneFailedSupported)
        {
            // Display failed format
            RenderTextureFormat[] rtValues = (RenderTextureFormat[])System.Enum.GetValues(typeof(RenderTextureFormat));
            for (int i = 0; i < rtValues.Length; i++)
            {
                bool support = SystemInfo.SupportsRenderTextureFormat(rtValues[i]);
                Diagnostics.Log("Render texture format {0} : {1}.", rtValues[i], !support ? "NOT SUPPORTED" : "supported");
            }
        }
    }
    #endregion
    #region Event Handler

    /// <summary> Track whether the system goes to suspend / hibernate mode or resumes. </summary>
    /// <param name="sender">object source of the event</param>
    /// <param name="e">Enumeration describing the type of the event </param> 
    private void OnPowerModeChangedEvent(object sender, PowerModeChangedEventArgs e)
    {
        // Only Resume and Suspend change the flag; other modes, such as StatusChange, leave it as
        // is.
        switch (e.Mode)
        {
            case PowerModes.Resume:
                {
                    operatingSystemIsSuspended = false;
                    Diagnostics.Log(@"OnPowerModeChangedEvent : OS Is Resumed");
                }
                break;
            case PowerModes.Suspend:
                {
                    operatingSystemIsSuspended = true;
                    Diagnostics.Log(@"OnPowerModeChangedEvent : OS Is Suspended");
                }
                break;
            default:
                break;
        }
    }
    #endregion
}
