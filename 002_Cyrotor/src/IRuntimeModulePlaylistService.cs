/*
 * Holds the current ModulePlaylist, which can be read and replaced.
 */
using Cyrotor.Unity.Framework;

public interface IRuntimeModulePlaylistService : IService
{
  ModulePlaylist CurrentModulePlaylist { get; set; }
}
