/*
 * Plays FMOD 3D sound events at this GameObject's position and keeps them moving with it. Start
 * waits for an IAudioEventService, sets IsReady and plays the automatic events if allowed; most
 * public calls only warn and return until then. Fire-and-forget events are returned to the caller
 * and kept in a list. Persistent events are tracked by name in a dictionary plus an ordered name
 * list, each with a Playing, Pause or Pending state. Each Update computes position, velocity and
 * forward orientation, pushes them to active events, and restarts persistent events whose channels
 * are no longer active.
 */
#region Using Directives

#endregion

namespace Cyrotor.Unity.Audio
{
	#region Imports

	using System.Collections;
	using System.Collections.Generic;

	using Cyrotor.Unity.Framework;
	using Cyrotor.Extensions;

	using UnityEngine;

	using Behaviour = Cyrotor.Unity.Framework.Behaviour;
	using EVENT_MODE = FMOD.EVENT_MODE;
	using VECTOR = FMOD.VECTOR;

	#endregion

	[Diagnostics.TagAttribute("Audio")]
	public class AudioEmitter : Behaviour
	{
		#region Nested Structure: PersitantEvent

		/// <summary>
		/// Persistant structure.
		/// </summary>
		public struct PersistantEvent
		{
			#region Enum: PersistantEventState

			/// <summary>
			/// Playing means a handle was obtained and started; Pause entries are skipped by
			/// UpdatePersistantEvents; Pending entries have no handle and are retried every frame.
			/// </summary>
			public enum PersistantEventState
			{
				Playing,
				Pause,
				Pending,
			}
			#endregion

			/// <summary>
			/// Is null for every Pause and Pending entry, because each path that sets those states
			/// also stores a null handle.
			/// </summary>
			public FMOD.Event FmodEvent;

			public StaticString Name;

			public PersistantEventState State;

			public PersistantEvent(StaticString name, FMOD.Event fmodEvent, PersistantEventState state)
			{
                this.Name = name;
                this.FmodEvent = fmodEvent;
                this.State = state;
			}
		}
        
		#endregion


		#region Fields
		/// <summary>
		/// Persistent event names started by PlayAutomaticEvents, restarted by OnEnable, paused by
		/// OnDisable and stopped by StopAutomaticEvents.
		/// </summary>
		public string[] AutomaticPersistentEvents;
       
        /// <summary>
        /// Scratch list reused every frame: UpdatePersistantEvents collects its changed entry
        /// copies here and writes them back to the dictionary after its loop.
        /// </summary>
        private readonly List<PersistantEvent> persistantEventChanges = new List<PersistantEvent>();
        /// <summary>
        /// Kept in step with persistentEventNames: every add and remove in the shown code touches
        /// both, while pausing only replaces the dictionary value.
        /// </summary>
        private readonly Dictionary<StaticString, PersistantEvent> persistentEventsByName = new Dictionary<StaticString, PersistantEvent>();
        /// <summary>
        /// Gives the per-frame loop an ordered list of names to walk; each name appears once
        /// because it is only added when the dictionary lacks the key.
        /// </summary>
        private readonly List<StaticString> persistentEventNames = new List<StaticString>();
		/// <summary>
		/// Fire-and-forget events played only when PlayAutomaticEvents runs with
		/// onlyPersistantEvent false, which in the shown code is at Start, not on re-enable.
		/// </summary>
		public string[] AutomaticEvents;
		protected IAudioEventService eventService;
		/// <summary>
		/// Derived classes can set this to false so Start makes the emitter ready without playing
		/// any automatic event.
		/// </summary>
		protected bool playAutomaticEventsAtStart = true;
		private const EVENT_MODE EventMode = EVENT_MODE.NONBLOCKING;
		/// <summary>
		/// Handles returned by PlayEvent. SetEventParameter and StopEvent reject any handle not in
		/// this list, and UpdateNormalEvents drops errored or starving ones.
		/// </summary>
		private readonly List<FMOD.Event> fmodEvents = new List<FMOD.Event>();
		/// <summary>
		/// Transform position at the end of the previous Update, used to derive Velocity.
		/// </summary>
		private Vector3 lastPosition;
		private Transform parentTransform;

