/*
 * Extends the framework video manager with post-processing quality, depth of field, enhanced
 * animation, world geometry and trailer settings, each persisted in the application registry under
 * the keys in Registers. BindServices runs the base binding and then
 * BindAdvancedVideoSettingsService, which registers this object, reads the stored values and
 * applies them. Each setter persists its value only when it changes. The post-processing and
 * depth-of-field setters, like every global quality change, rerun
 * ApplyAdvancedVideoSettingPostProcessQuality, which reconfigures the camera's SSAO and
 * depth-of-field components and the vegetation shader keywords. Full-screen-sized window requests
 * are shrunk by the window frame size.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Interop;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Options;
using Cyrotor.Unity.Video;
using Cyrotor.Unity.View;
using UnityEngine;


/// <summary> Display setting management for the user.
/// </summary>
[Diagnostics.Tag("Audio")]
[Diagnostics.Tag("Video")]
public class VideoManager : Cyrotor.Unity.Video.VideoManager, IVideoSettingsService, IAdvancedVideoSettingsService
{
    #region Fields

    /// <summary>
    /// The Bind methods overwrite these values from the registry; the enableTrailers initializer
    /// also serves as that setting's registry default.
    /// </summary>
    private PostProcessingQualityLevel postProcessingQualityLevel;
    private string worldGeometryType;
    private bool activateDepthOfField = false;
    private bool activateEnhancedAnimation = false;
    private bool enableTrailers = true;
    #endregion

    #region IVideoSettingsService Members

    /// <inheritdoc />
    public string PostProcessingQualityLevel
    {
        get
        {
            return this.postProcessingQualityLevel.ToString();
        }

        set
        {
            // The field stays unchanged until parsing succeeds. Example: "Medium" while the level
            // is High stores Medium, writes "Medium" to the registry and reapplies the camera
            // effects, while "High" again does nothing.
            PostProcessingQualityLevel lastPostProcessingQualityLevel = this.postProcessingQualityLevel;
            try
            {
                // An exception is raised if value do not match with any name of any constants.
                lastPostProcessingQualityLevel = (PostProcessingQualityLevel)Enum.Parse(typeof(PostProcessingQualityLevel), value);

                if (this.postProcessingQualityLevel != lastPostProcessingQualityLevel)
                {
                    this.postProcessingQualityLevel = lastPostProcessingQualityLevel;
                    Cyrotor.Unity.Framework.Application.Registry.SetValue(Registers.PostProcessingQualityLevel, value);

                    this.ApplyAdvancedVideoSettingPostProcessQuality();
                }
            }
            catch
            {
                // Also reached if the registry write or the reapply throws, since the try covers
                // them.
                Diagnostics.LogWarning("Unable to parse value '{0}' into a valid 'PostProcessingQualityLevel' enumeration.", value);
            }
        }
    }

    public int PostProcessingQualityLevelIndex
    {
        get { return (int)this.postProcessingQualityLevel; }
    }

    public string WorldGeometryType
    {
        get
        {
            return this.worldGeometryType;
        }

        // Only stores and persists the name; unlike the post-processing and depth-of-field
        // setters, no apply step follows.
        set
        {
            if (value != this.worldGeometryType)
            {
                this.worldGeometryType = value;
                Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(Registers.WorldGeometryType, value);
            }
        }
    }

    public bool ActivateDepthOfField
    {
        get
        {
            return this.activateDepthOfField;
        }

        // Reapplies because the depth-of-field component is enabled only when both this flag and
        // the quality-derived permission are true.
        set
        {
            if (value != this.activateDepthOfField)
            {
                this.activateDepthOfField = value;
                Cyrotor.Unity.Framework.Application.Registry.SetValue<bool>(Registers.ActivateDepthOfField, value);

                this.ApplyAdvancedVideoSettingPostProcessQuality();
            }
        }
    }

    public bool ActivateEnhancedAnimation
    {
        get { return this.activateEnhancedAnimation; }
        set
        {
            if (value != this.activateEnhancedAnimation)
            {
                this.activateEnhancedAnimation = value;
                Cyrotor.Unity.Framework.Application.Registry.SetValue<bool>(Registers.ActivateEnhancedAnimation, value);
                ApplyEnhancedAnimation();
            }
        }
    }

    public bool EnableTrailers
    {
        get { return this.enableTrailers; }
        set
        {
            if (this.enableTrailers != value)
            {
                this.enableTrailers = value;
                Cyrotor.Unity.Framework.Application.Registry.SetValue(Registers.EnableTrailers, this.enableTrailers.ToString());
            }
        }
    }
    #endregion

    #region Base Class Overriders

    /// <summary>
    /// When the requested size equals the monitor's current resolution, subtracts the frame size
    /// that Win32 AdjustWindowRect reports for a bordered window, so that the outer window rather
    /// than the client area matches the screen.
    /// </summary>
    protected override void AdjustWindowRect(ref int width, ref int height)
    {
        // Adjust width & height to be player client sized.
        if (width == Screen.currentResolution.width && height == Screen.currentResolution.height)
        {
            string commandLine = System.Environment.CommandLine.ToLowerInvariant();

            // The command line is lowercased, so "-popupwindow" anywhere in it, in any case, keeps
            // the full size.
            if (commandLine.Contains("-popupwindow"))
                return;

            User32.RECT winRect = default(User32.RECT);
            winRect.left = 0;
            winRect.top = 0;
            winRect.right = width;
            winRect.bottom = height;

            // The player window is looked up by a title equal to the application name; if it isn't
            // found, the size is left as requested.
            IntPtr playerWindowHandle = User32.FindWindow(null, Cyrotor.Unity.Framework.Application.Name);
            if (playerWindowHandle != IntPtr.Zero)
            {
                // These styles define the frame that AdjustWindowRect adds around the client
                // rectangle; the false argument leaves out a menu bar.
                User32.WindowStyles windowStyles = 0;
                windowStyles |= User32.WindowStyles.WS_BORDER;
                windowStyles |= User32.WindowStyles.WS_DLGFRAME;
                windowStyles |= User32.WindowStyles.WS_THICKFRAME;
                windowStyles |= User32.WindowStyles.WS_SYSMENU;
                windowStyles |= User32.WindowStyles.WS_GROUP;
                windowStyles |= User32.WindowStyles.WS_TABSTOP;

                if (User32.AdjustWindowRect(ref winRect, windowStyles, false))
                {
                    // Example: 1920x1080 growing to an outer 1936x1119 gives 1920 - 16 = 1904 and
                    // 1080 - 39 = 1041.
                    width = width - ((winRect.right - winRect.left) - width);
                    height = height - ((winRect.bottom - winRect.top) - height);

                    Diagnostics.Log("... adjusting window size to " + width + "x" + height + ".");
                }
            }
        }
    }

    /// <summary>
    /// After the base binding, registers this instance as IVideoSettingsService and loads the
    /// trailer flag, using the field's current value (true unless it was already changed) as the
    /// default.
    /// </summary>
    protected override IEnumerator BindVideoSettingsService()
    {
        yield return base.BindVideoSettingsService();

        // replace the service.
        Services.AddService<IVideoSettingsService>(this);
        this.enableTrailers = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(Registers.EnableTrailers, this.enableTrailers);

        yield return null;
    }

    #endregion

    #region Base Class Overriders

    /// <summary>
    /// Subscribing to QualityChange keeps post-processing in step with the global quality level.
    /// The stored values are read before the two apply calls, so the first application uses the
    /// persisted settings. A missing or unparsable post-processing entry falls back to High.
    /// </summary>
    protected virtual IEnumerator BindAdvancedVideoSettingsService()
    {
        Services.AddService<IAdvancedVideoSettingsService>(this);

        this.QualityChange += this.OnGlobalQualityLevelChange;

        var postProcessQuality = Cyrotor.Unity.Framework.Application.Registry.GetValue<string>(Registers.PostProcessingQualityLevel, global::PostProcessingQualityLevel.High.ToString());
        try
        {
            this.postProcessingQualityLevel = (PostProcessingQualityLevel)Enum.Parse(typeof(PostProcessingQualityLevel), postProcessQuality);
        }
        catch
        {
            this.postProcessingQualityLevel = global::PostProcessingQualityLevel.High;
        }

        this.activateDepthOfField = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(Registers.ActivateDepthOfField, true);
        this.activateEnhancedAnimation = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(Registers.ActivateEnhancedAnimation, true);
        this.worldGeometryType = Cyrotor.Unity.Framework.Application.Registry.GetValue<string>(Registers.WorldGeometryType, "Default");

        this.ApplyAdvancedVideoSettingPostProcessQuality();
        this.ApplyEnhancedAnimation();

        yield return null;
    }

    #endregion

    #region Tool methods

    private Cyrotor.Unity.Options.OptionTypeConstrainedResult CheckEnableTrailers()
    {
        // obtain the DLC service
        IDownloadableContentService dlcService = Services.GetService<IDownloadableContentService>();

        // did we successfully retrieve the service ?
        if (dlcService != null)
        {
            // if the player is not subscribed to the DLC
            if (dlcService.IsSubscribed(DownloadableContent12.ReadOnlyName) == false)
            {
                // disable the option and force it to true
                return OptionTypeConstrainedResult.Disabled | OptionTypeConstrainedResult.SetTrue;
            }

            // If we are subscribed to the DLC (so the only case left), we do nothing
            return OptionTypeConstrainedResult.None;
        }

        // in case there is a problem, we disable the option
        return OptionTypeConstrainedResult.Disabled;
    }
    #endregion


    #region Event handler
    /// <summary>
    /// Needed because the allowed post-processing level depends on QualityLevelIndex.
    /// </summary>
    private void OnGlobalQualityLevelChange(object sender, VideoQualityLevelChangeEventArgs args)
    {
        ApplyAdvancedVideoSettingPostProcessQuality();
    }
    #endregion

    #region Tool methods

    private void ApplyEnhancedAnimation()
    {
        GameManager.Preferences.GameGraphicSettings.UseGOTEffect = activateEnhancedAnimation;
    }
    /// <summary>
    /// Caps the user's post-processing level by the global quality index, then configures the
    /// camera's SSAO and depth-of-field components and the vegetation keywords; it returns right
    /// after logging if no camera service is registered.
    /// </summary>
    private void ApplyAdvancedVideoSettingPostProcessQuality()
    {
        Cyrotor.Diagnostics.Log("Setting the post process quality to '{0}'.", this.postProcessingQualityLevel);

        ICameraService cameraService = Services.GetService<ICameraService>();

        if (cameraService == null)
            return;

        Diagnostics.Assert(cameraService.Camera != null);
        var defaultCameraSSAO = cameraService.Camera.GetComponent<SSAOEffect>();
        // These defaults apply when the quality index matches no case below: depth of field
        // allowed, grass off, and the cap equal to the user's level.
        bool enableDepthOfField = true;
        bool enableGrass = false;

        var newQualityLevel = this.QualityLevelIndex;
        var computedPostProcessLevel = this.postProcessingQualityLevel;


        // Caps per quality index: 0 and 1 give Disabled, 2 Low, 3 and 4 Medium, 5 High. Depth of
        // field is allowed only from 3, and grass only at 5.
        switch (newQualityLevel)
        {
            case 0: // Lowest
                computedPostProcessLevel = global::PostProcessingQualityLevel.Disabled;
                enableDepthOfField = false;
                break;
            case 1: // Low
                computedPostProcessLevel = global::PostProcessingQualityLevel.Disabled;
                enableDepthOfField = false;
                break;
            case 2: // Medium
                computedPostProcessLevel = global::PostProcessingQualityLevel.Low;
                enableDepthOfField = false;
                break;
            case 3: // High
                computedPostProcessLevel = global::PostProcessingQualityLevel.Medium;
                enableDepthOfField = true;
                break;
            case 4: // Very high
                computedPostProcessLevel = global::PostProcessingQualityLevel.Medium;
                enableDepthOfField = true;
                break;
            case 5: // Epic
                computedPostProcessLevel = global::PostProcessingQualityLevel.High;
                enableDepthOfField = true;
                enableGrass = true;
                break;
        }

        // The smaller underlying enum value wins. Example: user High at index 3 gives Medium, so
        // SSAO uses Medium samples and depth of field Medium blur; user Low at index 5 stays Low.
        PostProcessingQualityLevel actualPostProcessingQualityLevel = (PostProcessingQualityLevel)Math.Min((int)this.postProcessingQualityLevel, (int)computedPostProcessLevel);

        // Settings SSAO quality
        if (defaultCameraSSAO != null)
        {
            // Disabled leaves the sample count at Low and turns SSAO off; the other levels enable
            // it with a matching sample count.
            if (actualPostProcessingQualityLevel == global::PostProcessingQualityLevel.High)
            {
                defaultCameraSSAO.m_SampleCount = SSAOEffect.SSAOSamples.High;
                defaultCameraSSAO.enabled = true;
            }
            else if (actualPostProcessingQualityLevel == global::PostProcessingQualityLevel.Medium)
            {
                defaultCameraSSAO.m_SampleCount = SSAOEffect.SSAOSamples.Medium;
                defaultCameraSSAO.enabled = true;
            }
            else if (actualPostProcessingQualityLevel == global::PostProcessingQualityLevel.Low)
            {
                defaultCameraSSAO.m_SampleCount = SSAOEffect.SSAOSamples.Low;
                defaultCameraSSAO.enabled = true;
            }
            else if (actualPostProcessingQualityLevel == global::PostProcessingQualityLevel.Disabled)
            {
                defaultCameraSSAO.m_SampleCount = SSAOEffect.SSAOSamples.Low;
                defaultCameraSSAO.enabled = false;
            }
        }

        // High and Medium both use Medium blur; the component is enabled only if the index allows
        // it and ActivateDepthOfField is set, and Disabled always turns it off.
        var depthOfField = cameraService.Camera.GetComponent<DepthOfFieldScatter>();
        if (depthOfField != null)
        {
            if (actualPostProcessingQualityLevel == global::PostProcessingQualityLevel.High)
            {
                depthOfField.blurQuality = DepthOfFieldScatter.BlurQuality.Medium;
                depthOfField.enabled = enableDepthOfField && this.activateDepthOfField;
            }
            else if (actualPostProcessingQualityLevel == global::PostProcessingQualityLevel.Medium)
            {
                depthOfField.blurQuality = DepthOfFieldScatter.BlurQuality.Medium;
                depthOfField.enabled = enableDepthOfField && this.activateDepthOfField;
            }
            else if (actualPostProcessingQualityLevel == global::PostProcessingQualityLevel.Low)
            {
                depthOfField.blurQuality = DepthOfFieldScatter.BlurQuality.Low;
                depthOfField.enabled = enableDepthOfField && this.activateDepthOfField;
            }
            else if (actualPostProcessingQualityLevel == global::PostProcessingQualityLevel.Disabled)
            {
                depthOfField.blurQuality = DepthOfFieldScatter.BlurQuality.Low;
                depthOfField.enabled = false;
            }
        }
        // The opposite keyword is disabled before the chosen one is enabled, so exactly one stays
        // enabled.
        if (enableGrass)
        {
            Shader.DisableKeyword("MOVING_VEGETATION_OFF");
            Shader.EnableKeyword("MOVING_VEGETATION_ON");
        }
        else
        {
            Shader.DisableKeyword("MOVING_VEGETATION_ON");
            Shader.EnableKeyword("MOVING_VEGETATION_OFF");
        }
    }
    #endregion

    #region public methods

    /// <summary>
    /// Each nested coroutine is yielded in turn, so the advanced binding starts only after the base
    /// binding has completed.
    /// </summary>
    public override IEnumerator BindServices()
    {
        yield return base.BindServices();
        yield return this.BindAdvancedVideoSettingsService();
    }
    #endregion
    /// <summary>
    /// Registry keys written by the setters above and read back by the Bind methods.
    /// </summary>
    public static class Registers
    {
        #region Fields

        public static StaticString ActivateDepthOfField = new StaticString(@"Settings/Video/Advanced/ActivateDepthOfField");
        public static StaticString ActivateEnhancedAnimation = new StaticString(@"Settings/Video/Advanced/ActivateEnhancedAnimation");
        public static StaticString EnableTrailers = new StaticString(@"Settings/Video/EnableTrailers");
        public static StaticString PostProcessingQualityLevel = new StaticString(@"Settings/Video/Advanced/PostProcessingQualityLevel");
        public static StaticString WorldGeometryType = new StaticString(@"Settings/Video/Advanced/WorldGeometryType");

        #endregion
    }
}
