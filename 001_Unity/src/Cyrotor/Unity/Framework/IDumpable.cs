namespace Cyrotor.Unity.Framework
{
	using System.Text;

	/// <summary>
	/// An object whose state can be dumped, as text (to read) or as bytes (to compare two dumps,
	/// e.g. the simulations of two players).
	/// </summary>
	public interface IDumpable
	{
		void DumpAsText(StringBuilder content, string indent = "");

		byte[] DumpAsBytes();
	}
}
