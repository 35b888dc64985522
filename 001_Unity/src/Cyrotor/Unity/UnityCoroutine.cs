namespace Cyrotor.Unity
{
	using System;
	using System.Collections;
	using UnityEngine;

	/// <summary>
	/// A <see cref="Cyrotor.Coroutine"/> that the engine runs, once a frame, on the behaviour that
	/// started it. Its first step runs at once, as the engine's own coroutines do: a routine that never
	/// yields is finished when StartCoroutine returns. An exception stops it and goes to its exception
	/// handler, without stopping the behaviour's other coroutines.
	/// </summary>
	public class UnityCoroutine : Cyrotor.Coroutine
	{
		/// <summary>
		/// A coroutine that its owner runs itself, step by step (Run).
		/// </summary>
		public UnityCoroutine(IEnumerator routine)
			: this(routine, null)
		{
		}

		public UnityCoroutine(IEnumerator routine, EventHandler<CoroutineExceptionEventArgs> exceptionHandler)
			: base(routine, exceptionHandler)
		{
		}

		/// <summary>
		/// Runs the first step of the routine now and the next ones each frame on <paramref name="owner"/>.
		/// </summary>
		public static UnityCoroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, EventHandler<CoroutineExceptionEventArgs> exceptionHandler = null)
		{
			if (owner == null)
			{
				throw new ArgumentNullException("owner");
			}

			UnityCoroutine coroutine = new UnityCoroutine(routine, exceptionHandler);
			coroutine.Run();
			if (!coroutine.IsFinished)
			{
				owner.StartCoroutine(coroutine.RunEachFrame());
			}

			return coroutine;
		}

		private IEnumerator RunEachFrame()
		{
			while (!this.IsFinished)
			{
				yield return null;
				this.Run();
			}
		}
	}
}
