/*
 * An exception for world generator TMX import failures, whose format constructor builds its
 * message with string.Format.
 */
using System;

public class WorldGeneratorTmxImportException : Exception
{
	public WorldGeneratorTmxImportException()
	{
	}

	public WorldGeneratorTmxImportException(string format, params string[] parameters)
		: base(string.Format(format, (object[])parameters))
	{
	}

	public WorldGeneratorTmxImportException(string message)
		: base(message)
	{
	}

	public WorldGeneratorTmxImportException(string message, Exception innerException)
		: base(message, innerException)
	{
	}
}
