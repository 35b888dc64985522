/*
 * Shows one module row in either normal or downloading mode. RefreshContent switches to normal
 * mode and fills the portrait, the localized title with name and author, the description, the type
 * and the rank. It links every button in ButtonsToLink to the client with this row as data, and
 * shows a warning for an unsubscribed Workshop module. SetDownloadingMode switches to the
 * downloading panel with a pending label, and RefreshDownloadProgress then updates the bar and a
 * label with percent and readable sizes.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ModuleLine : MonoBehaviour
{
	public AgeTransform DownloadingModePanel;

	public AgePrimitiveLabel DownloadingLabel;

	public AgeTransform DownloadProgressBar;

	public AgeTransform NormalModePanel;

	public AgePrimitiveImage Portrait;

	public AgeTransform Name;

	public AgeTransform WarningIcon;

	public AgeTransform Description;

	public AgeTransform DescriptionGroup;

	public AgePrimitiveLabel ModuleTypeLabel;

	public AgePrimitiveLabel RankLabel;

	public AgeControlButton[] ButtonsToLink;

	public int Rank
	{
		get;
		set;
	}

	public GuiModule GuiModule
	{
		get;
		set;
	}

	/// <summary>
	/// Logs an assertion when the component is missing but still returns null.
	/// </summary>
	protected AgeTransform AgeTransform
	{
		get
		{
			AgeTransform component = base.GetComponent<AgeTransform>();
			if (component == null)
			{
				Diagnostics.Assert(component != null, "The ModuleLine does not contain a AgeTransform component");
			}
			return component;
		}
	}

	/// <summary>
	/// Rank defaults to -1 when the caller gives none, and RankLabel then shows -1.
	/// </summary>
	public virtual void RefreshContent(GuiModule guiModule, GameObject client, int rank = -1, bool visible = true)
	{
		this.DownloadingModePanel.Visible = false;
		this.NormalModePanel.Visible = true;
		this.GuiModule = guiModule;
		this.Rank = rank;
		this.AgeTransform.Visible = visible;
		this.Portrait.Image = this.GuiModule.Portrait;
		// The same localized text goes to both the label and its tooltip; the template's
		// $ModuleName and $ModuleAuthor are replaced by the module's title and author.
		this.Name.GetComponent<AgePrimitiveLabel>().Text = (this.Name.GetComponent<AgeTooltip>().Content = AgeLocalizer.Instance.LocalizeString("%ModLineTitle").Replace("$ModuleName", this.GuiModule.Title).Replace("$ModuleAuthor", this.GuiModule.Author));
		this.Description.GetComponent<AgePrimitiveLabel>().Text = (this.Description.GetComponent<AgeTooltip>().Content = this.GuiModule.Description);
		if (this.ModuleTypeLabel != null)
		{
			this.ModuleTypeLabel.Text = this.GuiModule.Type;
		}
		if (this.RankLabel != null)
		{
			this.RankLabel.Text = this.Rank.ToString();
		}
		int i = 0;
		int buttonCount = this.ButtonsToLink.Length;
		while (i < buttonCount)
		{
			this.ButtonsToLink[i].OnActivateObject = client;
			this.ButtonsToLink[i].OnActivateDataObject = this;
			i++;
		}
		// Reset first so a reused row does not keep a stale warning. It only turns on for
		// Workshop-folder modules, when the subscription service exists and reports the module as
		// not subscribed.
		this.WarningIcon.Visible = false;
		if (guiModule.Module.FolderName == RuntimeManager.Folders.Workshop.Name)
		{
			IRuntimeModuleSubscriptionService runtimeModuleSubscriptionService = Services.GetService<IRuntimeModuleSubscriptionService>();
			if (runtimeModuleSubscriptionService != null)
			{
				this.WarningIcon.Visible = !runtimeModuleSubscriptionService.IsSubscribed(this.GuiModule.Module.PublishedFileId);
			}
		}
	}

	public void RefreshDownloadProgress(ulong bytesDownloaded, ulong bytesTotal)
	{
		// With a total of 0 the percent stays 0, which avoids a division by zero. The ratio is
		// clamped to 0..1 before scaling, so 512 of 2048 bytes gives 25, and more bytes downloaded
		// than total caps at 100.
		float downloadPercent = 0f;
		if (bytesTotal > 0uL)
		{
			downloadPercent = Mathf.Clamp01(bytesDownloaded / (float)bytesTotal) * 100f;
		}
		this.DownloadProgressBar.PercentRight = downloadPercent;
		this.DownloadingLabel.Text = (AgeLocalizer.Instance.LocalizeString("%ModLineDownloadingTitle").Replace("$Progress", Mathf.Round(downloadPercent).ToString() + "%").Replace("$BytesDownloaded", this.FileSizeSuffix((long)bytesDownloaded)).Replace("$BytesTotal", this.FileSizeSuffix((long)bytesTotal)));
	}

	public virtual void SetDownloadingMode(GuiModule guiModule)
	{
		this.GuiModule = guiModule;
		this.DownloadingModePanel.Visible = true;
		this.NormalModePanel.Visible = false;
		this.DownloadingLabel.Text = AgeLocalizer.Instance.LocalizeString("%PendingDownloadTitle");
	}

	/// <summary>
	/// Formats a byte count with one decimal and a localized unit; a negative count gets a leading
	/// minus, and 0 gives 0.0 with the bytes unit.
	/// </summary>
	private string FileSizeSuffix(long byteCount)
	{
		string[] sizeUnitKeys = new string[]
		{
			"%FileSizeBytes",
			"%FileSizeKB",
			"%FileSizeMB",
			"%FileSizeGB",
			"%FileSizeTB",
			"%FileSizePB",
			"%FileSizeEB",
			"%FileSizeZB",
			"%FileSizeYB"
		};
		if (byteCount < 0L)
		{
			return "-" + this.FileSizeSuffix(-byteCount);
		}
		if (byteCount == 0L)
		{
			return "0.0 " + AgeLocalizer.Instance.LocalizeString("%FileSizeBytes");
		}
		// The unit index is the floor of log base 1024, and the count is divided by 1024 to that
		// power, shifting 10 bits per step. For example, 1536 gives index 1 and 1536 / 1024 = 1.5
		// in the KB unit. A long tops out below 1024 to the 7th, so the index never exceeds the EB
		// entry.
		int unitIndex = (int)Math.Log(byteCount, 1024.0);
		decimal scaledSize = byteCount / (decimal)(1L << unitIndex * 10);
		return string.Format("{0:n1} {1}", scaledSize, AgeLocalizer.Instance.LocalizeString(sizeUnitKeys[unitIndex]));
	}
}
