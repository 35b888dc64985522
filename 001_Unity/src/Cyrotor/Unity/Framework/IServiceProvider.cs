namespace Cyrotor.Unity.Framework
{
	/// <summary>
	/// Hands out the services registered under an interface (or class) type.
	/// </summary>
	public interface IServiceProvider
	{
		/// <summary>
		/// Gets the service registered under <typeparamref name="T"/>, or null when none is.
		/// </summary>
		T GetService<T>() where T : class;
	}
}
