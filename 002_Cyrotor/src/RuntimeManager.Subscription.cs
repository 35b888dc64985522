using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Steam;

/// <summary>
/// The workshop items the user subscribes to through Steam: an item subscribed to downloads, and once
/// Steam has installed it, its module joins the runtime module database (workshop modules are named
/// after their item). Without Steam, a subscription fails and the error is logged.
/// </summary>
public partial class RuntimeManager : IRuntimeModuleSubscriptionService
{
	private readonly List<ulong> downloads = new List<ulong>();

	private readonly List<ulong> subscriptions = new List<ulong>();

	private ISteamUGCService steamUGCService;

	public event EventHandler<ItemDownloadProgressEventArgs> ItemDownloadProgress;

	public ReadOnlyCollection<ulong> Downloads
	{
		get
		{
			return this.downloads.AsReadOnly();
		}
	}

	/// <summary>
	/// Green when the database has every module of the list; Yellow when it lacks only workshop
	/// modules (subscribing to them fixes the list); Red when it lacks others.
	/// </summary>
	public RuntimeModuleConfigurationState GetRuntimeModuleListState(IEnumerable<string> runtimeModuleIds, out string[] missingWorkshopItems, out string[] missingNonWorkshopItems)
	{
		IDatabase<RuntimeModule> database = Databases.GetDatabase<RuntimeModule>(true);
		List<string> missingWorkshop = new List<string>();
		List<string> missingNonWorkshop = new List<string>();
		foreach (string runtimeModuleId in runtimeModuleIds)
		{
			if (!database.ContainsKey(runtimeModuleId))
			{
				(runtimeModuleId.StartsWith(RuntimeManager.Folders.Workshop.Affix) ? missingWorkshop : missingNonWorkshop).Add(runtimeModuleId);
			}
		}

		missingWorkshopItems = missingWorkshop.ToArray();
		missingNonWorkshopItems = missingNonWorkshop.ToArray();
		if (missingNonWorkshop.Count > 0)
		{
			return RuntimeModuleConfigurationState.Red;
		}

		return (missingWorkshop.Count > 0) ? RuntimeModuleConfigurationState.Yellow : RuntimeModuleConfigurationState.Green;
	}

	public bool IsDownloading(ulong publishedFileId)
	{
		return this.downloads.Contains(publishedFileId);
	}

	public bool IsInstalled(ulong publishedFileId)
	{
		return Databases.GetDatabase<RuntimeModule>(true).ContainsKey(RuntimeManager.Folders.Workshop.Affix + publishedFileId.ToString());
	}

	/// <summary>
	/// Steam installs only the items the user subscribed to.
	/// </summary>
	public bool IsSubscribed(ulong publishedFileId)
	{
		return this.subscriptions.Contains(publishedFileId) || this.IsInstalled(publishedFileId);
	}

	public void Subscribe(ulong publishedFileId)
	{
		if (!this.CallSteamUGC(publishedFileId, "subscribe to", steamUGC => steamUGC.SubscribeItem(publishedFileId)))
		{
			return;
		}

		if (!this.subscriptions.Contains(publishedFileId))
		{
			this.subscriptions.Add(publishedFileId);
		}

		if (!this.IsInstalled(publishedFileId) && !this.downloads.Contains(publishedFileId))
		{
			this.downloads.Add(publishedFileId);
			base.StartCoroutine(this.DownloadAsync(publishedFileId));
		}
	}

	public void Unsubscribe(ulong publishedFileId)
	{
		if (this.CallSteamUGC(publishedFileId, "unsubscribe from", steamUGC => steamUGC.UnsubscribeItem(publishedFileId)))
		{
			this.subscriptions.Remove(publishedFileId);
			this.downloads.Remove(publishedFileId);
		}
	}

	/// <summary>
	/// Makes a workshop call of Steam's; false, with the error logged, when Steam does not run or
	/// refuses the call (it gives no call handle).
	/// </summary>
	private bool CallSteamUGC(ulong publishedFileId, string action, Func<SteamUGC, ulong> call)
	{
		ISteamUGCService service = Services.GetService<ISteamUGCService>();
		if (service == null || service.SteamUGC == null)
		{
			Diagnostics.LogError("[Workshop] Failed to {0} the workshop item {1}: Steam is not running.", action, publishedFileId);
			return false;
		}

		if (call(service.SteamUGC) == 0UL)
		{
			Diagnostics.LogError("[Workshop] Failed to {0} the workshop item {1}: Steam refused the call.", action, publishedFileId);
			return false;
		}

		if (this.steamUGCService != service)
		{
			this.steamUGCService = service;
			this.steamUGCService.SteamUGCDownloadItemResult += this.SteamUGCService_SteamUGCDownloadItemResult;
		}

		return true;
	}

	/// <summary>
	/// Reports the download's progress each frame until Steam tells its result.
	/// </summary>
	private IEnumerator DownloadAsync(ulong publishedFileId)
	{
		while (this.downloads.Contains(publishedFileId) && this.steamUGCService != null)
		{
			ulong bytesDownloaded;
			ulong bytesTotal;
			if (this.steamUGCService.SteamUGC.GetItemDownloadInfo(publishedFileId, out bytesDownloaded, out bytesTotal) && this.ItemDownloadProgress != null)
			{
				this.ItemDownloadProgress(this, new ItemDownloadProgressEventArgs(publishedFileId, bytesDownloaded, bytesTotal));
			}

			yield return null;
		}
	}

	/// <summary>
	/// A download that ends well brings the item's module into the runtime module database.
	/// </summary>
	private void SteamUGCService_SteamUGCDownloadItemResult(object sender, SteamUGCDownloadItemResultEventArgs e)
	{
		if (!this.downloads.Remove(e.Message.m_nPublishedFileId))
		{
			return;
		}

		if (e.Message.m_eResult == EResult.OK)
		{
			base.LoadRuntimeModuleDatabase();
		}
		else
		{
			Diagnostics.LogError("[Workshop] The download of the workshop item {0} has failed ({1}).", e.Message.m_nPublishedFileId, e.Message.m_eResult);
		}
	}
}
