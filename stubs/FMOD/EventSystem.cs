// Stand-in for the FMOD audio engine (namespace FMOD): the event system, which the game creates
// once, loads its event projects into and fetches event instances from. No sound data exists here:
// a load reads nothing, and every event asked for by name comes back as a silent instance that
// keeps what is set on it; an event started plays until the next update, as it has nothing to
// play. The listener's 3D attributes are kept as set.
namespace FMOD
{
	using System.Collections.Generic;

	/// <summary>
	/// The FMOD event system.
	/// </summary>
	public class EventSystem
	{
		private readonly Dictionary<string, EventCategory> categories = new Dictionary<string, EventCategory>();
		private readonly List<string> loadedProjects = new List<string>();
		private readonly List<Event> playingEvents = new List<Event>();
		private VECTOR listenerPosition;
		private VECTOR listenerVelocity;
		private VECTOR listenerForward;
		private VECTOR listenerUp;
		private string mediaPath = string.Empty;
		private bool initialized;

		internal EventSystem()
		{
		}

		public RESULT get3DListenerAttributes(int listener, ref VECTOR position, ref VECTOR velocity, ref VECTOR forward, ref VECTOR up)
		{
			if (listener != 0)
			{
				return RESULT.ERR_INVALID_PARAM;
			}

			position = this.listenerPosition;
			velocity = this.listenerVelocity;
			forward = this.listenerForward;
			up = this.listenerUp;
			return RESULT.OK;
		}

		/// <summary>
		/// Finds the category of that name; "master" and every other name are kept apart, each made
		/// the first time it is asked for.
		/// </summary>
		public RESULT getCategory(string name, ref EventCategory category)
		{
			if (!this.initialized)
			{
				category = null;
				return RESULT.ERR_UNINITIALIZED;
			}

			if (string.IsNullOrEmpty(name))
			{
				category = null;
				return RESULT.ERR_INVALID_PARAM;
			}

			if (!this.categories.TryGetValue(name, out category))
			{
				category = new EventCategory(name);
				this.categories.Add(name, category);
			}

			return RESULT.OK;
		}

		/// <summary>
		/// Fetches a new instance of the event of that name ("project/group/event").
		/// </summary>
		public RESULT getEvent(string name, EVENT_MODE mode, ref Event fmodEvent)
		{
			if (!this.initialized)
			{
				fmodEvent = null;
				return RESULT.ERR_UNINITIALIZED;
			}

			if (string.IsNullOrEmpty(name))
			{
				fmodEvent = null;
				return RESULT.ERR_INVALID_PARAM;
			}

			fmodEvent = new Event(name, this);
			return RESULT.OK;
		}

		public RESULT getMediaPath(ref string path)
		{
			path = this.mediaPath;
			return RESULT.OK;
		}

		public RESULT init(int maxChannels)
		{
			if (maxChannels <= 0)
			{
				return RESULT.ERR_INVALID_PARAM;
			}

			this.initialized = true;
			return RESULT.OK;
		}

		/// <summary>
		/// Loads an event project file (.fev) found under the media path; nothing is read here.
		/// </summary>
		public RESULT load(string fileName)
		{
			if (!this.initialized)
			{
				return RESULT.ERR_UNINITIALIZED;
			}

			if (string.IsNullOrEmpty(fileName))
			{
				return RESULT.ERR_INVALID_PARAM;
			}

			this.loadedProjects.Add(fileName);
			return RESULT.OK;
		}

		/// <summary>
		/// Releases the categories and the projects, and the system itself.
		/// </summary>
		public RESULT release()
		{
			this.EndPlayingEvents();
			this.categories.Clear();
			this.loadedProjects.Clear();
			this.initialized = false;
			return RESULT.OK;
		}

		public RESULT set3DListenerAttributes(int listener, ref VECTOR position, ref VECTOR velocity, ref VECTOR forward, ref VECTOR up)
		{
			if (listener != 0)
			{
				return RESULT.ERR_INVALID_PARAM;
			}

			this.listenerPosition = position;
			this.listenerVelocity = velocity;
			this.listenerForward = forward;
			this.listenerUp = up;
			return RESULT.OK;
		}

		public RESULT setMediaPath(string path)
		{
			this.mediaPath = path ?? string.Empty;
			return RESULT.OK;
		}

		/// <summary>
		/// Runs the system once a frame: the events started since the last update have played their
		/// empty sound to its end.
		/// </summary>
		public RESULT update()
		{
			if (!this.initialized)
			{
				return RESULT.ERR_UNINITIALIZED;
			}

			this.EndPlayingEvents();
			return RESULT.OK;
		}

		internal void OnEventStarted(Event fmodEvent)
		{
			this.playingEvents.Add(fmodEvent);
		}

		private void EndPlayingEvents()
		{
			for (int index = 0; index < this.playingEvents.Count; index++)
			{
				this.playingEvents[index].End();
			}

			this.playingEvents.Clear();
		}
	}
}
