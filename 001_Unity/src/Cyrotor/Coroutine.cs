namespace Cyrotor
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics;

	/// <summary>
	/// A coroutine that its owner runs step by step (Run, once a frame), outside the engine's own
	/// coroutines. A step runs the routine up to its next yield: a yielded IEnumerator runs
	/// inside it (at once, in the same step), a yielded Coroutine is run along until it is
	/// finished, anything else (null, an engine instruction) ends the step.
	/// An exception stops the coroutine: it is kept in LastException and handed to the exception
	/// handler, or logged if there is none.
	/// </summary>
	public class Coroutine
	{
		private readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();

		private readonly EventHandler<CoroutineExceptionEventArgs> exceptionHandler;

		private Coroutine waitedCoroutine;

		protected Coroutine(IEnumerator routine, EventHandler<CoroutineExceptionEventArgs> exceptionHandler)
		{
			if (routine == null)
			{
				throw new ArgumentNullException("routine");
			}

			this.routines.Push(routine);
			this.exceptionHandler = exceptionHandler;
		}

		public bool IsFinished { get; private set; }

		public Exception LastException { get; private set; }

		/// <summary>
		/// Starts a coroutine and runs its first step.
		/// </summary>
		public static Coroutine StartCoroutine(IEnumerator routine, EventHandler<CoroutineExceptionEventArgs> exceptionHandler = null)
		{
			Coroutine coroutine = new Coroutine(routine, exceptionHandler);
			coroutine.Run();
			return coroutine;
		}

		/// <summary>
		/// Waits (yields) until the given time has passed.
		/// </summary>
		public static IEnumerator WaitForSeconds(float seconds)
		{
			Stopwatch stopwatch = Stopwatch.StartNew();
			while (stopwatch.Elapsed.TotalSeconds < seconds)
			{
				yield return null;
			}
		}

		/// <summary>
		/// Waits (yields) for the given number of steps.
		/// </summary>
		public static IEnumerator WaitForNumberOfFrames(uint numberOfFrames)
		{
			for (uint frame = 0; frame < numberOfFrames; frame++)
			{
				yield return null;
			}
		}

		/// <summary>
		/// Runs one step of the coroutine; does nothing once it is finished.
		/// </summary>
		public void Run()
		{
			if (this.IsFinished)
			{
				return;
			}

			try
			{
				if (this.waitedCoroutine != null)
				{
					this.waitedCoroutine.Run();
					if (!this.waitedCoroutine.IsFinished)
					{
						return;
					}

					this.waitedCoroutine = null;
				}

				while (this.routines.Count > 0)
				{
					IEnumerator routine = this.routines.Peek();
					if (!routine.MoveNext())
					{
						this.routines.Pop();
						continue;
					}

					object current = routine.Current;
					IEnumerator nested = current as IEnumerator;
					if (nested != null)
					{
						this.routines.Push(nested);
						continue;
					}

					Coroutine coroutine = current as Coroutine;
					if (coroutine != null)
					{
						if (coroutine.IsFinished)
						{
							continue;
						}

						this.waitedCoroutine = coroutine;
					}

					return;
				}

				this.IsFinished = true;
			}
			catch (Exception exception)
			{
				this.routines.Clear();
				this.waitedCoroutine = null;
				this.IsFinished = true;
				this.LastException = exception;
				if (this.exceptionHandler != null)
				{
					this.exceptionHandler(this, new CoroutineExceptionEventArgs(exception));
				}
				else
				{
					Diagnostics.LogError("The coroutine was stopped by an exception: {0}", exception);
				}
			}
		}

		/// <summary>
		/// Runs the coroutine to its end, step after step.
		/// </summary>
		public void RunUntilIsFinished()
		{
			while (!this.IsFinished)
			{
				this.Run();
			}
		}
	}
}
