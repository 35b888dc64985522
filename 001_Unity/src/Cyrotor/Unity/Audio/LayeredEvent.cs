namespace Cyrotor.Unity.Audio
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// A layered event playing: it plays its themes one after the other (the events inserted
	/// first, in their order, each after its delay), and sets its layers on the audio event
	/// playing. Once keyed off, it plays out what is playing and the events inserted, and loops
	/// no more.
	/// </summary>
	public class LayeredEvent
	{
		private readonly AudioManager audioManager;
		private readonly List<StaticString> themes = new List<StaticString>();
		private readonly List<KeyValuePair<StaticString, float>> insertedEvents = new List<KeyValuePair<StaticString, float>>();
		private readonly Dictionary<StaticString, float> layerValues = new Dictionary<StaticString, float>();
		private FMOD.Event fmodEvent;
		private int nextThemeIndex;
		private float waitTime;

		public LayeredEvent(AudioManager audioManager, LayeredEventDefinition definition, StaticString name)
		{
			if (audioManager == null)
			{
				throw new ArgumentNullException("audioManager");
			}

			this.audioManager = audioManager;
			this.Definition = definition;
			this.Name = name;
			this.FmodEventCurrentThemeName = string.Empty;
			if (definition != null && definition.Themes != null)
			{
				this.themes.AddRange(definition.Themes);
			}
		}

		/// <summary>
		/// Asked before an audio event starts: the handler may cancel it (it is then skipped).
		/// </summary>
		public delegate void PlayEventHookHandler(string eventName, ref bool canceled);

		public static event PlayEventHookHandler PlayEventHook;

		public StaticString Name { get; private set; }

		public LayeredEventDefinition Definition { get; private set; }

		/// <summary>
		/// For a music: its rank (0 first); only the music of the first rank is heard.
		/// </summary>
		public int Priority { get; set; }

		public bool IsPlaying { get; private set; }

		public bool IsKeyedOff { get; private set; }

		/// <summary>
		/// The name of the audio event playing, or an empty string.
		/// </summary>
		public string FmodEventCurrentThemeName { get; private set; }

		public void AddTheme(StaticString themeName, bool unique)
		{
			if (StaticString.IsNullOrEmpty(themeName) || (unique && this.themes.Contains(themeName)))
			{
				return;
			}

			this.themes.Add(themeName);
		}

		public void RemoveTheme(StaticString themeName)
		{
			this.themes.RemoveAll(theme => theme == themeName);
		}

		/// <summary>
		/// Plays the event after the one playing, at that place among the events inserted before
		/// (-1: after them), once the delay (in seconds) has passed.
		/// </summary>
		public void InsertEvent(StaticString eventName, int position, float delay)
		{
			if (StaticString.IsNullOrEmpty(eventName))
			{
				return;
			}

			KeyValuePair<StaticString, float> insertedEvent = new KeyValuePair<StaticString, float>(eventName, Math.Max(0f, delay));
			if (position < 0 || position > this.insertedEvents.Count)
			{
				this.insertedEvents.Add(insertedEvent);
			}
			else
			{
				this.insertedEvents.Insert(position, insertedEvent);
			}

			if (this.IsKeyedOff)
			{
				this.IsPlaying = true;
			}
		}

		public float GetLayerValue(StaticString layerName)
		{
			float value;
			return (!StaticString.IsNullOrEmpty(layerName) && this.layerValues.TryGetValue(layerName, out value)) ? value : 0f;
		}

		public void SetLayerValue(StaticString layerName, float value)
		{
			if (StaticString.IsNullOrEmpty(layerName))
			{
				return;
			}

			this.layerValues[layerName] = value;
			this.ApplyLayer(layerName, value);
		}

		/// <summary>
		/// Releases the sustain: what is playing plays out, and the themes loop no more.
		/// </summary>
		public void KeyOff()
		{
			this.IsKeyedOff = true;
		}

		public void Play()
		{
			this.IsPlaying = true;
			this.IsKeyedOff = false;
			if (this.fmodEvent == null)
			{
				this.PlayNext();
			}
		}

		public void Stop(bool immediate)
		{
			this.IsPlaying = false;
			this.insertedEvents.Clear();
			this.StopFmodEvent(immediate);
		}

		/// <summary>
		/// Once the audio event playing has ended, the next one starts.
		/// </summary>
		public void Update(float deltaTime)
		{
			if (!this.IsPlaying)
			{
				return;
			}

			if (this.fmodEvent != null)
			{
				FMOD.EVENT_STATE state = FMOD.EVENT_STATE.READY;
				this.fmodEvent.getState(ref state);
				if ((state & FMOD.EVENT_STATE.PLAYING) != 0)
				{
					return;
				}

				this.StopFmodEvent(false);
			}

			this.waitTime -= deltaTime;
			if (this.waitTime <= 0f)
			{
				this.PlayNext();
			}
		}

		private void PlayNext()
		{
			this.waitTime = 0f;
			while (this.insertedEvents.Count > 0 || (!this.IsKeyedOff && this.themes.Count > 0))
			{
				StaticString eventName;
				if (this.insertedEvents.Count > 0)
				{
					if (this.insertedEvents[0].Value > 0f)
					{
						this.waitTime = this.insertedEvents[0].Value;
						this.insertedEvents[0] = new KeyValuePair<StaticString, float>(this.insertedEvents[0].Key, 0f);
						return;
					}

					eventName = this.insertedEvents[0].Key;
					this.insertedEvents.RemoveAt(0);
				}
				else
				{
					this.nextThemeIndex %= this.themes.Count;
					eventName = this.themes[this.nextThemeIndex++];
				}

				if (this.StartFmodEvent(eventName))
				{
					return;
				}

				if (this.insertedEvents.Count == 0 && this.nextThemeIndex >= this.themes.Count)
				{
					// A whole round of themes was refused: the next try waits for the next frame.
					return;
				}
			}

			if (this.fmodEvent == null && this.IsKeyedOff)
			{
				this.IsPlaying = false;
			}
		}

		private bool StartFmodEvent(StaticString eventName)
		{
			string name = eventName.ToString();
			bool canceled = false;
			if (LayeredEvent.PlayEventHook != null)
			{
				LayeredEvent.PlayEventHook(name, ref canceled);
			}

			if (canceled)
			{
				return false;
			}

			FMOD.Event created = this.audioManager.GetLayeredEventInstance(name);
			if (created == null)
			{
				return false;
			}

			this.fmodEvent = created;
			this.FmodEventCurrentThemeName = name;
			foreach (KeyValuePair<StaticString, float> layer in this.layerValues)
			{
				this.ApplyLayer(layer.Key, layer.Value);
			}

			this.audioManager.PlayEvent(created);
			return true;
		}

		private void StopFmodEvent(bool immediate)
		{
			if (this.fmodEvent != null)
			{
				this.audioManager.StopEvent(this.fmodEvent, immediate, true);
				this.fmodEvent = null;
			}

			this.FmodEventCurrentThemeName = string.Empty;
		}

		private void ApplyLayer(StaticString layerName, float value)
		{
			FMOD.EventParameter parameter = null;
			if (this.fmodEvent != null && this.fmodEvent.getParameter(layerName.ToString(), ref parameter) == FMOD.RESULT.OK && parameter != null)
			{
				parameter.setValue(value);
			}
		}
	}
}
