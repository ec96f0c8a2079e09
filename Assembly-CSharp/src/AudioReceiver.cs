/*
 * Exposes the framework audio receiver under a project-level type, adding nothing.
 */
using Cyrotor.Unity.Audio;

public class AudioReceiver : Cyrotor.Unity.Audio.AudioReceiver
{
}
