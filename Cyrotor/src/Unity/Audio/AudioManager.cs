/*
 * Starts a sound event system in BindServices and, only if it initializes, registers itself as the
 * event, settings and layered music services, applies the stored volumes and starts the menu
 * music. Layered events are kept in a list by name, and musics are a subset of that list with a
 * priority. Each Update advances the system, drops events that stopped and fades a volume layer of
 * each music toward 1 for the lowest priority number and toward 0 for the others. A category's
 * volume is the product of its per-slot values, with the settings in slot 1, and LateUpdate moves
 * the listener to the current receiver.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using UnityEngine;

namespace Cyrotor.Unity.Audio
{
    /// <summary>
    /// Gives the sound services: it starts the sound system (the FMOD stand-in), plays sound events and the layered
    /// events of its database (Databases/Cyrotor.Unity.Audio.LayeredEventDefinition.xml), starts the menu music, fades
    /// the music by priority and applies the volume settings.
    /// </summary>
    public class AudioManager : Manager, IAudioEventService, IAudioLayeredMusicService, IAudioSettingsService
    {
        /// <summary>
        /// The layered music played once the sound system runs (the menu's).
        /// </summary>
        public const string MenuMusicName = "MenuMusic";

        /// <summary>
        /// The priority of the menu music: any other music plays over it.
        /// </summary>
        public const int MenuMusicPriority = 100;

        /// <summary>
        /// The volume slot of the settings; the game sets its own volumes in slot 0 (the slots' volumes multiply).
        /// </summary>
        private const int SettingsVolumeSlot = 1;

        /// <summary>
        /// Seconds a music takes to fade in or out when the best priority changes.
        /// </summary>
        private const float MusicFadeDuration = 2f;

        /// <summary>
        /// The layer used as each music's volume: PlayLayeredMusic sets its starting value and
        /// Update moves it.
        /// </summary>
        protected StaticString eventLayerVolumeName = "Volume";

        /// <summary>
        /// Most play and volume methods return early or return null while this is false.
        /// </summary>
        protected bool fmodSystemInitialized;

        /// <summary>
        /// Every layered event started, music included, looked up by name; Update removes the ones
        /// that stopped.
        /// </summary>
        private readonly List<LayeredEvent> layeredEvents = new List<LayeredEvent>();

        /// <summary>
        /// The layered events played as music, each also in layeredEvents, whose priorities decide
        /// which one is heard.
        /// </summary>
        private readonly List<LayeredEvent> musics = new List<LayeredEvent>();

        /// <summary>
        /// Maps a category name to its slot volumes, kept so that a change in one slot can be
        /// multiplied with the others.
        /// </summary>
        private readonly Dictionary<string, Dictionary<int, float>> categoryVolumes = new Dictionary<string, Dictionary<int, float>>();

        private FMOD.EventSystem eventSystem;

        public float MasterVolume
        {
            // Reads the registry, defaulting to 1, not the volume the system currently applies.
            get { return this.GetVolumeSetting("MasterVolume"); }
            // Stores the value, then applies it to the master category in the settings slot.
            set { this.SetVolumeSetting("MasterVolume", "master", value); }
        }

        public float MusicVolume
        {
            get { return this.GetVolumeSetting("MusicVolume"); }
            set { this.SetVolumeSetting("MusicVolume", "music", value); }
        }

        public float SoundVolume
        {
            get { return this.GetVolumeSetting("SoundVolume"); }
            set { this.SetVolumeSetting("SoundVolume", "sfx", value); }
        }

        /// <summary>
        /// Gets the sound system (nothing is heard: the stand-in keeps what plays).
        /// </summary>
        public FMOD.EventSystem EventSystem
        {
            get { return this.eventSystem; }
        }

        protected IDatabase<LayeredEventDefinition> LayeredEventDatabase { get; private set; }

        protected List<LayeredEvent> LayeredEvents
        {
            get { return this.layeredEvents; }
        }

        public override IEnumerator BindServices()
        {
            yield return base.BindServices();

            this.eventSystem = new FMOD.EventSystem();
            this.fmodSystemInitialized = this.eventSystem.Initialize();
            if (!this.fmodSystemInitialized)
            {
                // On failure no service is registered and the database is not loaded, so code
                // looking up these services does not find them.
                base.SetLastError(ManagerError.None, "The sound system did not start; no sound plays.");
                yield break;
            }

            this.LayeredEventDatabase = Databases.GetDatabase<LayeredEventDefinition>(true);
            Services.AddService<IAudioEventService>(this);
            Services.AddService<IAudioSettingsService>(this);
            Services.AddService<IAudioLayeredMusicService>(this);

            // Applies the saved settings before any music starts, in slot 1 so they multiply with
            // what the game sets in slot 0.
            this.SetCategoryVolume("master", this.MasterVolume, AudioManager.SettingsVolumeSlot);
            this.SetCategoryVolume("music", this.MusicVolume, AudioManager.SettingsVolumeSlot);
            this.SetCategoryVolume("sfx", this.SoundVolume, AudioManager.SettingsVolumeSlot);

            if (this.LayeredEventDatabase.ContainsKey(AudioManager.MenuMusicName))
            {
                // Priority 100 lets any music started with a lower number be heard over the menu
                // music.
                this.PlayLayeredMusic(AudioManager.MenuMusicName, AudioManager.MenuMusicName, AudioManager.MenuMusicPriority);
            }
        }

        #region Sound events

        public FMOD.Event Play2DEvent(string eventName)
        {
            if (!this.fmodSystemInitialized || string.IsNullOrEmpty(eventName))
            {
                return null;
            }

            // A one-shot event given no 3D attributes, so it plays without a world position.
            FMOD.Event soundEvent = this.eventSystem.GetEvent(eventName, false);
            soundEvent.Start();
            return soundEvent;
        }

        public FMOD.Event PlayEvent(string eventName, Vector3 position, bool persistent)
        {
            if (!this.fmodSystemInitialized || string.IsNullOrEmpty(eventName))
            {
                return null;
            }

            // The persistent flag goes to the system, and the position is set before Start so the
            // sound begins in place.
            FMOD.Event soundEvent = this.eventSystem.GetEvent(eventName, persistent);
            soundEvent.Set3DAttributes(position.x, position.y, position.z);
            soundEvent.Start();
            return soundEvent;
        }

        public void StopEvent(FMOD.Event soundEvent, bool immediate)
        {
            if (soundEvent != null)
            {
                soundEvent.Stop(immediate);
            }
        }

        public bool IsEventPlaying(FMOD.Event soundEvent)
        {
            return soundEvent != null && soundEvent.IsPlaying;
        }

        #endregion

        #region Layered events and music

        public LayeredEvent PlayLayeredEvent(LayeredEventDefinition definition, StaticString name)
        {
            if (!this.fmodSystemInitialized || definition == null)
            {
                return null;
            }

            // A layered event already playing under this name is returned whatever definition is
            // passed, so its layers are not reset.
            LayeredEvent layeredEvent = this.FindLayeredEvent(name);
            if (layeredEvent != null)
            {
                return layeredEvent;
            }

            // Uses the definition's EventName, or its Name when that is empty; layer values are
            // set before Start so the sound begins with them.
            FMOD.Event soundEvent = this.eventSystem.GetEvent(string.IsNullOrEmpty(definition.EventName) ? (string)definition.Name : definition.EventName, true);
            if (definition.Layers != null)
            {
                foreach (LayeredEventDefinition.Layer layer in definition.Layers)
                {
                    soundEvent.SetParameter(layer.Name, layer.Value);
                }
            }

            soundEvent.Start();
            layeredEvent = new LayeredEvent(definition, name, soundEvent);
            this.layeredEvents.Add(layeredEvent);
            return layeredEvent;
        }

        public void StopLayeredEvent(StaticString name, bool immediate)
        {
            LayeredEvent layeredEvent = this.FindLayeredEvent(name);
            if (layeredEvent != null)
            {
                // Removed from both lists at once, without waiting for Update to see that it
                // stopped.
                layeredEvent.Event.Stop(immediate);
                this.layeredEvents.Remove(layeredEvent);
                this.musics.Remove(layeredEvent);
            }
        }

        public void SetLayerValue(StaticString name, StaticString layerName, float value)
        {
            LayeredEvent layeredEvent = this.FindLayeredEvent(name);
            if (layeredEvent != null)
            {
                layeredEvent.SetLayerValue(layerName, value);
            }
        }

        public LayeredEvent PlayLayeredMusic(string definitionName, string name, int priority)
        {
            LayeredEventDefinition definition;
            // Returns null with a log when the database is missing, the name is unknown or the row
            // is a plain layered event rather than a music.
            if (this.LayeredEventDatabase == null || !this.LayeredEventDatabase.TryGetValue(definitionName, out definition) || !(definition is LayeredMusicDefinition))
            {
                Diagnostics.Diagnostics.Log("[AudioManager] No layered music is named {0}.", definitionName);
                return null;
            }

            return this.PlayLayeredMusic((LayeredMusicDefinition)definition, name, priority);
        }

        /// <summary>
        /// Plays a music under a name (or gives the one of that name that plays) at a priority. It starts heard when
        /// its priority is the best, else silent.
        /// </summary>
        public LayeredEvent PlayLayeredMusic(LayeredMusicDefinition definition, string name, int priority)
        {
            LayeredEvent music = this.FindLayeredEvent(name);
            if (music == null)
            {
                music = this.PlayLayeredEvent(definition, name);
                if (music == null)
                {
                    return null;
                }

                // The best priority is read before this music joins the list; with none playing it
                // is int.MaxValue, so any lower priority starts at full volume. Example: the menu
                // music plays at 100; a music at 50 starts at 1 and Update fades the menu music to
                // 0 over two seconds, while one at 150 starts at 0 and stays silent.
                music.SetLayerValue(this.eventLayerVolumeName, priority <= this.GetBestMusicPriority() && priority != int.MaxValue ? 1f : 0f);
                this.musics.Add(music);
            }

            // For a music already playing under this name only the priority changes; its volume
            // then fades toward the new target in Update.
            music.Priority = priority;
            return music;
        }

        public void SetLayeredMusicPriority(LayeredEvent music, int priority)
        {
            if (music != null)
            {
                // No volume changes here; Update fades each music toward what the new order gives.
                music.Priority = priority;
            }
        }

        public bool IsMusicPlaying(string name)
        {
            LayeredEvent music = this.FindLayeredEvent(name);
            // A layered event of that name that is not in musics counts as no music playing.
            return music != null && this.musics.Contains(music) && music.IsPlaying;
        }

        public void StopMusic(string name)
        {
            this.StopLayeredEvent(name, false);
        }

        #endregion

        #region Volumes

        /// <summary>
        /// Sets a category's volume in a slot; the category's volume is the product of its slots' volumes.
        /// </summary>
        public void SetCategoryVolume(string category, float volume, int slot)
        {
            // Nothing is recorded before the system starts; a setting changed then reaches the
            // system only through the registry values BindServices reads.
            if (!this.fmodSystemInitialized)
            {
                return;
            }

            Dictionary<int, float> slots;
            if (!this.categoryVolumes.TryGetValue(category, out slots))
            {
                slots = new Dictionary<int, float>();
                this.categoryVolumes.Add(category, slots);
            }

            // Example: the game sets music to 0.5 in slot 0 and the settings 0.8 in slot 1, giving
            // 0.4; a volume of 1.5 is first clamped to 1.
            slots[slot] = Mathf.Clamp01(volume);
            float product = 1f;
            foreach (float slotVolume in slots.Values)
            {
                product *= slotVolume;
            }

            this.eventSystem.SetCategoryVolume(category, product);
        }

        public void SetAmbientReverb(string presetName)
        {
            if (this.fmodSystemInitialized)
            {
                this.eventSystem.AmbientReverbPreset = presetName;
            }
        }

        #endregion

        protected virtual void Update()
        {
            if (!this.fmodSystemInitialized)
            {
                return;
            }

            this.eventSystem.Update();
            // Dropping stopped events here keeps FindLayeredEvent from returning a finished event
            // and keeps finished musics out of the best priority.
            this.layeredEvents.RemoveAll(layeredEvent => !layeredEvent.IsPlaying);
            this.musics.RemoveAll(music => !music.IsPlaying);

            // The music of the best priority fades in, the others out.
            int bestPriority = this.GetBestMusicPriority();
            // A full fade from 0 to 1 takes MusicFadeDuration seconds whatever the frame rate; at
            // 60 frames a second each step is about 0.0083.
            float step = Time.deltaTime / AudioManager.MusicFadeDuration;
            foreach (LayeredEvent music in this.musics)
            {
                // Every music sharing the best priority fades in, so two with equal numbers are
                // both heard; a music at int.MaxValue always fades out.
                float target = music.Priority == bestPriority && music.Priority != int.MaxValue ? 1f : 0f;
                music.SetLayerValue(this.eventLayerVolumeName, Mathf.MoveTowards(music.GetLayerValue(this.eventLayerVolumeName), target, step));
            }
        }

        /// <summary>
        /// Places the listener where the receiver is.
        /// </summary>
        protected virtual void LateUpdate()
        {
            // Runs after Update; with no receiver enabled the listener keeps its last position.
            if (this.fmodSystemInitialized && AudioReceiver.Current != null)
            {
                Vector3 position = AudioReceiver.Current.transform.position;
                this.eventSystem.Set3DListenerAttributes(position.x, position.y, position.z);
            }
        }

        private LayeredEvent FindLayeredEvent(StaticString name)
        {
            return this.layeredEvents.Find(layeredEvent => layeredEvent.Name == name);
        }

        private int GetBestMusicPriority()
        {
            // Stays int.MaxValue when no music plays, which the callers treat as no music to hear.
            int best = int.MaxValue;
            foreach (LayeredEvent music in this.musics)
            {
                best = System.Math.Min(best, music.Priority);
            }

            return best;
        }

        private float GetVolumeSetting(string name)
        {
            // A missing key gives full volume.
            return Framework.Application.Registry.GetValue<float>("Settings/Audio/" + name, 1f);
        }

        private void SetVolumeSetting(string name, string category, float value)
        {
            Framework.Application.Registry.SetValue<float>("Settings/Audio/" + name, value);
            this.SetCategoryVolume(category, value, AudioManager.SettingsVolumeSlot);
        }
    }
}
