namespace Cyrotor.Unity.Framework
{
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
