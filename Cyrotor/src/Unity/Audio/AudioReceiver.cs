using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Audio
{
    /// <summary>
    /// The listener: the audio manager hears from the place of the receiver last enabled.
    /// </summary>
    public class AudioReceiver : Behaviour
    {
        public static AudioReceiver Current { get; private set; }

        protected virtual void OnEnable()
        {
            AudioReceiver.Current = this;
        }

        protected virtual void OnDisable()
        {
            if (AudioReceiver.Current == this)
            {
                AudioReceiver.Current = null;
            }
        }
    }
}
