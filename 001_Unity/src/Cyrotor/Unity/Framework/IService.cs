namespace Cyrotor.Unity.Framework
{
	/// <summary>
	/// Marks a class whose instances are handed out by <see cref="Services"/> or by a service container.
	/// </summary>
	public interface IService
	{
	}
}
