using System;
using System.Collections;
using System.Linq;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Steam;

/// <summary>
/// The publication of the user's modules on Steam's workshop, one at a time: a module never
/// published gets a new workshop item first, then its folder, title, description and tags are
/// uploaded with the change notes. Without Steam, a publication does not start and the error is
/// logged.
/// </summary>
public partial class RuntimeManager : IRuntimeModulePublicationService
{
	private ISteamUGCService publicationSteamUGCService;

	public event EventHandler<RuntimeModulePublicationProgressEventArgs> RuntimeModulePublicationProgress;

	public event EventHandler<RuntimeModulePublicationSubmitedEventArgs> RuntimeModulePublicationSubmited;

	public event EventHandler<RuntimeModulePublicationSubmitionFailedEventArgs> RuntimeModulePublicationSubmitionFailed;

	public IRuntimeModulePublicationTask CurrentRuntimeModulePublicationTask
	{
		get
		{
			return this.CurrentPublicationTask;
		}
	}

	private PublicationTask CurrentPublicationTask { get; set; }

	/// <summary>
	/// True when the publication has started; the callback is called with the module once the
	/// workshop has it.
	/// </summary>
	public bool Publish(RuntimeModuleEx runtimeModule, string changeNotes, RuntimeModulePublicationEventHandler callback = null)
	{
		if (this.CurrentPublicationTask != null)
		{
			Diagnostics.LogWarning("[Workshop] The runtime module '{0}' is being published; wait for its end before publishing '{1}'.", this.CurrentPublicationTask.RuntimeModule.Name, runtimeModule.Name);
			return false;
		}

		ISteamUGCService service = Services.GetService<ISteamUGCService>();
		if (service == null || service.SteamUGC == null)
		{
			Diagnostics.LogError("[Workshop] Failed to publish the runtime module '{0}': Steam is not running.", runtimeModule.Name);
			return false;
		}

		this.CurrentPublicationTask = new PublicationTask(runtimeModule, changeNotes, callback);
		this.publicationSteamUGCService = service;
		service.SteamUGCItemCreated += this.SteamUGCService_SteamUGCItemCreated;
		service.SteamUGCItemUpdateSubmited += this.SteamUGCService_SteamUGCItemUpdateSubmited;
		if (runtimeModule.PublishedFileId != 0UL)
		{
			return this.SubmitItemUpdate();
		}

		if (service.CreateItem((uint)Application.SteamAppID, SteamRemoteStorage.EWorkshopFileType.k_EWorkshopFileTypeCommunity) == 0UL)
		{
			return this.EndPublication("Steam refused to create its workshop item", null);
		}

		return true;
	}

	/// <summary>
	/// Ends the current publication: with Steam's result, the screens are told how it went; false
	/// is handed back for the caller to return.
	/// </summary>
	private bool EndPublication(string error, EResult? result)
	{
		PublicationTask task = this.CurrentPublicationTask;
		this.CurrentPublicationTask = null;
		this.publicationSteamUGCService.SteamUGCItemCreated -= this.SteamUGCService_SteamUGCItemCreated;
		this.publicationSteamUGCService.SteamUGCItemUpdateSubmited -= this.SteamUGCService_SteamUGCItemUpdateSubmited;
		this.publicationSteamUGCService = null;
		if (error != null)
		{
			Diagnostics.LogError("[Workshop] Failed to publish the runtime module '{0}': {1}.", task.RuntimeModule.Name, error);
		}

		if (result == EResult.OK)
		{
			if (task.Callback != null)
			{
				task.Callback(task.RuntimeModule);
			}

			if (this.RuntimeModulePublicationSubmited != null)
			{
				this.RuntimeModulePublicationSubmited(this, new RuntimeModulePublicationSubmitedEventArgs(task));
			}
		}
		else if (result != null && this.RuntimeModulePublicationSubmitionFailed != null)
		{
			this.RuntimeModulePublicationSubmitionFailed(this, new RuntimeModulePublicationSubmitionFailedEventArgs(result.Value, task));
		}

		return false;
	}

	private void SteamUGCService_SteamUGCItemCreated(object sender, SteamUGCCreateItemEventArgs e)
	{
		if (e.Message.m_eResult != EResult.OK)
		{
			this.EndPublication("its workshop item was not created", e.Message.m_eResult);
			return;
		}

		this.CurrentPublicationTask.RuntimeModule.PublishedFileId = e.Message.m_nPublishedFileId;
		this.SubmitItemUpdate();
	}

	private void SteamUGCService_SteamUGCItemUpdateSubmited(object sender, SteamUGCSubmitItemUpdateEventArgs e)
	{
		this.EndPublication((e.Message.m_eResult == EResult.OK) ? null : "the workshop refused its update", e.Message.m_eResult);
	}

	/// <summary>
	/// Uploads the module to its workshop item and follows the upload.
	/// </summary>
	private bool SubmitItemUpdate()
	{
		PublicationTask task = this.CurrentPublicationTask;
		SteamUGC steamUGC = this.publicationSteamUGCService.SteamUGC;
		ulong updateHandle = steamUGC.StartItemUpdate((uint)Application.SteamAppID, task.RuntimeModule.PublishedFileId);
		if (updateHandle == 0UL)
		{
			return this.EndPublication("Steam refused to update its workshop item", null);
		}

		steamUGC.SetItemTitle(updateHandle, task.RuntimeModule.Title);
		steamUGC.SetItemDescription(updateHandle, task.RuntimeModule.Description);
		steamUGC.SetItemContent(updateHandle, task.RuntimeModule.DirectoryName);
		steamUGC.SetItemTags(updateHandle, task.RuntimeModule.Tags.ToArray().Select(tag => tag.ToString()).ToArray());
		if (this.publicationSteamUGCService.SubmitItemUpdate(updateHandle, task.ChangeNotes) == 0UL)
		{
			return this.EndPublication("Steam refused to submit its update", null);
		}

		base.StartCoroutine(this.TrackPublicationAsync(task, updateHandle));
		return true;
	}

	/// <summary>
	/// Tells the screens how far the upload has come, each frame until the publication ends.
	/// </summary>
	private IEnumerator TrackPublicationAsync(PublicationTask task, ulong updateHandle)
	{
		while (this.CurrentPublicationTask == task)
		{
			ulong bytesProcessed = 0UL;
			ulong bytesTotal = 0UL;
			task.ItemUpdateStatus = this.publicationSteamUGCService.SteamUGC.GetItemUpdateProgress(updateHandle, ref bytesProcessed, ref bytesTotal);
			task.BytesProcessed = bytesProcessed;
			task.BytesTotal = bytesTotal;
			if (this.RuntimeModulePublicationProgress != null)
			{
				this.RuntimeModulePublicationProgress(this, new RuntimeModulePublicationProgressEventArgs(task));
			}

			yield return null;
		}
	}

	/// <summary>
	/// A module being published, and how far its upload has come.
	/// </summary>
	private class PublicationTask : IRuntimeModulePublicationTask
	{
		public PublicationTask(RuntimeModuleEx runtimeModule, string changeNotes, RuntimeModulePublicationEventHandler callback)
		{
			this.RuntimeModule = runtimeModule;
			this.ChangeNotes = changeNotes;
			this.Callback = callback;
		}

		public ulong BytesProcessed { get; set; }

		public ulong BytesTotal { get; set; }

		public RuntimeModulePublicationEventHandler Callback { get; private set; }

		public string ChangeNotes { get; private set; }

		public SteamUGC.EItemUpdateStatus ItemUpdateStatus { get; set; }

		public RuntimeModuleEx RuntimeModule { get; private set; }
	}
}
