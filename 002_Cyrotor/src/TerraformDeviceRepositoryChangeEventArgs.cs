using System;

/// <summary>
/// Carries the change kind and the GUID of the terraform device that was added or removed.
/// </summary>
public class TerraformDeviceRepositoryChangeEventArgs : EventArgs
{
	public TerraformDeviceRepositoryChangeEventArgs(TerraformDeviceRepositoryChangeAction action, ulong terraformDeviceGUID)
	{
		this.Action = action;
		this.TerraformDeviceGUID = terraformDeviceGUID;
	}

	public TerraformDeviceRepositoryChangeAction Action { get; private set; }

	public ulong TerraformDeviceGUID { get; private set; }
}
