// Stands in for the FMOD sound middleware's event system: it makes the event instances (see Event.cs), keeps the
// category volumes, the ambient reverb preset and the listener's position, and advances the events on each update.
// Nothing is mixed or played.
using System.Collections.Generic;

namespace FMOD
{
    /// <summary>
    /// The sound system: one a program.
    /// </summary>
    public class EventSystem
    {
        private readonly List<Event> events = new List<Event>();

        private readonly Dictionary<string, float> categoryVolumes = new Dictionary<string, float>();

        public bool Initialized { get; private set; }

        public string AmbientReverbPreset { get; set; }

        public float ListenerX { get; private set; }

        public float ListenerY { get; private set; }

        public float ListenerZ { get; private set; }

        /// <summary>
        /// Gets the events that were made and have not stopped.
        /// </summary>
        public IList<Event> Events
        {
            get
            {
                return this.events.AsReadOnly();
            }
        }

        public bool Initialize()
        {
            this.Initialized = true;
            return true;
        }

        /// <summary>
        /// Makes a new instance of the named event, ready to start.
        /// </summary>
        public Event GetEvent(string name, bool looping)
        {
            Event instance = new Event(name, looping);
            this.events.Add(instance);
            return instance;
        }

        public void SetCategoryVolume(string category, float volume)
        {
            this.categoryVolumes[category] = volume;
        }

        /// <summary>
        /// Gets a category's volume, 1 when it was never set.
        /// </summary>
        public float GetCategoryVolume(string category)
        {
            float volume;
            return this.categoryVolumes.TryGetValue(category, out volume) ? volume : 1f;
        }

        public void Set3DListenerAttributes(float x, float y, float z)
        {
            this.ListenerX = x;
            this.ListenerY = y;
            this.ListenerZ = z;
        }

        public void Update()
        {
            for (int index = this.events.Count - 1; index >= 0; index--)
            {
                this.events[index].Advance();
                if (this.events[index].State == EventState.Stopped)
                {
                    this.events.RemoveAt(index);
                }
            }
        }
    }
}
