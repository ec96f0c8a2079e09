// Stands in for the FMOD sound middleware's event instances. No sound bank ships and there is no audio device, so an
// event plays nothing: it keeps its name, its state, its parameters (the layers the game drives), volume and position.
// A one-shot event has no sound data to play, so it ends at the event system's next update; a looping one plays until
// it is stopped.
using System.Collections.Generic;

namespace FMOD
{
    /// <summary>
    /// One instance of a sound event, made by <see cref="EventSystem.GetEvent"/>.
    /// </summary>
    public class Event
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        internal Event(string name, bool looping)
        {
            this.Name = name;
            this.Looping = looping;
            this.State = EventState.Ready;
            this.Volume = 1f;
        }

        public string Name { get; private set; }

        public bool Looping { get; private set; }

        public EventState State { get; private set; }

        public bool IsPlaying
        {
            get
            {
                return this.State == EventState.Playing || this.State == EventState.Paused;
            }
        }

        /// <summary>
        /// True once the event's sustain point was released (it then plays its end).
        /// </summary>
        public bool KeyedOff { get; private set; }

        public float Volume { get; set; }

        public float X { get; private set; }

        public float Y { get; private set; }

        public float Z { get; private set; }

        public IEnumerable<KeyValuePair<string, float>> Parameters
        {
            get
            {
                return this.parameters;
            }
        }

        public void Start()
        {
            this.State = EventState.Playing;
            this.KeyedOff = false;
        }

        public void Stop(bool immediate)
        {
            this.State = EventState.Stopped;
        }

        public void SetPaused(bool paused)
        {
            if (this.IsPlaying)
            {
                this.State = paused ? EventState.Paused : EventState.Playing;
            }
        }

        public void KeyOff()
        {
            this.KeyedOff = true;
        }

        public void SetParameter(string name, float value)
        {
            this.parameters[name] = value;
        }

        /// <summary>
        /// Gets a parameter's value, 0 when it was never set.
        /// </summary>
        public float GetParameter(string name)
        {
            float value;
            return this.parameters.TryGetValue(name, out value) ? value : 0f;
        }

        public void Set3DAttributes(float x, float y, float z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        /// <summary>
        /// Called by the event system each update: a one-shot event has played all it holds.
        /// </summary>
        internal void Advance()
        {
            if (this.State == EventState.Playing && !this.Looping)
            {
                this.State = EventState.Stopped;
            }
        }
    }
}
