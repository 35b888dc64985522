namespace Cyrotor.Utilities.Maps
{
	using Cyrotor.IO;

	/// <summary>
	/// A named layer of an Atlas (a grid of values over the world, or a table), written to and
	/// read from the Atlas' archives.
	/// </summary>
	public interface IMap : IBinarySerializable
	{
		StaticString ID { get; set; }

		/// <summary>
		/// Raised on each change, so that readers can tell a map that holds data from a new one.
		/// </summary>
		int Version { get; }
	}
}
