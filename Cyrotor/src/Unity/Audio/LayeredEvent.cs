namespace Cyrotor.Unity.Audio
{
    /// <summary>
    /// A layered event that plays: its sound event and the values of its layers.
    /// </summary>
    public class LayeredEvent
    {
        public LayeredEvent(LayeredEventDefinition definition, StaticString name, FMOD.Event soundEvent)
        {
            this.Definition = definition;
            this.Name = name;
            this.Event = soundEvent;
        }

        public LayeredEventDefinition Definition { get; private set; }

        public StaticString Name { get; private set; }

        public FMOD.Event Event { get; private set; }

        /// <summary>
        /// The priority of a music (the lowest number is heard; int.MaxValue is pushed out).
        /// </summary>
        public int Priority { get; internal set; }

        public bool IsPlaying
        {
            get { return this.Event.IsPlaying; }
        }

        public float GetLayerValue(StaticString layerName)
        {
            return this.Event.GetParameter(layerName);
        }

        public void SetLayerValue(StaticString layerName, float value)
        {
            this.Event.SetParameter(layerName, value);
        }

        /// <summary>
        /// Releases the event's sustain point: the music goes on to its end part.
        /// </summary>
        public void KeyOff()
        {
            this.Event.KeyOff();
        }
    }
}
