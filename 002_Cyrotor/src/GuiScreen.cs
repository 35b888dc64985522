/*
 * Extends the framework screen with the same dirty-flag refresh loop and tutorial notifications as
 * GuiPanel, and with an optional blurred snapshot of the scene used as the backdrop. When
 * EnableCaptureBackgroundOnShow is set and a Backdrop exists, OnShow starts
 * CoCaptureBackgroundTexture. That coroutine renders the camera at reduced size into a temporary
 * render texture, pauses the world controller, blurs the result into a shared texture and hands it
 * to OnEndCaptureBackground. OnHide stops the coroutine by name, releases the camera's render
 * texture and re-enables the world controller. The shared material and texture live in static
 * fields and are destroyed in OnApplicationQuit.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.View;
using UnityEngine;
using Behaviour = UnityEngine.Behaviour;
using UnityStandardAssets.ImageEffects;

public class GuiScreen : Cyrotor.Unity.Gui.GuiScreen
{
	public const float DefaultCaptureBackgroundBlurSpread = 0.33f;

	public const int DefaultCaptureBackgroundBlurIterations = 8;

	public const float BackdropTintIntensity = 1f;

	public AgePrimitiveImage Backdrop;

	protected float captureBackgroundBlurSpread;

	protected int captureBackgroundBlurIterations;

	/// <summary>
	/// Static fields, so every screen shares them; the snapshot texture and the blur material are
	/// created on first use.
	/// </summary>
	private static Material captureBackgroundBlurMaterial;

	private static Material captureBackgroundMaterial;

	private static Texture2D captureBackgroundTexture;

	private bool hasCapturedBackground;

	private bool needRefresh;

	/// <summary>
	/// Divisor applied to the screen size for the snapshot and the camera target: a 1920x1080
	/// screen gives 480x270.
	/// </summary>
	private static int imageReduction = 4;

	public bool EnableCaptureBackgroundOnShow
	{
		get;
		set;
	}

	public bool EnableMenuAudioLayer
	{
		get;
		protected set;
	}

	protected bool NeedRefresh
	{
		get
		{
			return needRefresh;
		}
		set
		{
			if (needRefresh != value)
			{
				// A true value is kept only while the screen is visible, so hidden screens never
				// queue a refresh.
				needRefresh = value && ((IGuiPanel)this).IsVisible;
			}
		}
	}

	protected bool UseRefreshLoop
	{
		get;
		set;
	}

	public virtual void RefreshContent()
	{
	}

	public virtual void ShowOrRefresh(params object[] parameters)
	{
		if (!((IGuiPanel)this).IsVisible)
		{
			Show(parameters);
		}
		else
		{
			this.RefreshContent();
		}
	}

	protected void OnApplicationQuit()
	{
		if (captureBackgroundBlurMaterial != null)
		{
			UnityEngine.Object.DestroyImmediate(captureBackgroundBlurMaterial);
			captureBackgroundBlurMaterial = null;
		}
		if (captureBackgroundMaterial != null)
		{
			UnityEngine.Object.DestroyImmediate(captureBackgroundMaterial);
			captureBackgroundMaterial = null;
		}
		if (captureBackgroundTexture != null)
		{
			UnityEngine.Object.DestroyImmediate(captureBackgroundTexture);
			captureBackgroundTexture = null;
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		if (TutorialManager.IsActivated)
		{
			Cyrotor.Unity.Event.IEventService eventService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Event.IEventService>();
			Diagnostics.Assert(eventService != null);
			eventService.Notify(new EventTutorialPanelShowed(GetType().Name, ((IGuiPanel)this).Name, this));
		}
		if (ShouldCaptureBackground())
		{
			// Started by name so that OnHide can stop it with StopCoroutine and the same string.
			this.StartCoroutine("CoCaptureBackgroundTexture");
		}
		if (UseRefreshLoop)
		{
			this.StartCoroutine(RefreshLoop());
		}
	}

	protected override IEnumerator OnHide(bool instant)
	{
		this.StopCoroutine("CoCaptureBackgroundTexture");
		// Cleanup runs only when a capture has started, because otherwise this screen has not
		// touched the camera target or the world controller.
		if (hasCapturedBackground)
		{
			ICameraService cameraService = Cyrotor.Unity.Framework.Services.GetService<ICameraService>();
			if (cameraService != null && cameraService.Camera.targetTexture != null)
			{
				RenderTexture.ReleaseTemporary(cameraService.Camera.targetTexture);
				cameraService.Camera.targetTexture = null;
			}
			IViewService viewService = Cyrotor.Unity.Framework.Services.GetService<IViewService>();
			if (viewService != null)
			{
				WorldView worldView = viewService.CurrentView as WorldView;
				if (worldView != null)
				{
					worldView.WorldController.enabled = true;
				}
			}
		}
		hasCapturedBackground = false;
		if (TutorialManager.IsActivated)
		{
			Cyrotor.Unity.Event.IEventService eventService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Event.IEventService>();
			Diagnostics.Assert(eventService != null);
			eventService.Notify(new EventTutorialPanelHidden(GetType().ToString(), ((IGuiPanel)this).Name, this));
		}
		yield return base.OnHide(instant);
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		if (Backdrop != null)
		{
			captureBackgroundBlurSpread = 0.33f;
			captureBackgroundBlurIterations = 8;
			// Opaque white tint, so the backdrop image shows with its own colours.
			Backdrop.TintColor = new Color(1f, 1f, 1f, 1f);
		}
	}

	protected virtual bool ShouldCaptureBackground()
	{
		return EnableCaptureBackgroundOnShow && Backdrop != null;
	}

	protected virtual void OnStartCaptureBackground()
	{
		if (Backdrop != null)
		{
			// Keeps the backdrop hidden until OnEndCaptureBackground shows it with the new
			// snapshot.
			Backdrop.AgeTransform.Visible = false;
		}
	}

	protected virtual void OnEndCaptureBackground(Texture2D backgroundTexture)
	{
		// With no texture the backdrop stays hidden.
		if (backgroundTexture != null)
		{
			Backdrop.Image = backgroundTexture;
			Backdrop.Image.filterMode = FilterMode.Bilinear;
			Backdrop.AgeTransform.Visible = true;
		}
	}

	private void Blur()
	{
		if (captureBackgroundTexture == null)
		{
			return;
		}
		if (captureBackgroundBlurMaterial == null)
		{
			Shader shader = Shader.Find("Hidden/FastBlur");
			if (shader != null)
			{
				captureBackgroundBlurMaterial = new Material(shader);
			}
		}
		if (captureBackgroundBlurMaterial == null)
		{
			return;
		}
		int downsample = 0;
		float blurSize = 4f;
		UnityStandardAssets.ImageEffects.BlurOptimized.BlurType blurType = UnityStandardAssets.ImageEffects.BlurOptimized.BlurType.StandardGauss;
		int blurIterations = 3;
		Texture source = captureBackgroundTexture;
		// The coroutine sets the active render texture to the camera target, so that image is
		// blurred; when none is active, the snapshot texture's current content is used.
		if (RenderTexture.active != null)
		{
			source = RenderTexture.active;
		}
		RenderTextureFormat format = RenderTextureFormat.ARGB32;
		// With downsample 0 the modifier is 1, and the working textures keep the source size.
		float widthModifier = 1f / (1f * (1 << downsample));
		captureBackgroundBlurMaterial.SetVector("_Parameter", new Vector4(blurSize * widthModifier, (0f - blurSize) * widthModifier, 0f, 0f));
		source.filterMode = FilterMode.Bilinear;
		int width = source.width >> downsample;
		int height = source.height >> downsample;
		RenderTexture renderTexture = RenderTexture.GetTemporary(width, height, 0, format);
		renderTexture.filterMode = FilterMode.Bilinear;
		Graphics.Blit(source, renderTexture, captureBackgroundBlurMaterial, 0);
		int passOffset = (blurType != UnityStandardAssets.ImageEffects.BlurOptimized.BlurType.StandardGauss) ? 2 : 0;
		// Each iteration runs pass 1 and then pass 2, with the offset widened by the iteration
		// index. With blurSize 4 the parameters are (4,-4), (5,-5) and (6,-6) for the three
		// iterations, and each intermediate temporary texture is released as soon as the next one
		// is drawn.
		for (int i = 0; i < blurIterations; i++)
		{
			float iterationOffset = i * 1f;
			captureBackgroundBlurMaterial.SetVector("_Parameter", new Vector4(blurSize * widthModifier + iterationOffset, (0f - blurSize) * widthModifier - iterationOffset, 0f, 0f));
			RenderTexture blurredTexture = RenderTexture.GetTemporary(width, height, 0, format);
			blurredTexture.filterMode = FilterMode.Bilinear;
			Graphics.Blit(renderTexture, blurredTexture, captureBackgroundBlurMaterial, 1 + passOffset);
			RenderTexture.ReleaseTemporary(renderTexture);
			renderTexture = blurredTexture;
			blurredTexture = RenderTexture.GetTemporary(width, height, 0, format);
			blurredTexture.filterMode = FilterMode.Bilinear;
			Graphics.Blit(renderTexture, blurredTexture, captureBackgroundBlurMaterial, 2 + passOffset);
			RenderTexture.ReleaseTemporary(renderTexture);
			renderTexture = blurredTexture;
		}
		RenderTexture.active = renderTexture;
		// ReadPixels copies from the active render texture. The camera target and the snapshot are
		// both created at the screen size divided by imageReduction, so the rectangle matches the
		// snapshot.
		captureBackgroundTexture.ReadPixels(new Rect(0f, 0f, RenderTexture.active.width, RenderTexture.active.height), 0, 0);
		captureBackgroundTexture.Apply();
		RenderTexture.ReleaseTemporary(renderTexture);
	}

	private IEnumerator CoCaptureBackgroundTexture()
	{
		OnStartCaptureBackground();
		if (captureBackgroundTexture == null)
		{
			captureBackgroundTexture = new Texture2D(Screen.width / imageReduction, Screen.height / imageReduction, TextureFormat.RGB24, false);
			if (captureBackgroundTexture == null)
			{
				Diagnostics.LogError("Failed to create a new texture 2d for the background effect.");
				yield break;
			}
		}
		// Set before the first yield, so OnHide cleans up even when the capture is stopped
		// partway.
		hasCapturedBackground = true;
		yield return new WaitForEndOfFrame();
		ICameraService cameraService = Cyrotor.Unity.Framework.Services.GetService<ICameraService>();
		if (cameraService != null)
		{
			cameraService.Camera.targetTexture = RenderTexture.GetTemporary(Screen.width / imageReduction, Screen.height / imageReduction, 0);
			IViewService viewService = Cyrotor.Unity.Framework.Services.GetService<IViewService>();
			if (viewService != null)
			{
				WorldView worldView = viewService.CurrentView as WorldView;
				if (worldView != null)
				{
					worldView.WorldController.enabled = false;
				}
			}
			// A second end-of-frame wait lets the camera render into the reduced target before
			// that target is made active and read.
			yield return new WaitForEndOfFrame();
			RenderTexture.active = cameraService.Camera.targetTexture;
		}
		Blur();
		OnEndCaptureBackground(captureBackgroundTexture);
	}

	private IEnumerator RefreshLoop()
	{
		while (((IGuiPanel)this).IsVisible)
		{
			if (NeedRefresh)
			{
				// Cleared before the refresh, so a change made during RefreshContent triggers one
				// more pass on the next frame.
				NeedRefresh = false;
				RefreshContent();
			}
			yield return null;
		}
	}
}
