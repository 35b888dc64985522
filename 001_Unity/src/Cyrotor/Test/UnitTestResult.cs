namespace Cyrotor.Test
{
	using System;
	using System.Globalization;

	/// <summary>
	/// What a unit test method reports: its state (running, passed or failed) and a message.
	/// </summary>
	public class UnitTestResult
	{
		public UnitTestResult()
		{
			this.State = UnitTestState.NotStarted;
		}

		public enum UnitTestState
		{
			NotStarted,
			Running,
			Passed,
			Failed,

			/// <summary>
			/// Another name of Passed, which some tests set.
			/// </summary>
			Success = Passed,
		}

		public UnitTestState State { get; set; }

		public string TestMessage { get; set; }

		public DateTime StartTime { get; private set; }

		public TimeSpan Duration { get; private set; }

		public void Start()
		{
			this.State = UnitTestState.Running;
			this.TestMessage = null;
			this.StartTime = DateTime.UtcNow;
			this.Duration = TimeSpan.Zero;
		}

		public void Success()
		{
			this.Success(null);
		}

		/// <summary>
		/// Reports a pass with a message (for instance the value that was checked).
		/// </summary>
		public void Success(string message)
		{
			this.State = UnitTestState.Passed;
			this.Duration = DateTime.UtcNow - this.StartTime;
			this.TestMessage = message;
		}

		public void Fail()
		{
			this.Fail(null);
		}

		public void Fail(string format, params object[] args)
		{
			this.State = UnitTestState.Failed;
			this.Duration = DateTime.UtcNow - this.StartTime;
			this.TestMessage = (format == null || args == null || args.Length == 0) ? format : string.Format(CultureInfo.InvariantCulture, format, args);
		}
	}
}
