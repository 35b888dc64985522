namespace Cyrotor
{
	using Cyrotor.Utilities.Maps;

	/// <summary>
	/// Reads and writes the cells of a grid map by world position (row, column).
	/// </summary>
	public static class WorldPositionExtension
	{
		public static T GetValue<T>(this GridMap<T> map, WorldPosition worldPosition)
		{
			return map.GetValue(worldPosition.Row, worldPosition.Column);
		}

		public static void SetValue<T>(this GridMap<T> map, WorldPosition worldPosition, T value)
		{
			map.SetValue(worldPosition.Row, worldPosition.Column, value);
		}
	}
}
