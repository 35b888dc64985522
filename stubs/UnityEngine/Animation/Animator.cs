// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's UnityEngine.Animator: its
// parameters and the state it was told to play are kept and given back; no animation is evaluated (no state
// machine asset is loaded here), so a state stays the one last played.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		private readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
		private readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
		private readonly Dictionary<int, PlayedState> states = new Dictionary<int, PlayedState>();

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		public float speed { get; set; } = 1f;

		public bool applyRootMotion { get; set; }

		public AnimatorCullingMode cullingMode { get; set; }

		public bool isInitialized
		{
			get { return !IsNull(this.runtimeAnimatorController); }
		}

		public int layerCount
		{
			// This stub gives 1 whenever a controller is set, whereas Unity gives the number of
			// layers the controller has.
			get { return IsNull(this.runtimeAnimatorController) ? 0 : 1; }
		}

		/// <summary>The engine's hash of a state or parameter name (a CRC-32 of it).</summary>
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFFu;
			foreach (char character in name)
			{
				crc ^= (byte)character;
				for (int bit = 0; bit < 8; bit++)
				{
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
				}
			}

			return (int)(crc ^ 0xFFFFFFFFu);
		}

		public void SetBool(string name, bool value) { this.parameters[StringToHash(name)] = value; }
		public void SetBool(int id, bool value) { this.parameters[id] = value; }
		public bool GetBool(string name) { return this.Get(StringToHash(name), false); }
		public bool GetBool(int id) { return this.Get(id, false); }
		public void SetFloat(string name, float value) { this.parameters[StringToHash(name)] = value; }
		public void SetFloat(int id, float value) { this.parameters[id] = value; }
		/// <summary>
		/// The damping arguments are ignored in this stub and the value is set at once, whereas
		/// Unity moves it toward the value over dampTime.
		/// </summary>
		public void SetFloat(string name, float value, float dampTime, float deltaTime) { this.parameters[StringToHash(name)] = value; }
		public float GetFloat(string name) { return this.Get(StringToHash(name), 0f); }
		public float GetFloat(int id) { return this.Get(id, 0f); }
		public void SetInteger(string name, int value) { this.parameters[StringToHash(name)] = value; }
		public void SetInteger(int id, int value) { this.parameters[id] = value; }
		public int GetInteger(string name) { return this.Get(StringToHash(name), 0); }
		public int GetInteger(int id) { return this.Get(id, 0); }

		/// <summary>Sets the trigger: with no state machine to use it up here, it stays set until reset.</summary>
		public void SetTrigger(string name) { this.parameters[StringToHash(name)] = true; }
		public void SetTrigger(int id) { this.parameters[id] = true; }
		public void ResetTrigger(string name) { this.parameters[StringToHash(name)] = false; }
		public void ResetTrigger(int id) { this.parameters[id] = false; }

		public float GetLayerWeight(int layerIndex)
		{
			float weight;
			return this.layerWeights.TryGetValue(layerIndex, out weight) ? weight : (layerIndex == 0 ? 1f : 0f);
		}

		public void SetLayerWeight(int layerIndex, float weight)
		{
			this.layerWeights[layerIndex] = weight;
		}

		public void Play(string stateName) { this.Play(StringToHash(stateName), -1, 0f); }
		public void Play(string stateName, int layer) { this.Play(StringToHash(stateName), layer, 0f); }
		public void Play(string stateName, int layer, float normalizedTime) { this.Play(StringToHash(stateName), layer, normalizedTime); }
		public void Play(int stateNameHash) { this.Play(stateNameHash, -1, 0f); }
		public void Play(int stateNameHash, int layer) { this.Play(stateNameHash, layer, 0f); }

		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			this.states[layer < 0 ? 0 : layer] = new PlayedState(stateNameHash, float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime);
		}

		/// <summary>Moves the current state (of the base layer) to the normalized time.</summary>
		[System.Obsolete("ForceStateNormalizedTime is deprecated. Please use Play or CrossFade instead.")]
		public void ForceStateNormalizedTime(float normalizedTime)
		{
			PlayedState state;
			this.states.TryGetValue(0, out state);
			this.states[0] = new PlayedState(state.Hash, normalizedTime);
		}

		/// <summary>
		/// The transition duration is ignored in this stub: the state is switched to at once,
		/// whereas Unity blends over that time.
		/// </summary>
		public void CrossFade(string stateName, float transitionDuration) { this.Play(StringToHash(stateName), -1, 0f); }
		public void CrossFade(string stateName, float transitionDuration, int layer) { this.Play(StringToHash(stateName), layer, 0f); }
		public void CrossFade(int stateNameHash, float transitionDuration, int layer) { this.Play(stateNameHash, layer, 0f); }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			PlayedState state;
			if (!this.states.TryGetValue(layerIndex, out state))
			{
				return new AnimatorStateInfo(0, 0f, this.speed);
			}

			return new AnimatorStateInfo(state.Hash, state.NormalizedTime, this.speed);
		}

		/// <summary>The state a transition leads to: none happens here.</summary>
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo(0, 0f, 0f);
		}

		public bool IsInTransition(int layerIndex)
		{
			return false;
		}

		public void Rebind()
		{
			this.states.Clear();
		}

		/// <summary>
		/// This stub's empty body advances nothing, whereas Unity evaluates the animator by
		/// deltaTime.
		/// </summary>
		public void Update(float deltaTime)
		{
		}

		private T Get<T>(int id, T defaultValue)
		{
			object value;
			return this.parameters.TryGetValue(id, out value) && value is T ? (T)value : defaultValue;
		}

		private struct PlayedState
		{
			public PlayedState(int hash, float normalizedTime)
			{
				this.Hash = hash;
				this.NormalizedTime = normalizedTime;
			}

			public int Hash { get; private set; }

			public float NormalizedTime { get; private set; }
		}
	}

	public struct AnimatorStateInfo
	{
		private readonly int hash;
		private readonly float time;
		private readonly float stateSpeed;

		internal AnimatorStateInfo(int hash, float normalizedTime, float speed)
		{
			this.hash = hash;
			this.time = normalizedTime;
			this.stateSpeed = speed;
		}

		public int fullPathHash { get { return this.hash; } }
		public int shortNameHash { get { return this.hash; } }
		public int nameHash { get { return this.hash; } }
		public float normalizedTime { get { return this.time; } }
		/// <summary>
		/// This stub always gives 0, whereas Unity gives the state's length in seconds.
		/// </summary>
		public float length { get { return 0f; } }
		public float speed { get { return this.stateSpeed; } }
		public bool loop { get { return false; } }

		/// <summary>Whether the state is the named one (its name, or its "Layer.Name" path).</summary>
		public bool IsName(string name)
		{
			if (this.hash == 0)
			{
				return false;
			}

			int dot = name.LastIndexOf('.');
			return Animator.StringToHash(name) == this.hash || (dot >= 0 && Animator.StringToHash(name.Substring(dot + 1)) == this.hash);
		}

		public bool IsTag(string tag)
		{
			// This stub always gives false, whereas Unity compares the state's tag.
			return false;
		}
	}

	public enum AnimatorCullingMode
	{
		AlwaysAnimate = 0,
		CullUpdateTransforms = 1,
		CullCompletely = 2,
	}

	public class RuntimeAnimatorController : Object
	{
		public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
	}

	public sealed class AnimationClip : Object
	{
		public float length { get; set; }

		public float frameRate { get; set; } = 60f;

		public WrapMode wrapMode { get; set; }

		public bool legacy { get; set; }
	}
}
