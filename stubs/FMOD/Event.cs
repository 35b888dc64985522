// Stand-in for the FMOD audio engine (namespace FMOD): an event instance. No sound data is loaded,
// so there is nothing to play: a started event reports itself playing until it is stopped or until
// the event system's next update, when its (empty) sound has run out. It keeps the volume, pause,
// 3D attributes and parameter values set on it.
namespace FMOD
{
	using System.Collections.Generic;

	/// <summary>
	/// An instance of a sound event, fetched from the event system.
	/// </summary>
	public class Event
	{
		private readonly Dictionary<string, EventParameter> parameters = new Dictionary<string, EventParameter>();
		private VECTOR position;
		private VECTOR velocity;
		private VECTOR orientation;
		private float volume = 1f;
		private bool paused;
		private bool playing;
		private bool released;

		private readonly EventSystem eventSystem;

		internal Event(string name, EventSystem eventSystem)
		{
			this.Name = name;
			this.eventSystem = eventSystem;
		}

		internal string Name { get; private set; }

		public RESULT get3DAttributes(ref VECTOR position, ref VECTOR velocity, ref VECTOR orientation)
		{
			if (this.released)
			{
				return RESULT.ERR_INVALID_HANDLE;
			}

			position = this.position;
			velocity = this.velocity;
			orientation = this.orientation;
			return RESULT.OK;
		}

		/// <summary>
		/// Finds the parameter of that name, made the first time it is asked for.
		/// </summary>
		public RESULT getParameter(string name, ref EventParameter parameter)
		{
			if (this.released)
			{
				parameter = null;
				return RESULT.ERR_INVALID_HANDLE;
			}

			if (string.IsNullOrEmpty(name))
			{
				parameter = null;
				return RESULT.ERR_INVALID_PARAM;
			}

			if (!this.parameters.TryGetValue(name, out parameter))
			{
				parameter = new EventParameter(name);
				this.parameters.Add(name, parameter);
			}

			return RESULT.OK;
		}

		public RESULT getPaused(ref bool paused)
		{
			if (this.released)
			{
				return RESULT.ERR_INVALID_HANDLE;
			}

			paused = this.paused;
			return RESULT.OK;
		}

		/// <summary>
		/// READY once fetched, with PLAYING and CHANNELSACTIVE from start to stop, or to the event
		/// system's next update.
		/// </summary>
		public RESULT getState(ref EVENT_STATE state)
		{
			if (this.released)
			{
				state = EVENT_STATE.ERROR;
				return RESULT.ERR_INVALID_HANDLE;
			}

			state = EVENT_STATE.READY;
			if (this.playing)
			{
				state |= EVENT_STATE.PLAYING | EVENT_STATE.CHANNELSACTIVE;
			}

			return RESULT.OK;
		}

		public RESULT getVolume(ref float volume)
		{
			if (this.released)
			{
				return RESULT.ERR_INVALID_HANDLE;
			}

			volume = this.volume;
			return RESULT.OK;
		}

		/// <summary>
		/// Gives the instance back to the event system; the handle is invalid afterwards.
		/// </summary>
		public RESULT release()
		{
			if (this.released)
			{
				return RESULT.ERR_INVALID_HANDLE;
			}

			this.playing = false;
			this.released = true;
			return RESULT.OK;
		}

		public RESULT set3DAttributes(ref VECTOR position, ref VECTOR velocity)
		{
			if (this.released)
			{
				return RESULT.ERR_INVALID_HANDLE;
			}

			this.position = position;
			this.velocity = velocity;
			return RESULT.OK;
		}

		public RESULT set3DAttributes(ref VECTOR position, ref VECTOR velocity, ref VECTOR orientation)
		{
			if (this.released)
			{
				return RESULT.ERR_INVALID_HANDLE;
			}

			this.position = position;
			this.velocity = velocity;
			this.orientation = orientation;
			return RESULT.OK;
		}

		public RESULT setPaused(bool paused)
		{
			if (this.released)
			{
				return RESULT.ERR_INVALID_HANDLE;
			}

			this.paused = paused;
			return RESULT.OK;
		}

		public RESULT setVolume(float volume)
		{
			if (this.released)
			{
				return RESULT.ERR_INVALID_HANDLE;
			}

			this.volume = volume;
			return RESULT.OK;
		}

		public RESULT start()
		{
			if (this.released)
			{
				return RESULT.ERR_INVALID_HANDLE;
			}

			this.playing = true;
			this.eventSystem.OnEventStarted(this);
			return RESULT.OK;
		}

		/// <summary>
		/// Stops the instance; nothing sounds, so stopping at once or letting it fade out is the same.
		/// </summary>
		public RESULT stop(bool immediate)
		{
			if (this.released)
			{
				return RESULT.ERR_INVALID_HANDLE;
			}

			this.playing = false;
			return RESULT.OK;
		}

		/// <summary>
		/// Ends the playing, as the sound has run out.
		/// </summary>
		internal void End()
		{
			this.playing = false;
		}
	}
}
