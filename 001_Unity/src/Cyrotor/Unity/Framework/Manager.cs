using System;
using System.Collections;
using UnityEngine;

namespace Cyrotor.Unity.Framework
{
	/// <summary>
	/// Manager is the base class of any object intended to run under the <see cref="Framework"/> umbrella.
	/// It serves as a <code>Behaviour</code> with helper methods and little functionality.
	/// </summary>
	public class Manager : Behaviour
	{
		#region Constructors

		/// <summary>
		/// Awake disables the component, so it does not update until Ignite finishes.
		/// </summary>
		public Manager()
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets whether this instance has been ignited by the <see cref="Ignite"/> method.
		/// </summary>
		public bool HasBeenIgnited { get; private set; }

		public int LastError { get; private set; }

		public string LastMessage { get; private set; }

		#endregion

		#region Methods

		/// <summary>
		/// Override to yield one BindService per dependency; Ignite calls this only when the
		/// manager implements IService.
		/// </summary>
		public virtual IEnumerator BindServices()
		{
			yield return null;
		}

		/// <summary>
		/// Ignites this instance and "readies" it for later operation (ticking). Reading operation are usually invoked here becausse it's a coroutine.
		/// </summary>
		public IEnumerator Ignite()
		{
			// A second Ignite is a no-op, but two overlapping Ignite coroutines can both get past
			// this check.
			if (this.HasBeenIgnited)
			{
				yield break;
			}
			this.SetLastError(0, "Igniting...");

			if (typeof(IService).IsAssignableFrom(base.GetType()))
			{
				yield return this.BindServices();
			}

			this.HasBeenIgnited = true;
			// Enabled only after all services are bound, so update callbacks never run with
			// missing dependencies.
			this.enabled = true;
		}

		/// <summary>
		/// Releases this instance and marks it for garbage collection.
		/// </summary>
		public void Release()
		{
			if (!this.HasBeenIgnited)
			{
				return;
			}

			// Releasing runs while HasBeenIgnited is still true.
			this.Releasing();
			this.HasBeenIgnited = false;
			this.enabled = false;
		}

		protected override void Awake()
		{
			base.Awake();
			this.HasBeenIgnited = false;
			this.enabled = false;
		}

		/// <summary>
		/// Polls once per frame until the service is registered; it never times out.
		/// </summary>
		protected IEnumerator BindService<T>() where T : class, IService
		{
			T service = Services.GetService<T>();

			while (service == null)
			{
				yield return null;
				service = Services.GetService<T>();
			}
		}

		protected IEnumerator BindService<T>(IServiceProvider serviceProvider) where T : class, IService
		{
			if (serviceProvider == null)
			{
				throw new ArgumentNullException("The specified service provider is null.");
			}

			T service = serviceProvider.GetService<T>();
			while (service == null)
			{
				yield return null;
				service = serviceProvider.GetService<T>();
			}
		}

		protected IEnumerator BindService<T>(Action<T> action) where T : class, IService
		{
			T service = Services.GetService<T>();

			while (service == null)
			{
				yield return null;
				service = Services.GetService<T>();
			}

			if (action != null)
			{
				action(service);
			}
		}

		protected IEnumerator BindService<T>(IServiceProvider serviceProvider, Action<T> action) where T : class, IService
		{
			if (serviceProvider == null)
			{
				throw new ArgumentNullException("The specified service provider is null.");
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

		/// <summary>
		/// The message and format arguments are not stored.
		/// </summary>
		protected void SetLastError(int error, string message)
		{
			this.LastError = error;
		}

		protected void SetLastError(int error, string format, params object[] args)
		{
			this.LastError = error;
		}

		/// <summary>
		/// These calls are compiled out unless ENABLE_PROFILER is defined.
		/// </summary>
		[System.Diagnostics.Conditional("ENABLE_PROFILER")]
		protected void SetLastMessage(string message)
		{
			this.LastMessage = message;
		}

		[System.Diagnostics.Conditional("ENABLE_PROFILER")]
		protected void SetLastMessage(string format, params object[] args)
		{
			this.LastMessage = string.Format(format, args);
			if (this.LastError != 0)
			{
				Diagnostics.LogError(this.LastMessage);
			}
			else
			{
				Diagnostics.Log(this.LastMessage);
			}
		}

		#endregion

		/// <summary>
		/// The codes of <see cref="LastError"/> that all managers share.
		/// </summary>
		public static class Error
		{
			/// <summary>
			/// No error: the manager works, or is still waiting for its dependencies.
			/// </summary>
			public const int None = 0;
		}
	}
}
