/*
 * Stores one service per registration type. Registering again under a type replaces the earlier
 * service, and a lookup by a null or unregistered type returns null.
 */
namespace Cyrotor.Unity.Framework
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Services keyed by the type they were registered under.
	/// </summary>
	public class ServiceContainer : IServiceContainer
	{
		private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

		public void AddService<T>(T service) where T : class
		{
			this.AddService(typeof(T), service);
		}

		public void AddService(Type type, object service)
		{
			if (type == null)
			{
				throw new ArgumentNullException("type");
			}

			if (service == null)
			{
				throw new ArgumentNullException("service");
			}

			// Because this check has passed, the as-cast in GetService<T> finds a T under
			// typeof(T).
			if (!type.IsInstanceOfType(service))
			{
				throw new ArgumentException(string.Format("The service (type: '{0}') is not a '{1}'.", service.GetType(), type));
			}

			this.services[type] = service;
		}

		public T GetService<T>() where T : class
		{
			return this.GetService(typeof(T)) as T;
		}

		public object GetService(Type type)
		{
			object service;
			if (type != null && this.services.TryGetValue(type, out service))
			{
				return service;
			}

			return null;
		}

		public void RemoveService(Type type)
		{
			this.services.Remove(type);
		}

		public void Clear()
		{
			this.services.Clear();
		}
	}
}
