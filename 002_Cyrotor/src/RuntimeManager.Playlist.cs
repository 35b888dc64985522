using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;

/// <summary>
/// The module playlist the runtime plays: the one the module setup screen activated last (it keeps
/// the playlist's name and modules in the registry), read back when the manager starts, so that the
/// runtime starts with its modules. The manager serves the workshop's subscriptions and
/// publications as well.
/// </summary>
public partial class RuntimeManager : IRuntimeModulePlaylistService
{
	public ModulePlaylist CurrentModulePlaylist { get; set; }

	public override IEnumerator BindServices()
	{
		yield return base.BindServices();
		this.CurrentModulePlaylist = RuntimeManager.GetLastModulePlaylistActivated();
		Services.AddService<IRuntimeModulePlaylistService>(this);
		Services.AddService<IRuntimeModuleSubscriptionService>(this);
		Services.AddService<IRuntimeModulePublicationService>(this);
	}

	/// <summary>
	/// The modules of the current playlist, when there is one; the game's own module otherwise.
	/// </summary>
	protected override RuntimeModuleConfiguration[] GetStartConfiguration()
	{
		if (this.CurrentModulePlaylist != null && this.CurrentModulePlaylist.Configuration.Length > 0)
		{
			return this.CurrentModulePlaylist.Configuration;
		}

		return base.GetStartConfiguration();
	}

	/// <summary>
	/// The playlist of the name and modules the registry holds (null when it holds none), less the
	/// modules the runtime module database no longer has.
	/// </summary>
	private static ModulePlaylist GetLastModulePlaylistActivated()
	{
		string name = Cyrotor.Unity.Framework.Application.Registry.GetValue<string>(Application.Registers.LastModulePlaylistActivated, null);
		string url = Cyrotor.Unity.Framework.Application.Registry.GetValue<string>(Application.Registers.LastModulePlaylistActivatedUrl, null);
		if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(url))
		{
			return null;
		}

		ModulePlaylist modulePlaylist = new ModulePlaylist(name, string.Empty, null, ModulePlaylist.ParseConfigurationUrl(url));
		modulePlaylist.RepairPlaylistIfInvalid();
		return modulePlaylist;
	}
}
