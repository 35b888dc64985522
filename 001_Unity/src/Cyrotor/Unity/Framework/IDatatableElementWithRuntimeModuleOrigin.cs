namespace Cyrotor.Unity.Framework
{
	/// <summary>
	/// A database element that remembers the directory of the runtime module it was loaded from.
	/// </summary>
	public interface IDatatableElementWithRuntimeModuleOrigin : IDatatableElement
	{
		string RuntimeModuleDirectoryName { get; set; }
	}
}
