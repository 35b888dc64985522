namespace Cyrotor.Unity.Framework
{
	/// <summary>
	/// A service provider to which services may be added.
	/// </summary>
	public interface IServiceContainer : IServiceProvider
	{
		/// <summary>
		/// Registers the service under <typeparamref name="T"/>; a later registration under the same type replaces it.
		/// </summary>
		void AddService<T>(T service) where T : class;
	}
}
