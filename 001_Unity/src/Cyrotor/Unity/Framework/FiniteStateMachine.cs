using System;
using System.Collections.Generic;

namespace Cyrotor.Unity.Framework
{
	/// <summary>
	/// Represents a uni-ticker finite state machine that is used to control the current state of an Cyrotor based application.
	/// </summary>
	public class FiniteStateMachine
	{
		/// <summary>
		/// Store our states.
		/// </summary>
		/// <remarks>
		/// This dictionary is created by the constructor and emptied by the <see cref="Clear"/> method.
		/// </remarks>
		private Dictionary<Type, FiniteState> states;

		/// <summary>
		/// A type of state that is about to be set when the machine updates itself.
		/// </summary>
		private Type pendingStateType;

		/// <summary>
		/// Optional parameters that is passed to the next state when it begins.
		/// </summary>
		private object[] pendingStateParameters;

		/// <summary>
		/// Occurs when one of the state has begun or ended.
		/// </summary>
		public event EventHandler<FiniteStateChangeEventArgs> StateChange;

		/// <summary>
		/// Creates a new <see cref="FiniteStateMachine"/>.
		/// </summary>
		public FiniteStateMachine()
		{
			// Keyed by exact state type; at most one instance per type.
			this.states = new Dictionary<Type, FiniteState>();
		}

		/// <summary>
		/// Gets the currently executing state.
		/// </summary>
		public FiniteState CurrentState { get; private set; }

		/// <summary>
		/// Gets the type of the state that is named as the initial state.
		/// </summary>
		public Type InitialStateType { get; private set; }

		/// <summary>
		/// Aborts execution.
		/// </summary>
		/// <remarks>
		/// Note that this will leave your application in a non-valid state. Use this when shutting down.
		/// </remarks>
		public void Abort()
		{
			// Ends with abort=true and raises no StateChange events, unlike a normal transition.
			if (this.CurrentState != null)
			{
				this.CurrentState.End(true);
				this.CurrentState = null;
			}
		}

		/// <summary>
		/// Clears all registered states from this instance.
		/// </summary>
		/// <remarks>
		/// You must register new states after calling this method.
		/// </remarks>
		public void Clear()
		{
			this.Abort();
			this.states.Clear();
		}

		/// <summary>
		/// Gets the specified type of state.
		/// </summary>
		/// <param name="stateType">The type of the state to get.</param>
		/// <returns>Returns the state of the specified type.</returns>
		public FiniteState FindState(Type stateType)
		{
			FiniteState state;
			if (this.states.TryGetValue(stateType, out state))
			{
				return state;
			}

			return null;
		}

		/// <summary>
		/// Gets the specified type of state.
		/// </summary>
		/// <typeparam name="T">The type of state to find.</typeparam>
		/// <returns>Returns the state of the specified type.</returns>
		public T GetState<T>() where T : FiniteState
		{
			// Linear scan with an "is" test, so it can return a subclass instance. The order in
			// which a match is found is not defined.
			foreach (FiniteState state in this.states.Values)
			{
				if (state is T)
				{
					return (T)state;
				}
			}

			return null;
		}

		/// <summary>
		/// Registers a new state.
		/// </summary>
		/// <param name="state">The state whose type will act as key.</param>
		public void RegisterState(FiniteState state)
		{
			this.RegisterState(state.GetType(), state);
		}

		/// <summary>
		/// Registers a new state as the default state.
		/// </summary>
		/// <param name="state">The state whose type will act as key.</param>
		public void RegisterInitialState(FiniteState state)
		{
			this.RegisterInitialState(state.GetType(), state);
		}

		/// <summary>
		/// Sets a new state.
		/// </summary>
		/// <param name="type">Type of the state to use as key.</param>
		/// <param name="state">The new state to set.</param>
		/// <remarks>
		/// This method will log an error if a state is already registered with the specified state type.
		/// Pass a null state to remove an existing state before overriding it.
		/// </remarks>
		public void RegisterState(Type type, FiniteState state)
		{
			Diagnostics.Assert(type != null, "Invalid null type parameter.");

			// A null state removes the entry, which is the only way to replace an existing state.
			if (state == null)
			{
				this.states.Remove(type);
			}
			else if (!this.states.ContainsKey(type))
			{
				this.states.Add(type, state);
			}
			else
			{
				Diagnostics.LogError("The finite state machine already has a record for state of type '{0}'.", type);
			}
		}

		/// <summary>
		/// Registers a new initial state.
		/// </summary>
		public void RegisterInitialState(Type type, FiniteState state)
		{
			Diagnostics.Assert(type != null, "Invalid null type parameter.");
			
			// A null state removes the type but leaves InitialStateType unchanged. An already
			// registered type is ignored silently here, and the initial type is not changed.
			if (state == null)
			{
				this.RegisterState(type, state);
			}
			else if (!this.states.ContainsKey(type))
			{
				this.RegisterState(type, state);
				this.InitialStateType = type;
			}
		}

		/// <summary>
		/// Posts a new state to set when the machine updates itself.
		/// </summary>
		/// <param name="type">Type of the state to be set.</param>
		/// <param name="parameters">Custom parameters that will be passed to the next state when it begin. Those parameters will always be passed, even when the new state is the same as the current state.</param>
		public void PostStateChange(Type type, params object[] parameters)
		{
			// Only the last post before Update takes effect; earlier pending types and parameters
			// are overwritten.
			this.pendingStateType = type;
			this.pendingStateParameters = parameters;
		}

		/// <summary>
		/// Updates the state machine.
		/// </summary>
		public void Update()
		{
			// Loops so that ending the current state and beginning the pending one happen in the
			// same Update. A state posted during Begin is also entered at once. Run is called only
			// when nothing is pending.
			while (true)
			{
				if (this.CurrentState != null)
				{
					// Posting the current state's own type still ends it and begins it again with
					// the new parameters.
					if (this.pendingStateType != null)
					{
						this.OnStateChange(new FiniteStateChangeEventArgs(FiniteStateChangeAction.Ending, this.CurrentState));
						this.CurrentState.End(false);
						this.OnStateChange(new FiniteStateChangeEventArgs(FiniteStateChangeAction.Ended, this.CurrentState));
						this.CurrentState = null;
					}
					else
					{
						this.CurrentState.Run();
						return;
					}
				}
				else if (this.pendingStateType != null)
				{
					Type type = this.pendingStateType;
					// Pending values are cleared before Begin, so Begin may post another change
					// without it being lost.
					this.pendingStateType = null;

					object[] parameters = this.pendingStateParameters;
					this.pendingStateParameters = null;

					FiniteState nextState = null;
					if (this.states.TryGetValue(type, out nextState))
					{
						this.CurrentState = nextState;
						this.CurrentState.Begin(parameters);
						this.OnStateChange(new FiniteStateChangeEventArgs(FiniteStateChangeAction.Begun, this.CurrentState));
					}
					else
					{
						// An unregistered type leaves no current state, and later Updates do
						// nothing until another post.
						Diagnostics.LogError("Trying to change to unregistered state of type '{0}'", type);
					}
				}
				else
				{
					return;
				}
			}
		}

		/// <summary>
		/// Invokes the <see cref="StateChange"/> event.
		/// </summary>
		/// <param name="e">Data associated with the event.</param>
		private void OnStateChange(FiniteStateChangeEventArgs e)
		{
			// The state's own subscribers are notified before the machine's subscribers.
			e.State.OnStateChange(e);
			if (this.StateChange != null)
			{
				this.StateChange(this, e);
			}
		}
	}
}
