using System.Collections;
using Cyrotor;
using UnityEngine;

/// <summary>
/// The screen shown while a game or the runtime modules load: a backdrop, the progress of the load
/// (Diagnostics.Progress: its gauge and its localized title) and a loading tip. While it is visible
/// LoadingScreen.LoadingInProgress is true, so that the renderers skip their costly work.
/// Parameters of Show: a string is the path of the backdrop; a DontDisplayAnyLoadingTip hides the
/// tip; true shows the progress of the multiplayer launch (Diagnostics.MultiplayerProgress) as well.
/// </summary>
public class LoadingScreen : GuiScreen
{
	public const string DefaultBackdropPath = "Gui/DynamicBitmaps/Backdrop/Pov_Auriga";

	public AgeTransform ProgressGauge;

	public AgePrimitiveLabel ProgressTitle;

	public AgeTransform LoadingTipGroup;

	public AgePrimitiveLabel LoadingTip;

	public AgePrimitiveLabel MultiplayerProgressTitle;

	private string backdropPath;

	private bool displayLoadingTip;

	private bool displayMultiplayerProgress;

	public static bool LoadingInProgress { get; private set; }

	public string BackdropPath
	{
		get
		{
			return this.backdropPath;
		}
	}

	public bool DisplayLoadingTip
	{
		get
		{
			return this.displayLoadingTip;
		}
	}

	public bool DisplayMultiplayerProgress
	{
		get
		{
			return this.displayMultiplayerProgress;
		}
	}

	/// <summary>
	/// The progress shown, 0 to 1.
	/// </summary>
	public float ProgressValue { get; private set; }

	public override void RefreshContent()
	{
		base.RefreshContent();
		Diagnostics.ProgressInfo progress = Diagnostics.Progress;
		this.ProgressValue = progress.Value;
		if (this.ProgressGauge != null)
		{
			this.ProgressGauge.PercentRight = 100f * progress.Value;
		}
		if (this.ProgressTitle != null)
		{
			this.ProgressTitle.Text = LoadingScreen.Localize(progress.Title);
		}
		if (this.LoadingTipGroup != null)
		{
			this.LoadingTipGroup.Visible = this.displayLoadingTip;
		}
		if (this.MultiplayerProgressTitle != null)
		{
			this.MultiplayerProgressTitle.AgeTransform.Visible = this.displayMultiplayerProgress;
			this.MultiplayerProgressTitle.Text = this.displayMultiplayerProgress ? LoadingScreen.Localize(Diagnostics.MultiplayerProgress.Title) : string.Empty;
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		LoadingScreen.LoadingInProgress = true;
		this.backdropPath = LoadingScreen.DefaultBackdropPath;
		this.displayLoadingTip = true;
		this.displayMultiplayerProgress = false;
		if (parameters != null)
		{
			for (int index = 0; index < parameters.Length; index++)
			{
				if (parameters[index] is string && !string.IsNullOrEmpty((string)parameters[index]))
				{
					this.backdropPath = (string)parameters[index];
				}
				else if (parameters[index] is LoadingScreen.DontDisplayAnyLoadingTip)
				{
					this.displayLoadingTip = false;
				}
				else if (parameters[index] is bool)
				{
					this.displayMultiplayerProgress = (bool)parameters[index];
				}
			}
		}
		if (this.Backdrop != null && AgeManager.Instance != null)
		{
			this.Backdrop.Image = AgeManager.Instance.FindDynamicTexture(this.backdropPath, false);
		}
		this.RefreshContent();
		yield return base.OnShow(parameters);
	}

	protected override IEnumerator OnHide(bool instant)
	{
		yield return base.OnHide(instant);
		if (this.Backdrop != null)
		{
			this.Backdrop.Image = null;
		}
		LoadingScreen.LoadingInProgress = false;
	}

	/// <summary>
	/// Follows the progress of the load while the screen is shown.
	/// </summary>
	protected virtual void Update()
	{
		if (base.IsVisible)
		{
			this.RefreshContent();
		}
	}

	private static string Localize(string key)
	{
		if (string.IsNullOrEmpty(key))
		{
			return string.Empty;
		}
		return (AgeLocalizer.Instance != null) ? AgeLocalizer.Instance.LocalizeString(key) : key;
	}

	/// <summary>
	/// Given to Show, hides the loading tip (while the runtime modules reload, for instance).
	/// </summary>
	public class DontDisplayAnyLoadingTip
	{
	}
}
