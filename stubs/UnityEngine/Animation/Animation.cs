// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's legacy UnityEngine.Animation: it
// keeps its clips and which one was told to play; nothing is animated here, so a clip plays for its length of time.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Animation : Behaviour, IEnumerable
	{
		private readonly List<AnimationState> states = new List<AnimationState>();

		public AnimationClip clip { get; set; }

		public bool playAutomatically { get; set; } = true;

		public WrapMode wrapMode { get; set; }

		public bool isPlaying
		{
			get { return this.states.Exists(state => state.IsPlaying); }
		}

		public AnimationState this[string name]
		{
			get { return this.states.Find(state => state.name == name); }
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			this.RemoveClip(newName);
			this.states.Add(new AnimationState(clip, newName));
		}

		public void RemoveClip(string clipName)
		{
			this.states.RemoveAll(state => state.name == clipName);
		}

		public AnimationClip GetClip(string name)
		{
			AnimationState state = this[name];
			return state == null ? null : state.clip;
		}

		public int GetClipCount()
		{
			return this.states.Count;
		}

		public bool Play()
		{
			if (IsNull(this.clip))
			{
				return false;
			}

			if (this[this.clip.name] == null)
			{
				this.AddClip(this.clip, this.clip.name);
			}

			return this.Play(this.clip.name);
		}

		public bool Play(string animation)
		{
			AnimationState state = this[animation];
			if (state == null)
			{
				return false;
			}

			foreach (AnimationState other in this.states)
			{
				other.Stop();
			}

			state.Start();
			return true;
		}

		public void CrossFade(string animation)
		{
			this.Play(animation);
		}

		/// <summary>
		/// The fade length is ignored in this stub: the clip starts at once and every other clip
		/// stops, whereas Unity blends into it over that many seconds.
		/// </summary>
		public void CrossFade(string animation, float fadeLength)
		{
			this.Play(animation);
		}

		public bool IsPlaying(string name)
		{
			AnimationState state = this[name];
			return state != null && state.IsPlaying;
		}

		public void Stop()
		{
			foreach (AnimationState state in this.states)
			{
				state.Stop();
			}
		}

		public void Stop(string name)
		{
			AnimationState state = this[name];
			if (state != null)
			{
				state.Stop();
			}
		}

		public IEnumerator GetEnumerator()
		{
			return this.states.ToArray().GetEnumerator();
		}
	}

	public sealed class AnimationState
	{
		private float startTime = -1f;

		internal AnimationState(AnimationClip clip, string name)
		{
			this.clip = clip;
			this.name = name;
			this.speed = 1f;
			this.weight = 1f;
		}

		public AnimationClip clip { get; private set; }

		public string name { get; set; }

		public float speed { get; set; }

		public float weight { get; set; }

		public bool enabled { get; set; }

		public WrapMode wrapMode { get; set; }

		public float length
		{
			get { return Object.IsNull(this.clip) ? 0f : this.clip.length; }
		}

		public float time
		{
			// Unity advances a state's time each frame; in this stub it is worked out from
			// Time.time since Start, scaled by speed.
			get { return this.startTime < 0f ? 0f : (Time.time - this.startTime) * this.speed; }
			set { this.startTime = Time.time - (this.speed == 0f ? 0f : value / this.speed); }
		}

		public float normalizedTime
		{
			get { return this.length > 0f ? this.time / this.length : 0f; }
			set { this.time = value * this.length; }
		}

		internal bool IsPlaying
		{
			get { return this.enabled && (this.wrapMode == WrapMode.Loop || this.wrapMode == WrapMode.PingPong || this.time < this.length); }
		}

		internal void Start()
		{
			this.enabled = true;
			this.startTime = Time.time;
		}

		internal void Stop()
		{
			this.enabled = false;
			this.startTime = -1f;
		}
	}
}
