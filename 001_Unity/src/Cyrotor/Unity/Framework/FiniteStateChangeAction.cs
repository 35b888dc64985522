namespace Cyrotor.Unity.Framework
{
	/// <summary>
	/// The step of a state change that a <see cref="FiniteStateChangeEventArgs"/> reports.
	/// </summary>
	public enum FiniteStateChangeAction
	{
		Begun,
		Ending,
		Ended,
	}
}
