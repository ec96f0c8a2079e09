/*
 * Plays sound events at the object's transform position through the audio event service, which
 * Start waits for frame by frame before marking the emitter ready; until then every play call
 * returns null. Persistent events are kept one per name, so asking again for one that still plays
 * returns the same instance. Automatic events are persistent ones that OnEnable resumes or
 * restarts and OnDisable pauses, and OnDestroy stops every kept event.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Audio
{
    /// <summary>
    /// Plays sound events at its object's place: its automatic events (looping, from the start while enabled, paused
    /// while disabled) and the events asked of it, once or persistent (one instance a name, until it is stopped).
    /// </summary>
    public class AudioEmitter : Behaviour
    {
        /// <summary>
        /// The events that play by themselves (set on the object).
        /// </summary>
        public string[] AutomaticEventNames = new string[0];

        protected bool playAutomaticEventsAtStart = true;

        /// <summary>
        /// Maps an event name to its last persistent instance; an entry can hold an event that has
        /// since finished, which the play methods check with IsPlaying.
        /// </summary>
        private readonly Dictionary<string, FMOD.Event> persistentEvents = new Dictionary<string, FMOD.Event>();

        private IAudioEventService audioEventService;

        /// <summary>
        /// Gets whether the sound service was found (at start).
        /// </summary>
        public bool IsReady { get; private set; }

        public FMOD.Event PlayEvent(string eventName)
        {
            return this.IsReady ? this.audioEventService.PlayEvent(eventName, this.transform.position, false) : null;
        }

        public FMOD.Event PlayPersistantEvent(string eventName)
        {
            if (!this.IsReady)
            {
                return null;
            }

            FMOD.Event soundEvent;
            // A missing entry or a finished event starts a new looping instance that replaces the
            // entry; one still playing is returned as is.
            if (!this.persistentEvents.TryGetValue(eventName, out soundEvent) || !soundEvent.IsPlaying)
            {
                soundEvent = this.audioEventService.PlayEvent(eventName, this.transform.position, true);
                this.persistentEvents[eventName] = soundEvent;
            }

            return soundEvent;
        }

        public void StopEvent(FMOD.Event soundEvent, bool immediate)
        {
            if (this.IsReady)
            {
                this.audioEventService.StopEvent(soundEvent, immediate);
            }
        }

        public void StopPersistentEvent(string eventName, bool immediate)
        {
            FMOD.Event soundEvent;
            // The entry is removed even before the service is ready, in which case StopEvent
            // leaves the event itself untouched.
            if (this.persistentEvents.TryGetValue(eventName, out soundEvent))
            {
                this.persistentEvents.Remove(eventName);
                this.StopEvent(soundEvent, immediate);
            }
        }

        /// <summary>
        /// Plays the automatic events, resuming those that were paused.
        /// </summary>
        public void PlayAutomaticEvents()
        {
            foreach (string eventName in this.AutomaticEventNames)
            {
                FMOD.Event soundEvent;
                // A kept event that still plays was only paused, so it is resumed rather than
                // started twice; otherwise PlayPersistantEvent starts it anew.
                if (this.persistentEvents.TryGetValue(eventName, out soundEvent) && soundEvent.IsPlaying)
                {
                    soundEvent.SetPaused(false);
                }
                else
                {
                    this.PlayPersistantEvent(eventName);
                }
            }
        }

        public void PauseAutomaticEvents()
        {
            foreach (string eventName in this.AutomaticEventNames)
            {
                FMOD.Event soundEvent;
                if (this.persistentEvents.TryGetValue(eventName, out soundEvent))
                {
                    soundEvent.SetPaused(true);
                }
            }
        }

        protected override IEnumerator Start()
        {
            yield return base.Start();
            // Assigns and tests the service in one step, waiting one frame per try until it is
            // registered.
            while ((this.audioEventService = Services.GetService<IAudioEventService>()) == null)
            {
                yield return null;
            }

            this.IsReady = true;
            // OnEnable did nothing while the service was missing, so the first play happens here,
            // but only for an enabled emitter; a disabled one plays its events on its next
            // OnEnable.
            if (this.playAutomaticEventsAtStart && this.enabled)
            {
                this.PlayAutomaticEvents();
            }
        }

        protected virtual void OnEnable()
        {
            if (this.IsReady)
            {
                this.PlayAutomaticEvents();
            }
        }

        protected virtual void OnDisable()
        {
            if (this.IsReady)
            {
                this.PauseAutomaticEvents();
            }
        }

        protected virtual void OnDestroy()
        {
            // Each kept event goes through StopEvent, so nothing is stopped if the service was
            // never found, though the dictionary is still emptied.
            foreach (FMOD.Event soundEvent in new List<FMOD.Event>(this.persistentEvents.Values))
            {
                this.StopEvent(soundEvent, true);
            }

            this.persistentEvents.Clear();
        }
    }
}
