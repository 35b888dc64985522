namespace Cyrotor.Unity.Audio
{
	using System.Collections;
	using System.Collections.Generic;
	using Cyrotor.Unity.Framework;
	using UnityEngine;

	/// <summary>
	/// The audio service: it starts the audio engine's event system, loads the audio projects
	/// (the .fev files of the streaming assets' Audio folder), plays and stops events by name, and sets the volume of their categories.
	/// The 2D events play once and are released when they have ended.
	/// It plays the layered events of the audio database too (the musics among them, by
	/// priority), and keeps the volume settings in the registry.
	/// </summary>
	public class AudioManager : Manager, IAudioEventService, IAudioLayeredMusicService, IAudioSettingsService, IAudioService
	{
		/// <summary>
		/// The number of channels the audio engine mixes.
		/// </summary>
		public const int MaximumChannels = 64;

		/// <summary>
		/// How fast (in volume a second) a music fades in or out as its priority changes.
		/// </summary>
		public const float MusicFadeSpeed = 1f;

		protected bool fmodSystemInitialized;

		/// <summary>
		/// The layer that holds the volume (0 to 1) of a music.
		/// </summary>
		protected StaticString eventLayerVolumeName = "Volume";

		private static readonly StaticString MasterVolumeRegistryPath = "Settings/Audio/MasterVolume";
		private static readonly StaticString MusicVolumeRegistryPath = "Settings/Audio/MusicVolume";
		private static readonly StaticString AmbianceVolumeRegistryPath = "Settings/Audio/AmbianceVolume";
		private static readonly StaticString SfxVolumeRegistryPath = "Settings/Audio/SfxVolume";

		private readonly List<FMOD.Event> playing2DEvents = new List<FMOD.Event>();
		private readonly List<LayeredEvent> layeredEvents = new List<LayeredEvent>();
		private readonly List<CategoryFade> categoryFades = new List<CategoryFade>();
		private FMOD.EventSystem eventSystem;
		private float masterVolume = 1f;
		private float musicVolume = 1f;
		private float ambianceVolume = 1f;
		private float sfxVolume = 1f;

		public bool IsAudioSettingsServiceAvailable
		{
			get { return this.fmodSystemInitialized; }
		}

		public float MasterVolume
		{
			get { return this.masterVolume; }
			set { this.masterVolume = this.ChangeVolume(AudioManager.MasterVolumeRegistryPath, "master", value); }
		}

		public float MusicVolume
		{
			get { return this.musicVolume; }
			set { this.musicVolume = this.ChangeVolume(AudioManager.MusicVolumeRegistryPath, "music", value); }
		}

		public float AmbianceVolume
		{
			get { return this.ambianceVolume; }
			set { this.ambianceVolume = this.ChangeVolume(AudioManager.AmbianceVolumeRegistryPath, "ambiance", value); }
		}

		public float SfxVolume
		{
			get { return this.sfxVolume; }
			set { this.sfxVolume = this.ChangeVolume(AudioManager.SfxVolumeRegistryPath, "sfx", value); }
		}

		/// <summary>
		/// The name of the ambient reverb preset chosen (the audio engine here has no reverb to
		/// apply it to).
		/// </summary>
		public string AmbientReverbPresetName { get; private set; }

		/// <summary>
		/// The layered events playing (the musics among them).
		/// </summary>
		protected List<LayeredEvent> LayeredEvents
		{
			get { return this.layeredEvents; }
		}

		protected IDatabase<LayeredEventDefinition> LayeredEventDatabase { get; private set; }

		public override IEnumerator BindServices()
		{
			yield return base.BindServices();
			this.fmodSystemInitialized = this.InitializeEventSystem();
			this.LayeredEventDatabase = Databases.GetDatabase<LayeredEventDefinition>(true);
			Registry registry = Cyrotor.Unity.Framework.Application.Registry;
			if (registry != null)
			{
				this.MasterVolume = registry.GetValue<float>(AudioManager.MasterVolumeRegistryPath, 1f);
				this.MusicVolume = registry.GetValue<float>(AudioManager.MusicVolumeRegistryPath, 1f);
				this.AmbianceVolume = registry.GetValue<float>(AudioManager.AmbianceVolumeRegistryPath, 1f);
				this.SfxVolume = registry.GetValue<float>(AudioManager.SfxVolumeRegistryPath, 1f);
			}

			Services.AddService<IAudioSettingsService>(this);
			Services.AddService<IAudioService>(this);
			if (this.fmodSystemInitialized)
			{
				Services.AddService<IAudioEventService>(this);
				Services.AddService<IAudioLayeredMusicService>(this);
			}
		}

		public void Play2DEvent(string eventName)
		{
			FMOD.Event fmodEvent = this.GetEvent(eventName, FMOD.EVENT_MODE.DEFAULT);
			if (fmodEvent != null)
			{
				this.PlayEvent(fmodEvent);
				this.playing2DEvents.Add(fmodEvent);
			}
		}

		public FMOD.Event Get3DEvent(string eventName, FMOD.EVENT_MODE eventMode, FMOD.VECTOR position, FMOD.VECTOR velocity, FMOD.VECTOR orientation)
		{
			FMOD.Event fmodEvent = this.GetEvent(eventName, eventMode);
			if (fmodEvent != null)
			{
				this.Check(fmodEvent.set3DAttributes(ref position, ref velocity, ref orientation), eventName);
			}

			return fmodEvent;
		}

		public FMOD.Event Get3DEvent(string eventName, FMOD.EVENT_MODE eventMode, Vector3 position, Vector3 velocity, Vector3 orientation)
		{
			return this.Get3DEvent(eventName, eventMode, position.ToFmodVector(), velocity.ToFmodVector(), orientation.ToFmodVector());
		}

		public void PlayEvent(FMOD.Event fmodEvent)
		{
			if (fmodEvent != null)
			{
				this.Check(fmodEvent.start(), "start");
			}
		}

		public bool IsEventPlaying(FMOD.Event fmodEvent)
		{
			if (fmodEvent == null)
			{
				return false;
			}

			FMOD.EVENT_STATE state = FMOD.EVENT_STATE.ERROR;
			return fmodEvent.getState(ref state) == FMOD.RESULT.OK && (state & FMOD.EVENT_STATE.PLAYING) != 0;
		}

		public void StopEvent(FMOD.Event fmodEvent, bool immediate, bool release)
		{
			if (fmodEvent == null)
			{
				return;
			}

			this.Check(fmodEvent.stop(immediate), "stop");
			if (release)
			{
				this.Check(fmodEvent.release(), "release");
			}
		}

		/// <summary>
		/// Sets the volume (0 to 1) of the events of a category ("music", "sfx/Weapons", ...).
		/// </summary>
		public void SetCategoryVolume(string categoryName, float volume)
		{
			FMOD.EventCategory category = null;
			if (this.eventSystem != null && this.Check(this.eventSystem.getCategory(categoryName, ref category), categoryName) && category != null)
			{
				this.Check(category.setVolume(Mathf.Clamp01(volume)), categoryName);
			}
		}

		/// <summary>
		/// Moves the volume of a category from its current one to the volume in fadeDuration seconds
		/// (at once if zero or less); a new fade of the category replaces the one under way.
		/// </summary>
		public void SetCategoryVolume(string categoryName, float volume, float fadeDuration)
		{
			this.categoryFades.RemoveAll(fade => fade.CategoryName == categoryName);
			float from = volume;
			FMOD.EventCategory category = null;
			if (this.eventSystem != null && this.Check(this.eventSystem.getCategory(categoryName, ref category), categoryName) && category != null)
			{
				category.getVolume(ref from);
			}

			if (fadeDuration <= 0f)
			{
				this.SetCategoryVolume(categoryName, volume);
				return;
			}

			this.categoryFades.Add(new CategoryFade { CategoryName = categoryName, From = from, To = Mathf.Clamp01(volume), Duration = fadeDuration });
		}

		/// <summary>
		/// Places the listener (the ears of the player) in the world.
		/// </summary>
		public void Set3DListenerAttributes(Vector3 position, Vector3 velocity, Vector3 forward, Vector3 up)
		{
			if (this.eventSystem == null)
			{
				return;
			}

			FMOD.VECTOR fmodPosition = position.ToFmodVector();
			FMOD.VECTOR fmodVelocity = velocity.ToFmodVector();
			FMOD.VECTOR fmodForward = forward.ToFmodVector();
			FMOD.VECTOR fmodUp = up.ToFmodVector();
			this.Check(this.eventSystem.set3DListenerAttributes(0, ref fmodPosition, ref fmodVelocity, ref fmodForward, ref fmodUp), "listener");
		}

		/// <summary>
		/// Plays the layered event under that name (the one playing under it, if any, goes on).
		/// </summary>
		public LayeredEvent PlayLayeredEvent(LayeredEventDefinition definition, StaticString name)
		{
			if (definition == null || StaticString.IsNullOrEmpty(name))
			{
				return null;
			}

			LayeredEvent layeredEvent = this.FindLayeredEvent(name);
			if (layeredEvent == null)
			{
				layeredEvent = new LayeredEvent(this, definition, name);
				this.layeredEvents.Add(layeredEvent);
			}

			layeredEvent.Play();
			return layeredEvent;
		}

		/// <summary>
		/// Plays the music under that name with that priority; it starts silent and fades in
		/// while it has the first priority.
		/// </summary>
		public LayeredEvent PlayLayeredMusic(LayeredMusicDefinition definition, StaticString name, int priority)
		{
			bool playing = this.FindLayeredEvent(name) != null;
			LayeredEvent layeredMusic = this.PlayLayeredEvent(definition, name);
			if (layeredMusic != null)
			{
				if (!playing)
				{
					layeredMusic.SetLayerValue(this.eventLayerVolumeName, 0f);
				}

				layeredMusic.Priority = priority;
			}

			return layeredMusic;
		}

		public LayeredEvent PlayLayeredMusic(StaticString musicDefinitionName, StaticString name, int priority)
		{
			LayeredEventDefinition definition;
			if (this.LayeredEventDatabase == null || !this.LayeredEventDatabase.TryGetValue(musicDefinitionName, out definition) || !(definition is LayeredMusicDefinition))
			{
				Diagnostics.LogWarning("[Audio] There is no layered music named '{0}'.", musicDefinitionName);
				return null;
			}

			return this.PlayLayeredMusic((LayeredMusicDefinition)definition, name, priority);
		}

		public LayeredEvent GetLayeredMusic(StaticString name)
		{
			LayeredEvent layeredEvent = this.FindLayeredEvent(name);
			return (layeredEvent != null && layeredEvent.Definition is LayeredMusicDefinition) ? layeredEvent : null;
		}

		public bool IsMusicPlaying(StaticString name)
		{
			return this.GetLayeredMusic(name) != null;
		}

		public void SetLayeredMusicPriority(LayeredEvent layeredMusic, int priority)
		{
			if (layeredMusic != null)
			{
				layeredMusic.Priority = priority;
			}
		}

		public void InsertEventInLayeredMusic(StaticString name, StaticString eventName, int position, float delay = 1f)
		{
			LayeredEvent layeredMusic = this.GetLayeredMusic(name);
			if (layeredMusic == null)
			{
				Diagnostics.LogWarning("[Audio] No music plays under the name '{0}'.", name);
				return;
			}

			layeredMusic.InsertEvent(eventName, position, delay);
		}

		/// <summary>
		/// Sets a layer of the layered event playing under that name.
		/// </summary>
		public void SetLayerValue(StaticString name, StaticString layerName, float value)
		{
			LayeredEvent layeredEvent = this.FindLayeredEvent(name);
			if (layeredEvent != null)
			{
				layeredEvent.SetLayerValue(layerName, value);
			}
		}

		public void StopLayeredEvent(StaticString name, bool immediate)
		{
			LayeredEvent layeredEvent = this.FindLayeredEvent(name);
			if (layeredEvent != null)
			{
				layeredEvent.Stop(immediate);
				this.layeredEvents.Remove(layeredEvent);
			}
		}

		public void StopMusic(StaticString name)
		{
			if (this.GetLayeredMusic(name) != null)
			{
				this.StopLayeredEvent(name, false);
			}
		}

		public void StopAllMusics()
		{
			for (int index = this.layeredEvents.Count - 1; index >= 0; index--)
			{
				if (this.layeredEvents[index].Definition is LayeredMusicDefinition)
				{
					this.layeredEvents[index].Stop(false);
					this.layeredEvents.RemoveAt(index);
				}
			}
		}

		public void SetAmbientReverb(string presetName)
		{
			this.AmbientReverbPresetName = presetName;
		}

		/// <summary>
		/// A new instance of an audio event for a layered event.
		/// </summary>
		internal FMOD.Event GetLayeredEventInstance(string eventName)
		{
			return this.GetEvent(eventName, FMOD.EVENT_MODE.DEFAULT);
		}

		protected override void Releasing()
		{
			for (int index = 0; index < this.layeredEvents.Count; index++)
			{
				this.layeredEvents[index].Stop(true);
			}

			this.layeredEvents.Clear();
			for (int index = 0; index < this.playing2DEvents.Count; index++)
			{
				this.StopEvent(this.playing2DEvents[index], true, true);
			}

			this.playing2DEvents.Clear();
			if (this.eventSystem != null)
			{
				this.eventSystem.release();
				this.eventSystem = null;
			}

			this.fmodSystemInitialized = false;
			base.Releasing();
		}

		protected virtual void Update()
		{
			if (this.eventSystem == null)
			{
				return;
			}

			this.UpdateLayeredEvents(Time.deltaTime);
			this.UpdateCategoryFades(Time.deltaTime);

			for (int index = this.playing2DEvents.Count - 1; index >= 0; index--)
			{
				FMOD.EVENT_STATE state = FMOD.EVENT_STATE.READY;
				this.playing2DEvents[index].getState(ref state);
				if ((state & FMOD.EVENT_STATE.PLAYING) == 0)
				{
					this.playing2DEvents[index].release();
					this.playing2DEvents.RemoveAt(index);
				}
			}

			this.Check(this.eventSystem.update(), "update");
		}

		protected virtual void LateUpdate()
		{
		}

		/// <summary>
		/// A new instance of the event of that name, or null.
		/// </summary>
		protected FMOD.Event GetEvent(string eventName, FMOD.EVENT_MODE eventMode)
		{
			if (this.eventSystem == null || string.IsNullOrEmpty(eventName))
			{
				return null;
			}

			FMOD.Event fmodEvent = null;
			if (!this.Check(this.eventSystem.getEvent(eventName, eventMode, ref fmodEvent), eventName))
			{
				return null;
			}

			return fmodEvent;
		}

		/// <summary>
		/// The music of the first priority fades in, the others fade out; each layered event moves
		/// on to its next audio event once the one playing has ended.
		/// </summary>
		private void UpdateLayeredEvents(float deltaTime)
		{
			int firstPriority = int.MaxValue;
			bool anyMusic = false;
			for (int index = 0; index < this.layeredEvents.Count; index++)
			{
				if (this.layeredEvents[index].Definition is LayeredMusicDefinition)
				{
					firstPriority = anyMusic ? Mathf.Min(firstPriority, this.layeredEvents[index].Priority) : this.layeredEvents[index].Priority;
					anyMusic = true;
				}
			}

			for (int index = 0; index < this.layeredEvents.Count; index++)
			{
				LayeredEvent layeredEvent = this.layeredEvents[index];
				if (layeredEvent.Definition is LayeredMusicDefinition)
				{
					float target = (layeredEvent.Priority == firstPriority) ? 1f : 0f;
					layeredEvent.SetLayerValue(this.eventLayerVolumeName, Mathf.MoveTowards(layeredEvent.GetLayerValue(this.eventLayerVolumeName), target, AudioManager.MusicFadeSpeed * deltaTime));
				}

				layeredEvent.Update(deltaTime);
			}
		}

		private void UpdateCategoryFades(float deltaTime)
		{
			for (int index = this.categoryFades.Count - 1; index >= 0; index--)
			{
				CategoryFade fade = this.categoryFades[index];
				fade.Elapsed = Mathf.Min(fade.Elapsed + deltaTime, fade.Duration);
				this.SetCategoryVolume(fade.CategoryName, Mathf.Lerp(fade.From, fade.To, fade.Elapsed / fade.Duration));
				if (fade.Elapsed >= fade.Duration)
				{
					this.categoryFades.RemoveAt(index);
				}
			}
		}

		private LayeredEvent FindLayeredEvent(StaticString name)
		{
			return StaticString.IsNullOrEmpty(name) ? null : this.layeredEvents.Find(layeredEvent => layeredEvent.Name == name);
		}

		private float ChangeVolume(StaticString registryPath, string categoryName, float volume)
		{
			volume = Mathf.Clamp01(volume);
			this.SetCategoryVolume(categoryName, volume);
			if (Cyrotor.Unity.Framework.Application.Registry != null)
			{
				Cyrotor.Unity.Framework.Application.Registry.SetValue<float>(registryPath, volume);
			}

			return volume;
		}

		private bool InitializeEventSystem()
		{
			FMOD.EventSystem system = null;
			if (!this.Check(FMOD.Event_Factory.EventSystem_Create(ref system), "create") || system == null || !this.Check(system.init(AudioManager.MaximumChannels), "init"))
			{
				return false;
			}

			this.eventSystem = system;
			string mediaPath = System.IO.Path.Combine(UnityEngine.Application.streamingAssetsPath ?? string.Empty, "Audio");
			this.Check(this.eventSystem.setMediaPath(mediaPath + "/"), "media path");
			if (System.IO.Directory.Exists(mediaPath))
			{
				foreach (string project in System.IO.Directory.GetFiles(mediaPath, "*.fev"))
				{
					this.Check(this.eventSystem.load(System.IO.Path.GetFileName(project)), project);
				}
			}

			return true;
		}

		private bool Check(FMOD.RESULT result, string what)
		{
			if (result != FMOD.RESULT.OK)
			{
				Diagnostics.LogWarning("[Audio] {0}: {1}", what, FMOD.Error.String(result));
				return false;
			}

			return true;
		}

		/// <summary>
		/// A category's volume on its way from one volume to another.
		/// </summary>
		private class CategoryFade
		{
			public string CategoryName;
			public float From;
			public float To;
			public float Duration;
			public float Elapsed;
		}
	}
}
