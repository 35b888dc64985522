/*
 * Two exception types for world generator failures: a general one and a process-specific subclass
 * of it. Each offers a format constructor that builds its message with string.Format.
 */
using System;

public class WorldGeneratorException : Exception
{
	public WorldGeneratorException()
	{
	}

	/// <summary>
	/// The string array is passed as the format arguments, so ("Bad {0}", "seed") yields "Bad
	/// seed".
	/// </summary>
	public WorldGeneratorException(string format, params string[] parameters)
		: base(string.Format(format, (object[])parameters))
	{
	}

	public WorldGeneratorException(string message)
		: base(message)
	{
	}

	public WorldGeneratorException(string message, Exception innerException)
		: base(message, innerException)
	{
	}
}
public class WorldGeneratorProcessException : WorldGeneratorException
{
	public WorldGeneratorProcessException()
	{
	}

	public WorldGeneratorProcessException(string format, params string[] parameters)
		: base(string.Format(format, (object[])parameters))
	{
	}

	public WorldGeneratorProcessException(string message)
		: base(message)
	{
	}

	public WorldGeneratorProcessException(string message, Exception innerException)
		: base(message, innerException)
	{
	}
}
