// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's yield instructions, what a
// coroutine yields to wait (the Engine resumes it when the wait is over).
using System.Collections;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		public WaitForSeconds(float seconds)
		{
			this.Seconds = seconds;
		}

		internal float Seconds { get; private set; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	/// <summary>Waits while keepWaiting is true: the engine runs it as a nested enumerator, once a frame.</summary>
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			return this.keepWaiting;
		}

		public virtual void Reset()
		{
		}
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		private float waitUntilTime = -1f;

		public WaitForSecondsRealtime(float time)
		{
			this.waitTime = time;
		}

		public float waitTime { get; set; }

		public override bool keepWaiting
		{
			get
			{
				if (this.waitUntilTime < 0f)
				{
					this.waitUntilTime = Time.realtimeSinceStartup + this.waitTime;
				}

				bool wait = Time.realtimeSinceStartup < this.waitUntilTime;
				if (!wait)
				{
					this.waitUntilTime = -1f;
				}

				return wait;
			}
		}
	}
}
