namespace Cyrotor.Path
{
	using System.Collections.Generic;

	/// <summary>
	/// A node of a tree that a Path walks: its parent, its children and the tags its path levels
	/// are checked against.
	/// </summary>
	public interface IPathCompliant<T> where T : IPathCompliant<T>
	{
		T Parent { get; }

		List<T> Children { get; }

		Tags Tags { get; }
	}
}
