using System;

/// <summary>
/// The world generator (a separate program) could not make a world: it could not be started, failed, or wrote no
/// world that loads. Game creation wraps it, and the server shows "%WorldGeneratorException".
/// </summary>
public class WorldGeneratorException : Exception
{
	public WorldGeneratorException(string message) : base(message)
	{
	}

	public WorldGeneratorException(string message, Exception innerException) : base(message, innerException)
	{
	}
}
