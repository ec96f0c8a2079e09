using Cyrotor.Unity.Session;

/// <summary>
/// The session part of a save's header: the mode of the session the game was saved in.
/// </summary>
public class GameSaveSessionDescriptor
{
	public SessionMode SessionMode { get; set; }
}
