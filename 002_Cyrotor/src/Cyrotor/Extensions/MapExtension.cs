/*
 * Extension methods that walk a GridMap cell by cell, with row index i running over Height and
 * column j over Width, either writing one value into every cell or filling a new map whose ID is
 * the source ID plus a suffix.
 */
using System;
using Cyrotor.Utilities.Maps;

namespace Cyrotor.Extensions
{
	public static class MapExtension
	{
		public static GridMap<string> ToStringMap<T>(this GridMap<T> map, Func<T, string> stringifier, string defaultIfEmpty = "")
		{
			// The new ID is the source ID plus ".ToString", so "terrain" becomes
			// "terrain.ToString".
			GridMap<string> stringMap = new GridMap<string>(map.ID + ".ToString");
			for (int i = 0; i < map.Height; i++)
			{
				for (int j = 0; j < map.Width; j++)
				{
					stringMap.SetValue(i, j, stringifier(map.GetValue(i, j)));
				}
			}
			return stringMap;
		}

		public static void Fill<T>(this GridMap<T> map, T value)
		{
			for (int i = 0; i < map.Height; i++)
			{
				for (int j = 0; j < map.Width; j++)
				{
					map.SetValue(i, j, value);
				}
			}
		}

		public static GridMap<T> Clone<T>(this GridMap<T> map)
		{
			// No dot is added here, so ID "terrain" becomes "terrainClone".
			GridMap<T> clonedMap = new GridMap<T>(map.ID + "Clone");
			for (int i = 0; i < map.Height; i++)
			{
				for (int j = 0; j < map.Width; j++)
				{
					clonedMap.SetValue(i, j, map.GetValue(i, j));
				}
			}
			return clonedMap;
		}
	}
}
