namespace Cyrotor.Unity.Framework
{
	using System;
	using System.Collections;

	/// <summary>
	/// A component that serves a service container (a game, a world view technique) rather than the
	/// whole application: its owner ignites it with the container, and it binds its services there.
	/// </summary>
	public class Ancillary : Behaviour
	{
		public Ancillary()
		{
		}

		public bool HasBeenIgnited { get; private set; }

		public int LastError { get; private set; }

		public string LastMessage { get; private set; }

		/// <summary>
		/// Override to register the ancillary's services in the container and to bind the ones it needs.
		/// </summary>
		public virtual IEnumerator BindServices(IServiceContainer serviceContainer)
		{
			yield break;
		}

		/// <summary>
		/// Binds the ancillary's services in the container, then marks it ignited; a second call does nothing.
		/// </summary>
		public virtual IEnumerator Ignite(IServiceContainer serviceContainer)
		{
			if (this.HasBeenIgnited)
			{
				yield break;
			}

			this.SetLastError(0, "Igniting...");
			if (typeof(IService).IsAssignableFrom(base.GetType()))
			{
				yield return this.BindServices(serviceContainer);
			}

			this.HasBeenIgnited = true;
		}

		public void Release()
		{
			if (!this.HasBeenIgnited)
			{
				return;
			}

			this.Releasing();
			this.HasBeenIgnited = false;
		}

		/// <summary>
		/// Waits, a frame at a time, until the provider (the ancillary's container) holds the service.
		/// </summary>
		protected IEnumerator BindService<T>(IServiceProvider serviceProvider) where T : class, IService
		{
			return this.BindService<T>(serviceProvider, null);
		}

		/// <summary>
		/// Waits, a frame at a time, until the provider (the ancillary's container) holds the service,
		/// then hands it to the action.
		/// </summary>
		protected IEnumerator BindService<T>(IServiceProvider serviceProvider, Action<T> action) where T : class, IService
		{
			if (serviceProvider == null)
			{
				throw new ArgumentNullException("serviceProvider");
			}

			T service = serviceProvider.GetService<T>();
			while (service == null)
			{
				yield return null;
				service = serviceProvider.GetService<T>();
			}

			if (action != null)
			{
				action(service);
			}
		}

		protected virtual void Releasing()
		{
		}

		protected void SetLastError(int error)
		{
			this.LastError = error;
		}

		protected void SetLastError(int error, string message)
		{
			this.LastError = error;
			this.LastMessage = message;
		}

		protected void SetLastError(int error, string format, params object[] args)
		{
			this.LastError = error;
			this.LastMessage = string.Format(format, args);
		}
	}
}
