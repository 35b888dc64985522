// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's UnityEngine.AnimationCurve:
// keys sorted by time, evaluated as cubic Hermite segments from each key's out tangent to the next one's in tangent.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Serializable]
	public class AnimationCurve
	{
		private List<Keyframe> keyframes = new List<Keyframe>();

		public AnimationCurve()
		{
			this.preWrapMode = WrapMode.ClampForever;
			this.postWrapMode = WrapMode.ClampForever;
		}

		public AnimationCurve(params Keyframe[] keys) : this()
		{
			this.keys = keys;
		}

		public Keyframe[] keys
		{
			get
			{
				return this.keyframes.ToArray();
			}

			set
			{
				this.keyframes = new List<Keyframe>(value ?? new Keyframe[0]);
				this.keyframes.Sort((left, right) => left.time.CompareTo(right.time));
			}
		}

		public int length { get { return this.keyframes.Count; } }

		public WrapMode preWrapMode { get; set; }

		public WrapMode postWrapMode { get; set; }

		public Keyframe this[int index]
		{
			get { return this.keyframes[index]; }
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			// When timeStart equals timeEnd, this stub still builds two keys at that time with
			// zero tangents. Unity instead returns a curve with a single key.
			float tangent = (timeEnd == timeStart) ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
		}

		public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
		{
			return new AnimationCurve(new Keyframe(timeStart, value, 0f, 0f), new Keyframe(timeEnd, value, 0f, 0f));
		}

		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			// As in Linear, equal start and end times give two keys here, while Unity returns a
			// curve with a single key.
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
		}

		public int AddKey(float time, float value)
		{
			return this.AddKey(new Keyframe(time, value));
		}

		/// <summary>Adds the key; -1 if a key already sits at its time.</summary>
		public int AddKey(Keyframe key)
		{
			int index = 0;
			while (index < this.keyframes.Count && this.keyframes[index].time < key.time)
			{
				index++;
			}

			if (index < this.keyframes.Count && this.keyframes[index].time == key.time)
			{
				return -1;
			}

			this.keyframes.Insert(index, key);
			return index;
		}

		public int MoveKey(int index, Keyframe key)
		{
			this.keyframes.RemoveAt(index);
			int result = this.AddKey(key);
			return result;
		}

		public void RemoveKey(int index)
		{
			this.keyframes.RemoveAt(index);
		}

		public float Evaluate(float time)
		{
			int count = this.keyframes.Count;
			if (count == 0)
			{
				return 0f;
			}

			if (count == 1)
			{
				return this.keyframes[0].value;
			}

			float start = this.keyframes[0].time;
			float end = this.keyframes[count - 1].time;
			float span = end - start;
			if (time < start)
			{
				time = this.Wrap(this.preWrapMode, time, start, span);
			}
			else if (time > end)
			{
				time = this.Wrap(this.postWrapMode, time, start, span);
			}

			if (time <= start)
			{
				return this.keyframes[0].value;
			}

			if (time >= end)
			{
				return this.keyframes[count - 1].value;
			}

			int next = 1;
			while (this.keyframes[next].time < time)
			{
				next++;
			}

			Keyframe from = this.keyframes[next - 1];
			Keyframe to = this.keyframes[next];
			float dt = to.time - from.time;
			if (dt <= 0f)
			{
				return to.value;
			}

			if (float.IsInfinity(from.outTangent) || float.IsInfinity(to.inTangent))
			{
				return from.value;
			}

			float t = (time - from.time) / dt;
			float t2 = t * t;
			float t3 = t2 * t;
			float h00 = 2f * t3 - 3f * t2 + 1f;
			float h10 = t3 - 2f * t2 + t;
			float h01 = -2f * t3 + 3f * t2;
			float h11 = t3 - t2;
			return h00 * from.value + h10 * dt * from.outTangent + h01 * to.value + h11 * dt * to.inTangent;
		}

		private float Wrap(WrapMode mode, float time, float start, float span)
		{
			if (span <= 0f)
			{
				return start;
			}

			switch (mode)
			{
			case WrapMode.Loop:
				return start + Mathf.Repeat(time - start, span);
			case WrapMode.PingPong:
				return start + Mathf.PingPong(time - start, span);
			default:
				return time;
			}
		}
	}
}
