namespace Cyrotor.Unity.Game
{
	using System;
	using System.Collections.Generic;
	using Cyrotor.Unity.Framework;
	using UnityEngine;

	/// <summary>
	/// The base of the game in progress: a component of the scene that holds the services of the
	/// game (repositories, ancillaries) for as long as it is played.
	/// </summary>
	public abstract class Game : MonoBehaviour, IGame, IServiceContainer, IDisposable
	{
		private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

		public bool IsDisposed { get; private set; }

		public IServiceContainer Services
		{
			get
			{
				return this;
			}
		}

		public void AddService<T>(T service) where T : class
		{
			if (service == null)
			{
				throw new ArgumentNullException("service");
			}

			this.services[typeof(T)] = service;
		}

		public T GetService<T>() where T : class
		{
			object service;
			if (this.services.TryGetValue(typeof(T), out service))
			{
				return service as T;
			}

			return null;
		}

		public void RemoveService<T>() where T : class
		{
			this.services.Remove(typeof(T));
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.services.Clear();
			}

			this.IsDisposed = true;
		}
	}
}
