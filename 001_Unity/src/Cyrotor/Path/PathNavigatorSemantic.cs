namespace Cyrotor.Path
{
	/// <summary>
	/// What a traversal of a path is made for.
	/// </summary>
	public enum PathNavigatorSemantic
	{
		None,
		Default,
		CheckValidity,
		WriteModifier,
		OriginalValue,
	}
}