		#endregion

		#region Properties

		/// <summary>
		/// Set to true once in Start after the event service is found; nothing shown sets it back.
		/// </summary>
		public bool IsReady { get; private set; }

		public Vector3 Orientation { get; private set; }

		public Vector3 Position { get; private set; }

		public Vector3 Velocity { get; private set; }

		#endregion

		#region Constructors

		protected AudioEmitter()
		{
			this.Orientation = Vector3.zero;
			this.Velocity = Vector3.zero;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Waits at most nine frames: the pre-decrement takes the counter from 10 to 9, 8, down to
		/// 0, yielding while it stays above zero. It then plays anyway, and PlayEvent warns and
		/// returns null if the emitter is still not ready.
		/// </summary>
		private IEnumerator PlayEventWhenReady(string eventName)
		{
			var counter = 10;
			while (!this.IsReady && (--counter > 0))
				yield return null;

			PlayEvent(eventName);
		}

        /// <summary>
        /// Pause a persistant event.
        /// </summary>
        /// <param name="eventName">The name of the event to pause.</param>
        /// <param name="immediate">If immediate is false, sounds will finish playing before stopping, if true it will be immediate.</param>
        public void PausePersistentEvent(StaticString eventName, bool immediate = true)
        {
            // Unknown or empty names are ignored without a warning.
            if (StaticString.IsNullOrEmpty(eventName))
                return;

            if (this.IsReady == false)
            {
                Diagnostics.LogWarning("Can't pause persistant event '{0}' because the audio emitter is not ready yet.", eventName);
                return;
            }

            Diagnostics.Assert(this.persistentEventsByName != null);

            if (this.persistentEventsByName.ContainsKey(eventName) == false)
                return;

            // Stops the current handle through the service, then stores the entry with state Pause
            // and no handle. The name stays in persistentEventNames, so UpdatePersistantEvents
            // still visits it but skips it, and PlayPersistantEvent can later load it again.
            if (this.persistentEventsByName[eventName].FmodEvent != null)
            {
                this.eventService.StopEvent(this.persistentEventsByName[eventName].FmodEvent, true, true);
            }

            this.persistentEventsByName[eventName] = new PersistantEvent(this.persistentEventsByName[eventName].Name, null, PersistantEvent.PersistantEventState.Pause);
        }

		/// <summary>
		/// Play a persistant event.
		/// </summary>
		/// <param name="eventName">The name of the event to play.</param>
		/// <param name="parameters">List of parameters in format ("persistantEventName1", parameterValue1, "persistantEventName2", ...)</param>
		/// <example>PlayPersistantEvent("Event:/Voice/HRV0020Attack", "_Sword", 5, "_Bow", 5)</example>
		public FMOD.Event PlayPersistantEvent(StaticString eventName, params object[] parameters)
		{
			if (this.IsReady == false)
			{
				Diagnostics.LogWarning("Audio emitter can't play persistant event '{0}' because it is not ready yet.", eventName);
				return null;
			}

			if (StaticString.IsNullOrEmpty(eventName))
			{
				Diagnostics.LogWarning("Audio emitter received a null or empty event name.");
				return null;
			}

			// An event already Playing returns its existing handle without loading a second copy
			// or applying the new parameters.
			if (this.persistentEventsByName.ContainsKey(eventName))
			{
				if (this.persistentEventsByName[eventName].State == PersistantEvent.PersistantEventState.Playing)
				{
					return this.persistentEventsByName[eventName].FmodEvent;
				}
			}

			// LoadEvent returns null when the event is not found, reports an error or is not yet
			// READY.
			FMOD.Event fmodEvent = LoadEvent(eventName);
            if (fmodEvent == null)
            {
                Diagnostics.Assert(this.persistentEventsByName != null);
                Diagnostics.Assert(this.persistentEventNames != null);

                // On failure the entry becomes Pending with no handle, replacing a paused entry or
                // registering the name once, so UpdatePersistantEvents keeps retrying it every
                // frame; the caller still gets null.
                if (this.persistentEventsByName.ContainsKey(eventName))
                {
                    this.persistentEventsByName[eventName] = new PersistantEvent(eventName, fmodEvent, PersistantEvent.PersistantEventState.Pending);
                }
                else
                {
                    this.persistentEventNames.Add(eventName);
                    this.persistentEventsByName.Add(eventName, new PersistantEvent(eventName, fmodEvent, PersistantEvent.PersistantEventState.Pending));
                }

                return null;
            }

            Diagnostics.Assert(this.persistentEventsByName != null);
            Diagnostics.Assert(this.persistentEventNames != null);

            // On success the entry is stored as Playing before parameters are applied, because
            // SetPersistentEventParameter only accepts a name whose entry holds a non-null handle.
            if (this.persistentEventsByName.ContainsKey(eventName))
            {
                this.persistentEventsByName[eventName] = new PersistantEvent(eventName, fmodEvent, PersistantEvent.PersistantEventState.Playing);
            }
            else
            {
                this.persistentEventNames.Add(eventName);
                this.persistentEventsByName.Add(eventName, new PersistantEvent(eventName, fmodEvent, PersistantEvent.PersistantEventState.Playing));
            }
            
			// Set initial values on persistant events.
			if (parameters != null)
			{
				// Parameters come in name/value pairs read at index and index + 1, so the array
				// length must be even. For ("_Sword", 5f, "_Bow", 5f) the loop runs twice and sets
				// _Sword and _Bow to 5.
				Diagnostics.Assert(parameters.Length % 2 == 0, "Invalid argument format: Play(eventName, mode, parmeterName1, parameterValue1, ...");
				for (int index = 0; index < parameters.Length; index += 2)
				{
					var parameterName = parameters[index] as string;
					// The unboxing cast needs a boxed float such as 5f; a boxed int cannot be
					// unboxed to float and throws InvalidCastException.
					var parameterValue = (float)parameters[index + 1];
					SetPersistentEventParameter(eventName, parameterName, parameterValue);
				}
			}

			// Parameters are set before the event is started.
			eventService.PlayEvent(fmodEvent);

			return fmodEvent;
		}

		/// <summary>
		/// Set the value of persistant event parameter.
		/// </summary>
		/// <param name="eventName">The name of the event to modify.</param>
		/// <param name="parameterName">The name of the parameter.</param>
		/// <param name="value">The new value.</param>
		public void SetPersistentEventParameter(StaticString eventName, StaticString parameterName, float value)
		{
			// Only a Playing entry passes the checks below, since Pause and Pending entries always
			// hold a null handle.
			if (StaticString.IsNullOrEmpty(eventName) || StaticString.IsNullOrEmpty(parameterName))
				return;

			if (this.IsReady == false)
			{
				Diagnostics.LogWarning("Can't set parameter '{0}' on persistant event '{1}' because the audio emitter is not ready yet.", parameterName, eventName);
				return;
			}

			Diagnostics.Assert(persistentEventsByName != null);
			if (persistentEventsByName.ContainsKey(eventName) == false || persistentEventsByName[eventName].FmodEvent == null)
			{
				Diagnostics.LogWarning("Can't set parameter '{0}' on persistant event '{1}' because the event is not loaded.", parameterName, eventName);
				return;
			}

			FMOD.EventParameter fmodEventParameter = null;
			// The parameter stays null and only a warning is logged when the event has no
			// parameter of that name.
			persistentEventsByName[eventName].FmodEvent.getParameter(parameterName, ref fmodEventParameter);

			if (fmodEventParameter != null)
			{
				fmodEventParameter.setValue(value);
			}
			else
			{
				Diagnostics.LogWarning("Can't set parameter '{0}' on persistant event '{1}' at '{2}'.", parameterName, eventName, value);
			}
		}

        /// <summary>
        /// Stops all persistant events that match the given name.
        /// </summary>
        /// <param name="eventName">The path and name of the event</param>
        /// <param name="immediate">If immediate is false, sounds will finish playing before stopping, if true it will be immediate.</param>
        /// <example>StopPersistentEvent("Event:/Voice/HRV0020Attack")</example>
        public void StopPersistentEvent(StaticString eventName, bool immediate = true)
        {
            // Unlike pausing, stopping removes the name from both collections, so the per-frame
            // loop stops tracking it and a later play starts a fresh entry.
            if (StaticString.IsNullOrEmpty(eventName))
                return;

            if (this.IsReady == false)
            {
                Diagnostics.LogWarning("Can't stop persistant event '{0}' because the audio emitter is not ready yet.", eventName);
                return;
            }

            if (!persistentEventsByName.ContainsKey(eventName))
                return;

            FMOD.Event fmodEvent = persistentEventsByName[eventName].FmodEvent;
            if (fmodEvent != null)
            {
                eventService.StopEvent(fmodEvent, immediate, false);
            }

            Diagnostics.Assert(persistentEventNames != null);
            persistentEventNames.Remove(eventName);
            persistentEventsByName.Remove(eventName);
        }

		/// <summary>
		/// Runs every frame after UpdateNormalEvents. An entry whose handle is Playing and has
		/// active channels only gets new 3D attributes. A Pending entry, or one whose sound has
		/// ended or whose handle is invalid, gets a new event at the current attributes and is
		/// played again, so persistent events restart when they finish.
		/// </summary>
		private void UpdatePersistantEvents()
		{
			var position = this.Position.ToFmodVector();
			var velocity = this.Velocity.ToFmodVector();
			var orientation = this.Orientation.ToFmodVector();

			Diagnostics.Assert(this.persistantEventChanges != null);
			this.persistantEventChanges.Clear();

			Diagnostics.Assert(this.persistentEventsByName != null);
			Diagnostics.Assert(this.persistentEventNames != null);
			for (int index = 0; index < this.persistentEventNames.Count; index++)
			{
				StaticString eventName = this.persistentEventNames[index];
				Diagnostics.Assert(StaticString.IsNullOrEmpty(eventName) == false);

				PersistantEvent persistentEvent = this.persistentEventsByName[eventName];
				// Paused entries keep their null handle and are never restarted here.
				if (persistentEvent.State == PersistantEvent.PersistantEventState.Pause)
					continue;

				bool isEventAlreadyPlayed = false;
				if (persistentEvent.State == PersistantEvent.PersistantEventState.Playing && persistentEvent.FmodEvent != null)
				{
					FMOD.EVENT_STATE fmodEventState = FMOD.EVENT_STATE.ERROR;
					FMOD.RESULT result = persistentEvent.FmodEvent.getState(ref fmodEventState);
					if (result == FMOD.RESULT.OK)
					{
						if ((fmodEventState & FMOD.EVENT_STATE.CHANNELSACTIVE) != 0)
						{
							isEventAlreadyPlayed = true;
						}
					}
					else
                    {
                        // An invalid handle counts as a finished event and falls through to
                        // re-creation; any other FMOD error is logged and the entry is left
                        // untouched until the next frame.
                        if (result != FMOD.RESULT.ERR_INVALID_HANDLE)
                        {
                            Diagnostics.LogWarning("Fmod error reported: {0} - {1}.", result, FMOD.Error.String(result));
                            continue;
                        }
					}
				}

				if (isEventAlreadyPlayed)
				{
					// Set attributes always.
                    persistentEvent.FmodEvent.set3DAttributes(ref position, ref velocity, ref orientation);
				}
				else
				{
					Diagnostics.Assert(eventService != null);
					// This only changes the local copy; the entry reaches the dictionary through
					// persistantEventChanges.
					persistentEvent.FmodEvent = this.eventService.Get3DEvent(eventName, EventMode, position, velocity, orientation);

					if (persistentEvent.FmodEvent != null)
					{
                        persistentEvent.State = PersistantEvent.PersistantEventState.Playing;
						this.persistantEventChanges.Add(persistentEvent);
						this.eventService.PlayEvent(persistentEvent.FmodEvent);
					}
					else if (persistentEvent.State == PersistantEvent.PersistantEventState.Playing)
					{
						// If the last play wasn't successful we can retry.
						persistentEvent.State = PersistantEvent.PersistantEventState.Pending;
						this.persistantEventChanges.Add(persistentEvent);
					}
				}
			}

			// Writes every changed copy back by name after the loop, so the dictionary reflects
			// this frame's new handles and states.
			for (int changeIndex = 0; changeIndex < this.persistantEventChanges.Count; changeIndex++)
			{
				Diagnostics.Assert(StaticString.IsNullOrEmpty(this.persistantEventChanges[changeIndex].Name) == false);
				this.persistentEventsByName[this.persistantEventChanges[changeIndex].Name] = this.persistantEventChanges[changeIndex];
			}
		}

		/// <summary>
		/// Dispose(false) does nothing, because only the disposing branch stops the automatic
		/// events.
		/// </summary>
		~AudioEmitter()
		{
			this.Dispose(false);
			System.GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Play an event.
		/// </summary>
		/// <param name="eventName">The name of the event to play.</param>
		/// <param name="parameters">List of parameters in format ("parameterName1", parameterValue1, "parameterName2", ...)</param>
		public FMOD.Event PlayEvent(StaticString eventName, params object[] parameters)
		{
			if (this.IsReady == false)
			{
				Diagnostics.LogWarning("Audio source can't play event <{0}> because it is not ready yet.", eventName);
				return null;
			}

			if (StaticString.IsNullOrEmpty(eventName))
			{
				Diagnostics.LogWarning("Audio source received a null or empty event name.");
				return null;
			}

			FMOD.Event fmodEvent = this.LoadEvent(eventName);
			if (fmodEvent == null)
				return null;

			// Set initial values on persistant events.
			if (parameters != null)
			{
				Diagnostics.Assert(parameters.Length % 2 == 0, "Invalid argument format : Play( EventName, Mode, ParmeterName1, ParameterValue1, ...");
				for (int index = 0; index < parameters.Length; index += 2)
				{
					// Names must be strings and values boxed floats, for the same unboxing reason
					// as in PlayPersistantEvent.
					Diagnostics.Assert(parameters[index] is string);
					Diagnostics.Assert(parameters[index + 1] is float);
					var parameterName = parameters[index] as string;
					var parameterValue = (float)parameters[index + 1];
					this.SetEventParameter(fmodEvent, parameterName, parameterValue);
				}
			}

			Diagnostics.Assert(this.eventService != null && this.fmodEvents != null);

			this.eventService.PlayEvent(fmodEvent);
			this.fmodEvents.Add(fmodEvent);

			return fmodEvent;
		}

		/// <summary>
		/// Set the value of event parameter.
		/// </summary>
		/// <param name="fmodEvent">The event to modify.</param>
		/// <param name="parameterName">The name of the parameter.</param>
		/// <param name="value">The new value.</param>
		public void SetEventParameter(FMOD.Event fmodEvent, StaticString parameterName, float value)
		{
			if (this.IsReady == false)
			{
				Diagnostics.LogWarning("Can't set parameter <" + parameterName + "> because audiosource is not ready yet.");
				return;
			}

			// Only handles still in fmodEvents are accepted, so a handle dropped by
			// UpdateNormalEvents or StopEvent only draws a warning here.
			if (fmodEvent == null || !this.fmodEvents.Contains(fmodEvent))
			{
				Diagnostics.LogWarning("Can't set parameter <" + parameterName + "> because event is not loaded.");
				return;
			}

			FMOD.EventParameter fmodEventParameter = null;
			fmodEvent.getParameter(parameterName, ref fmodEventParameter);

			if (fmodEventParameter != null)
			{
				Diagnostics.Log("Set parameter <" + parameterName + "> to " + value + ".");
				fmodEventParameter.setValue(value);
			}
			else
			{
				Diagnostics.LogWarning("Can't set parameter <" + parameterName + "> to " + value + ".");
			}
		}

		/// <summary>
		/// Stops an event played by this emitter.
		/// </summary>
		/// <param name="fmodEvent">The event to stop.</param>
		/// <param name="immediate">If immediate is false, sounds will finish playing before stopping, if true it will be immediate.</param>
		public void StopEvent(FMOD.Event fmodEvent, bool immediate = true)
		{
			if (this.IsReady == false)
			{
				Diagnostics.LogWarning("Can't stop event because audiosource is not ready yet.");
				return;
			}

			if (fmodEvent == null || !this.fmodEvents.Contains(fmodEvent))
			{
				Diagnostics.LogWarning("Can't stop event because it is not loaded.");
				return;
			}

			// Removing the handle makes later SetEventParameter or StopEvent calls with it warn
			// instead of reaching FMOD.
			this.eventService.StopEvent(fmodEvent, immediate, false);
			this.fmodEvents.Remove(fmodEvent);
		}

		public override string ToString()
		{
			// Falls back to the type name when there is no GameObject or it has an empty name.
			if ((this.gameObject == null) || string.IsNullOrEmpty(this.gameObject.name))
				return this.GetType().ToString();
            return this.gameObject.name;
		}

		protected FMOD.Event LoadEvent(StaticString eventName)
		{
			if (eventName == StaticString.Empty)
				return null;

			if (this.IsReady == false)
			{
				Diagnostics.LogWarning("Can't load event <{0}> because audiosource is not ready yet.", eventName);
				return null;
			}

			// The event is created at the emitter's current Position, Velocity and Orientation, so
			// it starts where the object is.
			FMOD.Event fmodEvent = this.eventService.Get3DEvent(eventName, EventMode, this.Position, this.Velocity, this.Orientation);

			if (fmodEvent == null)
				return null;	// Event not found.

			FMOD.EVENT_STATE fmodEventState = FMOD.EVENT_STATE.ERROR;
			fmodEvent.getState(ref fmodEventState);

            // ERROR is tested before READY, so a state carrying both flags is rejected.
            if ((fmodEventState & FMOD.EVENT_STATE.ERROR) != 0)
            {
				Diagnostics.LogWarning("Fmod event <{0}> can't be loaded.", eventName);
				return null;
			}

			// Event is loaded.
			if ((fmodEventState & FMOD.EVENT_STATE.READY) != 0)
			{
				return fmodEvent;
			}

			Diagnostics.LogWarning("Fmod event <{0}> is not ready to play.", eventName);
			return null;
		}

		protected virtual void OnDisable()
		{
			// Pauses only the automatic persistent events; fire-and-forget events keep playing.
			if (this.IsReady == false)
				return;

			PauseAutomaticEvents();
		}

		protected virtual void OnEnable()
		{
			// Unity calls OnEnable before Start on first activation, so IsReady is still false
			// then and Start makes the first play; later re-enables restart only the persistent
			// events.
			if (this.IsReady == false)
				return;

			PlayAutomaticEvents(true);
		}

		/// <summary>
		/// Persistent events play first. Because PlayPersistantEvent returns the existing handle
		/// for a Playing name, calling this again does not duplicate running persistent events.
		/// </summary>
		protected void PlayAutomaticEvents(bool onlyPersistantEvent = false)
		{
			if (this.IsReady == false)
				return;

			if (this.AutomaticPersistentEvents != null)
			{
				for (int index = 0; index < this.AutomaticPersistentEvents.Length; ++index)
				{
					string persistantEventName = this.AutomaticPersistentEvents[index];
					this.PlayPersistantEvent(persistantEventName);
				}
			}

			if (onlyPersistantEvent) return;

			if (this.AutomaticEvents != null)
			{
				for (int index = 0; index < this.AutomaticEvents.Length; ++index)
				{
					string eventName = this.AutomaticEvents[index];
					this.PlayEvent(eventName);
				}
			}
		}

		protected override IEnumerator Start()
		{
			yield return this.StartCoroutine(base.Start());

			// The base Start coroutine finishes first. Setting lastPosition and Position to the
			// same point means the first Update's velocity measures only movement since Start.
			this.parentTransform = this.transform;

			this.lastPosition = this.Position = this.parentTransform.position;

			this.eventService = Services.GetService<IAudioEventService>();
			// Polls every 0.1 seconds until the service is registered, and only then marks the
			// emitter ready.
			while (this.eventService == null)
			{
				yield return new WaitForSeconds(0.1f);
				this.eventService = Services.GetService<IAudioEventService>();
			}

			this.IsReady = true;

			if (this.playAutomaticEventsAtStart)
			{
				this.PlayAutomaticEvents(false);
			}
		}

		/// <summary>
		/// Reached from Dispose(true); passes immediate as false and touches only the automatic
		/// persistent events.
		/// </summary>
		protected void StopAutomaticEvents()
		{
			if (this.IsReady == false)
				return;

			if (this.AutomaticPersistentEvents != null)
			{
				for (int index = 0; index < this.AutomaticPersistentEvents.Length; ++index)
				{
					string persistantEventName = this.AutomaticPersistentEvents[index];
					this.StopPersistentEvent(persistantEventName, false);
				}
			}
		}

		/// <summary>
		/// Pauses each automatic persistent event so OnEnable can play it again through
		/// PlayPersistantEvent.
		/// </summary>
		protected void PauseAutomaticEvents()
		{
			if (this.IsReady == false)
				return;

			if (this.AutomaticPersistentEvents != null)
			{
				for (int index = 0; index < this.AutomaticPersistentEvents.Length; ++index)
				{
					string persistantEventName = this.AutomaticPersistentEvents[index];
					this.PausePersistentEvent(persistantEventName, false);
				}
			}
		}

		protected virtual void Update()
		{
			if (this.IsReady == false)
				return;

			Diagnostics.Assert(this.parentTransform != null);

			this.Position = this.parentTransform.position;
			// Velocity is the distance moved since the last frame divided by the frame time, so
			// 0.5 units in 0.02 s gives 10 units/s. A zero deltaTime gives a zero
			// velocity.
			this.Velocity = Time.deltaTime > 0f ? (this.Position - this.lastPosition) / Time.deltaTime : Vector3.zero;
			// The order matters: the 3D attributes are computed first, both update passes use
			// them, and the position is saved afterwards for the next frame's velocity.
			this.Orientation = this.parentTransform.forward;
			
			this.UpdateNormalEvents();
			this.UpdatePersistantEvents();

			Diagnostics.Assert(this.parentTransform != null);
			this.lastPosition = this.parentTransform.position;
		}

		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.StopAutomaticEvents();
			}
		}

