namespace Cyrotor.Unity.Runtime
{
	/// <summary>
	/// A task run on a runtime module (its publication, its download).
	/// </summary>
	public interface IRuntimeModuleTask
	{
	}
}
