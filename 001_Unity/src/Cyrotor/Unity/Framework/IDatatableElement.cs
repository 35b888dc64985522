namespace Cyrotor.Unity.Framework
{
	/// <summary>
	/// An element of a database, keyed by its name.
	/// </summary>
	public interface IDatatableElement
	{
		StaticString Name { get; }
	}
}
