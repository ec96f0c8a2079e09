/*
 * Pools and drives particle and sound effects for the world view, handing callers numeric ids
 * instead of objects. Get looks a name up in the DefaultFxDefinition database, reuses a pooled
 * instance of that name or instantiates its prefab, and records it in alreadyAttributedFxs under a
 * new id. Play, Stop, IsLooping, SetSoundEventName and TryGetTransform all act through that id and
 * do nothing useful for an unknown one. Stop, whether a caller or Update triggers it, moves the
 * instance into availableFxs, where it waits for reuse until it has sat unused longer than
 * TimeOutForDeletion and is destroyed.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

using Cyrotor.Diagnostics;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Game;
using FMOD;


[Tag("Fx")]
public class FxManager : WorldViewTechniqueAncillary, IService, IFxService
{
   /// <summary>
   /// Get also returns 0 on failure. The counter only grows, so no id is handed out twice, and a
   /// pooled instance gets a different id each time it is reused.
   /// </summary>
   protected ulong nextAvailableFxId = 1; // start at 1 because 0 means that we don't care for the sound

   /// <summary>
   /// One live or pooled effect: the spawned prefab with its particle systems when the definition
   /// has a prefab path, the sound settings copied from the definition, and the FMOD handle of the
   /// last sound started.
   /// </summary>
   protected class InstantiatedFx
   {
      public StaticString Name;
      public ulong FxId;
      /// <summary>
      /// Time.time when the instance entered the pool; DeleteUnusedFxs compares it against
      /// TimeOutForDeletion.
      /// </summary>
      public float TimeAtSetToAvailable;
      public GameObject InstantiatedFxPrefab;
      public ParticleSystem[] ParticuleSystems;
      /// <summary>
      /// Handle of the sound PlaySound last started. While it is set, a persistent sound is not
      /// started again; StopSound clears it only after stopping an event that was still playing.
      /// </summary>
      public FMOD.Event SoundEvent;
      public string SoundEventName;
      public bool StopSoundImmediate;
      public bool IsSoundPersistent;
      public AudioEmitter AudioEmitter;
      public DefaultFxDefinition DefaultFxDefinition;

      public InstantiatedFx()
      {
         this.InstantiatedFxPrefab = null;
         this.ParticuleSystems = null;
         this.SoundEvent = null;
         this.Name = string.Empty;
         this.FxId = 0;
      }
   }

   protected IDatabase<DefaultFxDefinition> defaultFxDatabase;

   /// <summary>
   /// Pool keyed by effect name. Each list is in the order instances were returned, so index 0 has
   /// waited longest and the last entry is the most recent.
   /// </summary>
   protected Dictionary<StaticString, List<InstantiatedFx>> availableFxs;

   /// <summary>
   /// Instances currently handed out, keyed by id; an id works only while its entry is here.
   /// </summary>
   protected Dictionary<ulong, InstantiatedFx> alreadyAttributedFxs;

   /// <summary>
   /// Seconds an instance may wait in the pool before DeleteUnusedFxs destroys it.
   /// </summary>
   protected const float TimeOutForDeletion = 30f;

   public FxManager()
   {
      this.availableFxs = new Dictionary<StaticString, List<InstantiatedFx>>();
      this.alreadyAttributedFxs = new Dictionary<ulong, InstantiatedFx>();
      // The database is fetched here and fetched again in Ignite.
      this.defaultFxDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<DefaultFxDefinition>();
   }

   #region IFxService implementation

   /// <summary>
   /// Reuses the most recently pooled instance of this name, or builds a new one, and gives it a
   /// fresh id; returns 0 if the name is unknown or the prefab fails its checks.
   /// </summary>
   ulong IFxService.Get(string fxName, AudioEmitter audioEmitter)
   {
      InstantiatedFx instantiatedFx = null;

      // get it from available
      List<InstantiatedFx> availablesInstantiatedFx;
      // Taking the last entry reuses the most recently returned instance and leaves the oldest at
      // the front, where DeleteUnusedFxs expires them.
      if (this.availableFxs.TryGetValue(fxName, out availablesInstantiatedFx) && availablesInstantiatedFx != null && availablesInstantiatedFx.Count > 0)
      {
         instantiatedFx = availablesInstantiatedFx.ElementAt(availablesInstantiatedFx.Count - 1);
         availablesInstantiatedFx.Remove(instantiatedFx);
         instantiatedFx.FxId = this.GenerateFxId();
      }

      if (instantiatedFx == null)
      {
         DefaultFxDefinition currentFx;

         // A name with no definition yields 0 without creating anything.
         if (this.defaultFxDatabase.TryGetValue(fxName, out currentFx) == false)
         {
            return 0;
         }

         instantiatedFx = this.InstantiateFx(currentFx);
         if (instantiatedFx == null)
         {
            return 0;
         }

         instantiatedFx.FxId = this.GenerateFxId();
      }

      instantiatedFx.AudioEmitter = audioEmitter;
      // Dictionary.Add throws on a repeated key; ids from GenerateFxId never repeat, so this
      // cannot collide.
      this.alreadyAttributedFxs.Add(instantiatedFx.FxId, instantiatedFx);

      return instantiatedFx.FxId;
   }

   /// <summary>
   /// True when the id is handed out and any of its particle systems loops or its sound is
   /// persistent; an unknown id gives false.
   /// </summary>
   bool IFxService.IsLooping(ulong fxID)
   {
      InstantiatedFx instantiatedFx;
      if (this.alreadyAttributedFxs.TryGetValue(fxID, out instantiatedFx))
      {
         if (this.IsVfxValid(instantiatedFx) == true)
         {
            for (int i = 0; i < instantiatedFx.ParticuleSystems.Length; i++)
            {
               if (instantiatedFx.ParticuleSystems[i].loop)
               {
                  return true;
               }
            }
         }

         if (instantiatedFx.IsSoundPersistent)
         {
            return true;
         }
      }

      return false;
   }

   /// <summary>
   /// Play may be called again on a live id: particles restart from clear, a one-shot sound starts
   /// again, and a persistent sound already held is not restarted.
   /// </summary>
   void IFxService.Play(ulong fxID)
   {
      InstantiatedFx instantiatedFx;
      if (!this.alreadyAttributedFxs.TryGetValue(fxID, out instantiatedFx))
      {
         return;
      }

      // play every particule system
      this.PlayVfx(instantiatedFx);
      this.PlaySound(instantiatedFx);
   }

   void IFxService.SetSoundEventName(ulong fxID, string soundEventName)
   {
      InstantiatedFx instantiatedFx;
      if (!this.alreadyAttributedFxs.TryGetValue(fxID, out instantiatedFx))
      {
         return;
      }

      // Takes effect at the next PlaySound. A pooled instance keeps the name set here when reused;
      // only a freshly built instance takes the definition's name.
      instantiatedFx.SoundEventName = soundEventName;
   }

   /// <summary>
   /// Stopping moves the instance back to the pool, so the id is no longer valid afterwards; Get
   /// hands the same instance out again under a new id.
   /// </summary>
   void IFxService.Stop(ulong fxID)
   {
      InstantiatedFx instantiatedFx;
      if (!this.alreadyAttributedFxs.TryGetValue(fxID, out instantiatedFx))
      {
         return;
      }

      // stop every particule system
      this.StopVfx(instantiatedFx);
      this.StopSound(instantiatedFx);

      this.alreadyAttributedFxs.Remove(instantiatedFx.FxId);
      this.AddToAvailableFx(instantiatedFx);
   }

   /// <summary>
   /// Gives the prefab's transform when a prefab exists, otherwise the audio emitter's transform
   /// for a sound-only effect; false when the id is unknown or neither exists.
   /// </summary>
   bool IFxService.TryGetTransform(ulong fxID, out Transform transform)
   {
      InstantiatedFx instantiatedFx;
      if (this.alreadyAttributedFxs.TryGetValue(fxID, out instantiatedFx))
      {
         if (instantiatedFx.InstantiatedFxPrefab == null)
         {
            if (instantiatedFx.AudioEmitter != null)
            {
               transform = instantiatedFx.AudioEmitter.transform;
               return true;
            }
         }
         else
         {
            transform = instantiatedFx.InstantiatedFxPrefab.transform;
            return true;
         }
      }

      transform = null;
      return false;
   }

   #endregion

   #region IService implementation

   public override IEnumerator BindServices(IServiceContainer serviceContainer)
   {
      yield return base.BindServices(serviceContainer);
      serviceContainer.AddService<IFxService>(this);
   }

   public override IEnumerator Ignite(IServiceContainer serviceContainer)
   {
      // Replaces the database taken in the constructor, after the base ignition has finished.
      yield return base.Ignite(serviceContainer);

      this.defaultFxDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<DefaultFxDefinition>();
   }

   #endregion

   #region Updatable implementation

   /// <summary>
   /// DeleteUnusedFxs runs first and drops handed-out entries that fail IsVfxValid and have no
   /// playing sound, which includes sound-only effects once their sound ends.
   /// StopFxIfItIsAlreadyFinished then pools only entries that still have valid particles, once
   /// those particles and any sound have ended.
   /// </summary>
   public void Update()
   {
      this.DeleteUnusedFxs();
      this.StopFxIfItIsAlreadyFinished();
   }

   #endregion

   /// <summary>
   /// Stamps the return time and appends, keeping each name's list ordered by time so
   /// DeleteUnusedFxs can expire from the front.
   /// </summary>
   protected void AddToAvailableFx(InstantiatedFx instantiatedFx)
   {
      List<InstantiatedFx> listFx;
      if (!this.availableFxs.TryGetValue(instantiatedFx.Name, out listFx))
      {
         listFx = new List<InstantiatedFx>();
         this.availableFxs.Add(instantiatedFx.Name, listFx);
      }

      instantiatedFx.TimeAtSetToAvailable = Time.time;
      listFx.Add(instantiatedFx);
   }

   /// <summary>
   /// Two passes. Handed-out entries with unusable particles and no playing sound are destroyed and
   /// their ids forgotten, so later calls with those ids do nothing. Pooled entries older than
   /// TimeOutForDeletion are then destroyed, and names whose list ends up empty are removed.
   /// </summary>
   protected void DeleteUnusedFxs()
   {
      // remove from attributed fx
      List<ulong> fxIdToDelete = new List<ulong>();
      foreach (KeyValuePair<ulong, InstantiatedFx> pair in this.alreadyAttributedFxs)
      {
         InstantiatedFx instantiatedFx = pair.Value;
         if (this.IsVfxValid(instantiatedFx) == false)
         {
            if (this.IsSoundStillPlaying(instantiatedFx) == false)
            {
               if (instantiatedFx.InstantiatedFxPrefab != null)
               {
                  instantiatedFx.InstantiatedFxPrefab.transform.parent = null;
                  UnityEngine.Object.DestroyImmediate(instantiatedFx.InstantiatedFxPrefab);
               }
               fxIdToDelete.Add(pair.Key);
            }
         }
      }
      // Removal is deferred to after the loop because a Dictionary cannot be changed while it is
      // being enumerated.
      for (int i = 0; i < fxIdToDelete.Count; i++)
      {
         this.alreadyAttributedFxs.Remove(fxIdToDelete[i]);
      }

      // check available fx to build a list of those to delete
      List<StaticString> listOfStaticStringToDelete = new List<StaticString>();

      foreach (KeyValuePair<StaticString, List<InstantiatedFx>> pairAvailableFxs in this.availableFxs)
      {
         List<InstantiatedFx> instantiatedFxs = pairAvailableFxs.Value;
         if (instantiatedFxs != null && instantiatedFxs.Count > 0)
         {
            // Lists are ordered by return time, so the loop stops at the first entry still young
            // enough. Example: at Time.time 100 with entries returned at 60, 65 and 80, the first
            // two are 40 and 35 seconds old and are destroyed; the one at 80 is 20 seconds old and
            // stays.
            while (instantiatedFxs.Count > 0 && Time.time - instantiatedFxs[0].TimeAtSetToAvailable > TimeOutForDeletion)
            {
               var currentInstantiatedFx = instantiatedFxs[0];
               if (currentInstantiatedFx.InstantiatedFxPrefab != null)
               {
                  currentInstantiatedFx.InstantiatedFxPrefab.transform.parent = null;
                  UnityEngine.Object.DestroyImmediate(currentInstantiatedFx.InstantiatedFxPrefab);
               }
               // remove the first element
               instantiatedFxs.RemoveAt(0);
            }
         }

         if (instantiatedFxs == null || instantiatedFxs.Count == 0)
         {
            listOfStaticStringToDelete.Add(pairAvailableFxs.Key);
         }
      }

      // now really delete them
      for (int i = 0; i < listOfStaticStringToDelete.Count; i++)
      {
         this.availableFxs.Remove(listOfStaticStringToDelete[i]);
      }
   }

   protected ulong GenerateFxId()
   {
      // Post-increment returns the current value and then advances, so the first id is 1.
      return this.nextAvailableFxId++;
   }

   /// <summary>
   /// With a prefab path, loads the prefab from Resources, parents the copy under the manager and
   /// collects particle systems from all its children. Returns null, destroying the copy, when
   /// there are none or one fails the check below. With no path, the instance is sound-only and has
   /// no prefab.
   /// </summary>
   protected InstantiatedFx InstantiateFx(DefaultFxDefinition currentFx)
   {
      InstantiatedFx instantiatedFx = new InstantiatedFx();
      instantiatedFx.Name = currentFx.Name;
      instantiatedFx.DefaultFxDefinition = currentFx;

      if (string.IsNullOrEmpty(currentFx.XmlSerializableFxPrefabPath) == false)
      {
         instantiatedFx.InstantiatedFxPrefab = (GameObject.Instantiate(Resources.Load(currentFx.XmlSerializableFxPrefabPath)) as GameObject);

         // do checkup
         if (instantiatedFx.InstantiatedFxPrefab == null)
         {
            return null;
         }
         instantiatedFx.InstantiatedFxPrefab.transform.parent = this.transform;

         ParticleSystem[] particles = instantiatedFx.InstantiatedFxPrefab.GetComponentsInChildren<ParticleSystem>();
         instantiatedFx.ParticuleSystems = new ParticleSystem[particles.Length];
         for (int particleIndex = 0; particleIndex < particles.Length; particleIndex++)
         {
            instantiatedFx.ParticuleSystems[particleIndex] = particles[particleIndex];
         }

         if (instantiatedFx.ParticuleSystems.Length == 0)
         {
            UnityEngine.Object.DestroyImmediate(instantiatedFx.InstantiatedFxPrefab);
            return null;
         }
            
         // you need a particle system on each child
         if (instantiatedFx.ParticuleSystems.Count(match => match.particleSystem == null) > 0)
         {
            UnityEngine.Object.DestroyImmediate(instantiatedFx.InstantiatedFxPrefab);
            return null;
         }
      }

      // Sound settings are copied whether or not a prefab was built.
      instantiatedFx.SoundEventName = currentFx.SoundEventName;
      instantiatedFx.IsSoundPersistent = currentFx.IsSoundPersistent;
      instantiatedFx.StopSoundImmediate = currentFx.StopSoundImmediate;

      return instantiatedFx;
   }

   /// <summary>
   /// Counts as playing only when a sound name, an emitter and a started handle are all present and
   /// the audio service reports the event playing; anything missing counts as silent.
   /// </summary>
   protected bool IsSoundStillPlaying(InstantiatedFx instantiatedFx)
   {
      if (string.IsNullOrEmpty(instantiatedFx.SoundEventName) == false && instantiatedFx.AudioEmitter != null && instantiatedFx.SoundEvent != null)
      {
         var audioEventService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Audio.IAudioEventService>();
         return audioEventService.IsEventPlaying(instantiatedFx.SoundEvent);
      }
      return false;
   }

   /// <summary>
   /// True only when the definition has a prefab path and the prefab and every stored particle
   /// system still exist; a sound-only instance is always invalid here.
   /// </summary>
   protected bool IsVfxValid(InstantiatedFx instantiatedFx)
   {
      if (instantiatedFx == null)
      {
         return false;
      }

      if (string.IsNullOrEmpty(instantiatedFx.DefaultFxDefinition.XmlSerializableFxPrefabPath) == false)
      {
         if (instantiatedFx.InstantiatedFxPrefab == null || instantiatedFx.ParticuleSystems == null || instantiatedFx.ParticuleSystems.Length == 0)
         {
            return false;
         }

         for (int particleIndex = 0; particleIndex < instantiatedFx.ParticuleSystems.Length; particleIndex++)
         {
            if (instantiatedFx.ParticuleSystems[particleIndex] == null)
            {
               return false;
            }
         }

         return true;
      }
      return false;
   }

   /// <summary>
   /// A looping system counts as still playing even when stopped, so an effect with any looping
   /// system is never stopped by StopFxIfItIsAlreadyFinished.
   /// </summary>
   protected bool IsVfxStillPlaying(InstantiatedFx instantiatedFx)
   {
      bool isStillPlaying = false;
      if (this.IsVfxValid(instantiatedFx) == true)
      {
         for (int particleIndex = 0; particleIndex < instantiatedFx.ParticuleSystems.Length; particleIndex++)
         {
            if (instantiatedFx.ParticuleSystems[particleIndex].loop || instantiatedFx.ParticuleSystems[particleIndex].isPlaying)
            {
               isStillPlaying = true;
               break;
            }
         }
      }
      return isStillPlaying;
   }

   /// <summary>
   /// Does nothing without a sound name or emitter. A persistent sound starts only when no handle
   /// is held; a one-shot sound starts on every call and replaces the stored handle.
   /// </summary>
   protected void PlaySound(InstantiatedFx instantiatedFx)
   {
      // sound
      if (string.IsNullOrEmpty(instantiatedFx.SoundEventName) == false)
      {
         if (instantiatedFx.AudioEmitter == null)
         {
            // nothing we can do here, something is probably wrong
            return;
         }

         if (instantiatedFx.IsSoundPersistent)
         {
            // check if we are already playing it
            if (instantiatedFx.SoundEvent == null)
            {
               instantiatedFx.SoundEvent = instantiatedFx.AudioEmitter.PlayPersistantEvent(instantiatedFx.SoundEventName);
            }
         }
         else
         {
            instantiatedFx.SoundEvent = instantiatedFx.AudioEmitter.PlayEvent(instantiatedFx.SoundEventName);
         }
      }
   }

   /// <summary>
   /// Reactivates the prefab that StopVfx deactivated on pooling. Each system is cleared before
   /// playing, so a reused instance shows no particles left from its last use.
   /// </summary>
   protected void PlayVfx(InstantiatedFx instantiatedFx)
   {
      // ps
      if (this.IsVfxValid(instantiatedFx))
      {
         instantiatedFx.InstantiatedFxPrefab.SetActive(true);

         for (int particleIndex = 0; particleIndex < instantiatedFx.ParticuleSystems.Length; particleIndex++)
         {
            if (instantiatedFx.ParticuleSystems[particleIndex] != null)
            {
               instantiatedFx.ParticuleSystems[particleIndex].Clear();
               instantiatedFx.ParticuleSystems[particleIndex].Play();
            }
         }
      }
   }

   /// <summary>
   /// Looping particles or a sound still playing keep an entry alive; every other entry is stopped
   /// through IFxService.Stop, which pools it.
   /// </summary>
   protected void StopFxIfItIsAlreadyFinished()
   {
      // check alreay attributed fx
      List<ulong> listOfKeysToDelete = new List<ulong>();
      foreach (KeyValuePair<ulong, InstantiatedFx> pair in this.alreadyAttributedFxs)
      {
         InstantiatedFx instantiatedFx = pair.Value;
         bool isStillPlaying = this.IsVfxStillPlaying(instantiatedFx);

         if (isStillPlaying == false)
         {
            if (this.IsSoundStillPlaying(instantiatedFx) == false)
            {
               listOfKeysToDelete.Add(instantiatedFx.FxId);
            }
         }
      }

      // Stop removes entries from alreadyAttributedFxs, so it is called only once the enumeration
      // above has finished.
      for (int i = 0; i < listOfKeysToDelete.Count; i++)
      {
         (this as IFxService).Stop(listOfKeysToDelete[i]);
      }
   }

   /// <summary>
   /// Stops only an event that is still playing, a persistent one by name and a one-shot by handle,
   /// honoring StopSoundImmediate. The handle is cleared only on that path.
   /// </summary>
   protected void StopSound(InstantiatedFx instantiatedFx)
   {
      if (string.IsNullOrEmpty(instantiatedFx.SoundEventName) == true || instantiatedFx.AudioEmitter == null || instantiatedFx.SoundEvent == null)
      {
         return;
      }

      var audioEventService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Audio.IAudioEventService>();
      if (audioEventService.IsEventPlaying(instantiatedFx.SoundEvent) == false)
      {
         return;
      }

      if (instantiatedFx.IsSoundPersistent)
      {
         instantiatedFx.AudioEmitter.StopPersistentEvent(instantiatedFx.SoundEventName, instantiatedFx.StopSoundImmediate);
      }
      else
      {
         instantiatedFx.AudioEmitter.StopEvent(instantiatedFx.SoundEvent, instantiatedFx.StopSoundImmediate);
      }
      instantiatedFx.SoundEvent = null;
   }

   /// <summary>
   /// Stops every system, then deactivates the prefab so the pooled instance stays hidden until
   /// PlayVfx.
   /// </summary>
   protected void StopVfx(InstantiatedFx instantiatedFx)
   {
      // stop them
      if (IsVfxValid(instantiatedFx))
      {
         for (int particleIndex = 0; particleIndex < instantiatedFx.ParticuleSystems.Length; particleIndex++)
         {
            if (instantiatedFx.ParticuleSystems[particleIndex] != null)
            {
               instantiatedFx.ParticuleSystems[particleIndex].Stop();
            }
         }
         instantiatedFx.InstantiatedFxPrefab.SetActive(false);
      }
   }
}
