/*
 * Attribute that tags a class, at most once, with an integer synchronisation level.
 */
using System;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public class GameClientStateSynchronisationLevelAttribute : Attribute
{
	public GameClientStateSynchronisationLevelAttribute(int level)
	{
		this.Level = level;
	}

	public int Level
	{
		get;
		private set;
	}
}
