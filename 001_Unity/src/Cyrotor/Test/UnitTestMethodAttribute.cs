namespace Cyrotor.Test
{
	using System;

	/// <summary>
	/// Marks a static method taking a UnitTestResult as a unit test of the game, with its category
	/// and the scope it needs to run (none, the framework, a running game...).
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
	public sealed class UnitTestMethodAttribute : Attribute
	{
		public UnitTestMethodAttribute(string category) : this(category, Scope.None)
		{
		}

		public UnitTestMethodAttribute(string category, Scope scope)
		{
			this.Category = category;
			this.TestScope = scope;
		}

		public enum Scope
		{
			None,
			Global,
			Test,
			Release,
			Game,
			InGame,
		}

		public string Category { get; private set; }

		public Scope TestScope { get; private set; }
	}
}
