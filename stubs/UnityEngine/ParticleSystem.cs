// Stands in for the engine's UnityEngine.ParticleSystem. Nothing is simulated or drawn: the system holds its settings,
// whether it plays (a system that does not loop ends once its duration has played), and the particles emitted until
// it is cleared.
namespace UnityEngine
{
    /// <summary>
    /// A particle effect.
    /// </summary>
    public sealed class ParticleSystem : Component
    {
        private bool playing;

        private float playStart;

        public bool loop { get; set; } = true;

        /// <summary>
        /// The length of one cycle, in seconds.
        /// </summary>
        public float duration { get; private set; } = 5f;

        /// <summary>
        /// The playback position, in seconds, when Play is called.
        /// </summary>
        public float time { get; set; }

        public float playbackSpeed { get; set; } = 1f;

        public int particleCount { get; private set; }

        /// <summary>
        /// True from Play until Stop, or until a system that does not loop has played its duration.
        /// </summary>
        public bool isPlaying
        {
            get { return this.playing && (this.loop || this.time + (Time.time - this.playStart) * this.playbackSpeed < this.duration); }
        }

        public void Play()
        {
            if (!this.isPlaying)
            {
                this.playing = true;
                this.playStart = Time.time;
            }
        }

        public void Stop()
        {
            this.playing = false;
        }

        public void Clear()
        {
            this.particleCount = 0;
        }

        public void Emit(int count)
        {
            this.particleCount += count;
        }
    }
}
