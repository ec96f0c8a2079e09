/*
 * Exposes the library audio emitter under a project type name and adds no behavior of its own.
 */
using Cyrotor.Unity.Audio;

public class AudioEmitter : Cyrotor.Unity.Audio.AudioEmitter
{
	#region Constructor

	public AudioEmitter()
	{
	}

	#endregion
}
