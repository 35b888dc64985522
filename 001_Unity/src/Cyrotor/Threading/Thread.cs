namespace Cyrotor.Threading
{
	using System;
	using System.Threading;

	/// <summary>
	/// A named background thread of the game. Abort asks the thread to stop: it interrupts it
	/// where it waits or sleeps (a ThreadInterruptedException there), and IsAbortRequested tells
	/// the running job to return.
	/// </summary>
	public class Thread : IDisposable
	{
		private System.Threading.Thread thread;

		private volatile bool abortRequested;

		public Thread(string name, ThreadStart start)
		{
			if (start == null)
			{
				throw new ArgumentNullException("start");
			}

			this.Name = name;
			this.thread = new System.Threading.Thread(() => this.Run(start));
			this.thread.Name = name;
			this.thread.IsBackground = true;
		}

		public string Name { get; private set; }

		public bool IsAlive
		{
			get
			{
				return this.thread != null && this.thread.IsAlive;
			}
		}

		public bool IsAbortRequested
		{
			get
			{
				return this.abortRequested;
			}
		}

		public void Start()
		{
			this.thread.Start();
		}

		public void Abort()
		{
			this.abortRequested = true;
			if (this.thread != null && this.thread.IsAlive && this.thread != System.Threading.Thread.CurrentThread)
			{
				this.thread.Interrupt();
			}
		}

		public bool Join(int millisecondsTimeout)
		{
			return this.thread.Join(millisecondsTimeout);
		}

		public void Dispose()
		{
			if (this.IsAlive)
			{
				this.Abort();
			}

			this.thread = null;
		}

		private void Run(ThreadStart start)
		{
			try
			{
				start();
			}
			catch (ThreadInterruptedException) when (this.abortRequested)
			{
				// Aborted while waiting: the job ends here.
			}
			catch (Exception exception)
			{
				Diagnostics.LogError("The thread '{0}' was stopped by an exception: {1}", this.Name, exception);
			}
		}
	}
}
