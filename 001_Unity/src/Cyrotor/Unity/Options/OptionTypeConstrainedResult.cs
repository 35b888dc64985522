namespace Cyrotor.Unity.Options
{
	using System;

	/// <summary>
	/// What a constraint check says of an option. Zero (None, Success, Satisfied) leaves the option as
	/// it is; the flags may be combined, e.g. Disabled | SetTrue disables the option and forces it on.
	/// </summary>
	[Flags]
	public enum OptionTypeConstrainedResult
	{
		None = 0,
		Success = None,
		Satisfied = None,

		/// <summary>
		/// The option is shown but cannot be changed.
		/// </summary>
		Disabled = 1,
		ConstraintUnsatisfied = Disabled,

		/// <summary>
		/// The option is not shown.
		/// </summary>
		Hidden = 2,
		ConstraintNotFound = Hidden,

		/// <summary>
		/// The option's value is forced to true.
		/// </summary>
		SetTrue = 4,
	}
}