		/// <summary>
		/// Walks the list backwards so that removing the current handle does not shift an entry
		/// that has not been visited yet. An active event gets new attributes, without orientation
		/// when Orientation is zero. An errored or starving event is removed, and any other state
		/// leaves it in the list.
		/// </summary>
		private void UpdateNormalEvents()
		{
			var position = this.Position.ToFmodVector();
			var velocity = this.Velocity.ToFmodVector();
			var orientation = this.Orientation.ToFmodVector();

			Diagnostics.Assert(this.fmodEvents != null);
			for (int index = this.fmodEvents.Count - 1; index >= 0; index--)
			{
				FMOD.Event fmodEvent = this.fmodEvents[index];
				if (fmodEvent == null)
					continue;

				FMOD.EVENT_STATE fmodEventState = FMOD.EVENT_STATE.ERROR;
				fmodEvent.getState(ref fmodEventState);

				if ((fmodEventState & FMOD.EVENT_STATE.CHANNELSACTIVE) != 0)
				{
					// The event is active, update it.
					if (this.Orientation == Vector3.zero)
					{
                        fmodEvent.set3DAttributes(ref position, ref velocity);
					}
					else
					{
                        fmodEvent.set3DAttributes(ref position, ref velocity, ref orientation);
					}
				}
				else if ((fmodEventState & FMOD.EVENT_STATE.ERROR) != 0)
				{
					this.fmodEvents.Remove(fmodEvent);
				}
				else if ((fmodEventState & FMOD.EVENT_STATE.STARVING) != 0)
				{
					Diagnostics.LogWarning("Event is starving, maybe there is too much events played.");
					this.fmodEvents.Remove(fmodEvent);
				}
			}
		}
        #endregion
    }
}
