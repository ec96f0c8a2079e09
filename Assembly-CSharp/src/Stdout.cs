/*
 * Logging entry points that register a diagnostics flag but discard every message.
 */
using Cyrotor;
using Cyrotor.Diagnostics;

public static class Stdout
{
	public static int Flag = Diagnostics.ToFlag("[Stdout]");

	public static void Log(object message)
	{
	}

	public static void Log(string format, params object[] args)
	{
	}
}
