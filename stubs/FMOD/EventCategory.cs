// Stand-in for the FMOD audio engine (namespace FMOD): a category of events (music, sfx, ...). It
// mixes nothing; it keeps the volume, pause and mute set on it and gives them back.
namespace FMOD
{
	/// <summary>
	/// A named category of events, fetched from the event system.
	/// </summary>
	public class EventCategory
	{
		private float volume = 1f;
		private bool paused;
		private bool mute;

		internal EventCategory(string name)
		{
			this.Name = name;
		}

		internal string Name { get; private set; }

		public RESULT getMute(ref bool mute)
		{
			mute = this.mute;
			return RESULT.OK;
		}

		public RESULT getPaused(ref bool paused)
		{
			paused = this.paused;
			return RESULT.OK;
		}

		public RESULT getVolume(ref float volume)
		{
			volume = this.volume;
			return RESULT.OK;
		}

		public RESULT setMute(bool mute)
		{
			this.mute = mute;
			return RESULT.OK;
		}

		public RESULT setPaused(bool paused)
		{
			this.paused = paused;
			return RESULT.OK;
		}

		public RESULT setVolume(float volume)
		{
			this.volume = volume;
			return RESULT.OK;
		}
	}
}
