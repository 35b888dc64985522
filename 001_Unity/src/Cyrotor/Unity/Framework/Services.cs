namespace Cyrotor.Unity.Framework
{
	using System;

	/// <summary>
	/// The application-wide services: each manager registers itself under its service interfaces once
	/// bound, and the rest of the program asks for them by interface.
	/// </summary>
	public static class Services
	{
		private static readonly ServiceContainer container = new ServiceContainer();

		public static void AddService<T>(T service) where T : class
		{
			Services.container.AddService<T>(service);
			Diagnostics.Log("[Services] Service '{0}' registered ({1}).", typeof(T).Name, service.GetType().Name);
		}

		/// <summary>
		/// Gets the service registered under <typeparamref name="T"/>, or null while none is.
		/// </summary>
		public static T GetService<T>() where T : class
		{
			return Services.container.GetService<T>();
		}

		public static IService GetService(Type type)
		{
			return Services.container.GetService(type) as IService;
		}
	}
}
