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
	/// </summary>
	public class AudioManager : Manager, IAudioEventService
	{
		/// <summary>
		/// The number of channels the audio engine mixes.
		/// </summary>
		public const int MaximumChannels = 64;

		protected bool fmodSystemInitialized;

		private readonly List<FMOD.Event> playing2DEvents = new List<FMOD.Event>();
		private FMOD.EventSystem eventSystem;

		public override IEnumerator BindServices()
		{
			yield return base.BindServices();
			this.fmodSystemInitialized = this.InitializeEventSystem();
			if (this.fmodSystemInitialized)
			{
				Services.AddService<IAudioEventService>(this);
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

		protected override void Releasing()
		{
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
	}
}
