using System;

namespace Cyrotor.Unity.Framework
{
	/// <summary>
	/// Derive from this interface in order to define custom state handling.
	/// </summary>
	/// <remarks>
	/// You have to register any custom behaviour to the <see cref="FiniteStateMachine"/> in order for your state to be executed.
	/// </remarks>
	public abstract class FiniteState
	{
		/// <summary>
		/// Raised through the owning machine on Begun, Ending and Ended transitions.
		/// </summary>
		public event EventHandler<FiniteStateChangeEventArgs> StateChange;

		/// <summary>
		/// Invoked when entering the state.
		/// </summary>
		/// <param name="parameters">Any number of optional parameters.</param>
		/// <remarks>
		/// You MUST call this method in after you've done your processing.
		/// </remarks>
		public virtual void Begin(params object[] parameters)
		{
		}

		/// <summary>
		/// Invoked when leaving the state.
		/// </summary>
		/// <remarks>
		/// You MUST call this method in after you've done your processing.
		/// </remarks>
		public virtual void End(bool abort)
		{
		}

		/// <summary>
		/// Invoked on updates.
		/// </summary>
		public virtual void Run()
		{
		}

		/// <summary>
		/// Invokes the <see cref="StateChange"/> event.
		/// </summary>
		/// <param name="e">Data associated with the event.</param>
		internal void OnStateChange(FiniteStateChangeEventArgs e)
		{
			if (this.StateChange != null)
			{
				this.StateChange(this, e);
			}
		}

		/// <summary>
		/// Empty finalizer; it does no cleanup.
		/// </summary>
		~FiniteState()
		{
		}
	}

	/// <summary>
	/// Event argument for the StateChange event found in <see cref="FiniteStateMachine"/> and <see cref="FiniteState"/>.
	/// </summary>
	public class FiniteStateChangeEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new <see cref="FiniteStateChangeEventArgs"/>.
		/// </summary>
		/// <param name="action">Action to attach to the event.</param>
		/// <param name="state">The <see cref="FiniteState"/>.</param>
		public FiniteStateChangeEventArgs(FiniteStateChangeAction action, FiniteState state)
		{
			// Every change event must refer to a state, because the machine forwards each event to
			// that state.
			Diagnostics.Assert(state != null);

			this.Action = action;
			this.State = state;
		}

		/// <summary>
		/// Gets the <see cref="FiniteStateChangeAction"/> associated.
		/// </summary>
		public FiniteStateChangeAction Action { get; private set; }

		/// <summary>
		/// Gets the <see cref="FiniteState"/> behind the action.
		/// </summary>
		public FiniteState State { get; private set; }
	}
}
