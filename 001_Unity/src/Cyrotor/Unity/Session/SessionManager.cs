/*
 * Keeps at most one current session. CreateSession releases any current session, builds an
 * instance of SessionClass, makes it current, announces Create, and then forwards every change the
 * session raises through the manager's own SessionChange event. Update advances the session each
 * frame while it is not disposed. ReleaseSession, which Releasing also calls, detaches and
 * disposes it.
 */
namespace Cyrotor.Unity.Session
{
	using System;
	using System.Collections;
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// Creates and holds the current session, an instance of SessionClass, and updates it every
	/// frame.
	/// </summary>
	public class SessionManager : Manager, IService, ISessionService
	{
		private Type sessionClass = typeof(Session);

		public event EventHandler<SessionChangeEventArgs> SessionChange;

		public Session Session { get; private set; }

		/// <summary>
		/// The class of the sessions created: Session or a class derived from it.
		/// </summary>
		public Type SessionClass
		{
			get
			{
				return this.sessionClass;
			}

			// Rejects null and any type not assignable to Session, so the cast in CreateSession
			// cannot fail because of the type.
			protected set
			{
				if (value == null || !typeof(Session).IsAssignableFrom(value))
				{
					throw new ArgumentException("The session class must derive from Cyrotor.Unity.Session.Session.");
				}

				this.sessionClass = value;
			}
		}

		public override IEnumerator BindServices()
		{
			// Waits for the base bindings before registering this manager as the ISessionService.
			yield return base.BindServices();
			Services.AddService<ISessionService>(this);
		}

		public Session CreateSession()
		{
			this.ReleaseSession();
			// Passing true lets SessionClass supply a non-public parameterless constructor.
			Session session = (Session)Activator.CreateInstance(this.SessionClass, true);
			session.SessionChange += this.Session_SessionChange;
			this.Session = session;
			// Create is raised by the manager itself, after Session is assigned, so handlers
			// already see the new session as current.
			this.OnSessionChange(new SessionChangeEventArgs(SessionChangeAction.Create, session));
			return session;
		}

		public void ReleaseSession()
		{
			Session session = this.Session;
			if (session == null)
			{
				return;
			}

			// Session is cleared before Dispose, so handlers see no current session. The handler
			// is detached only after Dispose, so any event the session raises while being disposed
			// still reaches SessionChange.
			this.Session = null;
			session.Dispose();
			session.SessionChange -= this.Session_SessionChange;
		}

		protected virtual void OnSessionChange(SessionChangeEventArgs e)
		{
			if (this.SessionChange != null)
			{
				this.SessionChange(this, e);
			}
		}

		protected override void Releasing()
		{
			this.ReleaseSession();
			base.Releasing();
		}

		protected virtual void Update()
		{
			if (this.Session != null && !this.Session.IsDisposed)
			{
				this.Session.Update();
			}
		}

		private void Session_SessionChange(object sender, SessionChangeEventArgs e)
		{
			this.OnSessionChange(e);
		}
	}
}
