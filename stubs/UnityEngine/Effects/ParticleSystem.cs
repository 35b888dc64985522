// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's UnityEngine.ParticleSystem: it
// keeps its settings and whether it plays; no particle is simulated or drawn here, so none is ever alive. It comes
// with its renderer, as the engine adds one with it.
namespace UnityEngine
{
	/// <summary>
	/// Simulate ignores withChildren and restart and always counts t from the start, leaving the
	/// system paused at that time; Unity also simulates the children when withChildren is true, and
	/// with restart false it adds t to the current time.
	/// </summary>
	[RequireComponent(typeof(ParticleSystemRenderer))]
	public sealed class ParticleSystem : Component
	{
		private bool playing;
		private bool paused;
		private float startedAt;
		private bool emissionEnabled = true;
		private MinMaxCurve emissionRate = new MinMaxCurve(10f);

		public bool isPlaying
		{
			get { return this.playing && !this.paused; }
		}

		public bool isPaused
		{
			get { return this.paused; }
		}

		public bool isStopped
		{
			get { return !this.playing; }
		}

		public bool isEmitting
		{
			get { return this.playing && !this.paused && this.emissionEnabled; }
		}

		/// <summary>The live particles: none is simulated here.</summary>
		public int particleCount
		{
			get { return 0; }
		}

		public float time
		{
			get { return this.playing ? (Time.time - this.startedAt) * this.playbackSpeed : 0f; }
			set { this.startedAt = Time.time - value; }
		}

		public float duration { get; set; } = 5f;

		public bool loop { get; set; } = true;

		public bool playOnAwake { get; set; } = true;

		public float playbackSpeed { get; set; } = 1f;

		public float startLifetime { get; set; } = 5f;

		public float startSpeed { get; set; } = 5f;

		public float startSize { get; set; } = 1f;

		public Color startColor { get; set; } = Color.white;

		public float startDelay { get; set; }

		public uint randomSeed { get; set; }

		public bool useAutoRandomSeed { get; set; } = true;

		public EmissionModule emission
		{
			get { return new EmissionModule(this); }
		}

		public void Play()
		{
			this.Play(true);
		}

		public void Play(bool withChildren)
		{
			if (!this.playing || this.paused)
			{
				if (!this.paused)
				{
					this.startedAt = Time.time;
				}

				this.playing = true;
				this.paused = false;
			}

			if (withChildren)
			{
				foreach (ParticleSystem child in this.ChildSystems())
				{
					child.Play(false);
				}
			}
		}

		public void Stop()
		{
			this.Stop(true);
		}

		public void Stop(bool withChildren)
		{
			this.playing = false;
			this.paused = false;
			if (withChildren)
			{
				foreach (ParticleSystem child in this.ChildSystems())
				{
					child.Stop(false);
				}
			}
		}

		public void Pause()
		{
			this.Pause(true);
		}

		public void Pause(bool withChildren)
		{
			if (this.playing)
			{
				this.paused = true;
			}

			if (withChildren)
			{
				foreach (ParticleSystem child in this.ChildSystems())
				{
					child.Pause(false);
				}
			}
		}

		/// <summary>Would emit that many particles: none is simulated here.</summary>
		public void Emit(int count)
		{
		}

		/// <summary>Removes the live particles (there are none here).</summary>
		public void Clear()
		{
		}

		public void Clear(bool withChildren)
		{
		}

		public bool IsAlive()
		{
			return this.IsAlive(true);
		}

		/// <summary>Whether the system still plays (or its children do); it has no particle left once stopped.</summary>
		public bool IsAlive(bool withChildren)
		{
			if (this.playing && (this.loop || this.time < this.duration))
			{
				return true;
			}

			if (withChildren)
			{
				foreach (ParticleSystem child in this.ChildSystems())
				{
					if (child.IsAlive(false))
					{
						return true;
					}
				}
			}

			return false;
		}

		public void Simulate(float t)
		{
			this.Simulate(t, true, true);
		}

		public void Simulate(float t, bool withChildren, bool restart)
		{
			this.playing = true;
			this.paused = true;
			this.startedAt = Time.time - t;
		}

		private ParticleSystem[] ChildSystems()
		{
			System.Collections.Generic.List<ParticleSystem> result = new System.Collections.Generic.List<ParticleSystem>(this.GetComponentsInChildren<ParticleSystem>(true));
			result.Remove(this);
			return result.ToArray();
		}

		public struct EmissionModule
		{
			private readonly ParticleSystem system;

			internal EmissionModule(ParticleSystem system)
			{
				this.system = system;
			}

			public bool enabled
			{
				get { return this.system.emissionEnabled; }
				set { this.system.emissionEnabled = value; }
			}

			public MinMaxCurve rateOverTime
			{
				get { return this.system.emissionRate; }
				set { this.system.emissionRate = value; }
			}

			public MinMaxCurve rate
			{
				get { return this.system.emissionRate; }
				set { this.system.emissionRate = value; }
			}
		}

		public struct MinMaxCurve
		{
			private float minimum;
			private float maximum;
			private float multiplier;

			public MinMaxCurve(float constant)
			{
				this.minimum = constant;
				this.maximum = constant;
				this.multiplier = 1f;
				this.mode = ParticleSystemCurveMode.Constant;
				this.curve = null;
			}

			public MinMaxCurve(float min, float max)
			{
				this.minimum = min;
				this.maximum = max;
				this.multiplier = 1f;
				this.mode = ParticleSystemCurveMode.TwoConstants;
				this.curve = null;
			}

			public MinMaxCurve(float multiplier, AnimationCurve curve)
			{
				this.minimum = 0f;
				this.maximum = 0f;
				this.multiplier = multiplier;
				this.mode = ParticleSystemCurveMode.Curve;
				this.curve = curve;
			}

			public ParticleSystemCurveMode mode { get; set; }

			public AnimationCurve curve { get; set; }

			public float curveMultiplier
			{
				get { return this.multiplier; }
				set { this.multiplier = value; }
			}

			public float constant
			{
				get { return this.maximum; }
				set { this.maximum = value; this.minimum = value; }
			}

			public float constantMin
			{
				get { return this.minimum; }
				set { this.minimum = value; }
			}

			public float constantMax
			{
				get { return this.maximum; }
				set { this.maximum = value; }
			}

			public float Evaluate(float time)
			{
				return this.Evaluate(time, 1f);
			}

			public float Evaluate(float time, float lerpFactor)
			{
				switch (this.mode)
				{
				case ParticleSystemCurveMode.Curve:
					return this.curve == null ? 0f : this.curve.Evaluate(time) * this.multiplier;
				case ParticleSystemCurveMode.TwoConstants:
					return Mathf.Lerp(this.minimum, this.maximum, lerpFactor);
				// TwoCurves also lands here and gives constantMax, because this stub keeps only
				// one curve; Unity evaluates its two curves and interpolates between them by
				// lerpFactor.
				default:
					return this.maximum;
				}
			}

			public static implicit operator MinMaxCurve(float constant)
			{
				return new MinMaxCurve(constant);
			}
		}
	}

	public enum ParticleSystemCurveMode
	{
		Constant = 0,
		Curve = 1,
		TwoCurves = 2,
		TwoConstants = 3,
	}

	public class ParticleSystemRenderer : Renderer
	{
		public Mesh mesh { get; set; }

		public float lengthScale { get; set; } = 2f;

		public float velocityScale { get; set; }

		public float maxParticleSize { get; set; } = 0.5f;
	}
}
