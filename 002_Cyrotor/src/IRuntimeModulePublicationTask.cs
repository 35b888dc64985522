/*
 * State of a publication task: bytes processed against a total, the change notes, the Steam UGC
 * update status and the module.
 */
using Cyrotor.Unity.Runtime;

public interface IRuntimeModulePublicationTask : IRuntimeModuleTask
{
  ulong BytesProcessed { get; }

  ulong BytesTotal { get; }

  string ChangeNotes { get; }

  Cyrotor.Interop.Steamworks.SteamUGC.EItemUpdateStatus ItemUpdateStatus { get; }

  RuntimeModuleEx RuntimeModule { get; }
}
