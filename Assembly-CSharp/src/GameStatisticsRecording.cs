/*
 * Snapshot subtype for statistics recordings; the parameterless constructor gives it a default
 * name.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class GameStatisticsRecording : Snapshot
{
	public GameStatisticsRecording()
		: base("GameStatisticsRecording")
	{
	}

	public GameStatisticsRecording(string name)
		: base(name)
	{
	}
}
