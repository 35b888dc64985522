/*
 * Pools visual and sound effects by definition name and gives callers numeric ids to drive them.
 * Get reuses the most recently returned pooled instance for the name or builds one from the
 * DefaultFx database, gives it a fresh id and files it in alreadyAttributedFxs; the other
 * IFxService calls look it up by that id. Stop halts it and moves it back into availableFxs.
 * Update destroys attributed instances with neither valid visuals nor a playing sound, stops
 * finished ones, and destroys pooled ones past TimeOutForDeletion. After Releasing, the calls that
 * check outOfOrder do nothing.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;

using Cyrotor.Unity.Framework;

using Cyrotor.Unity.Audio;

[Cyrotor.Diagnostics.Tag("Fx")]
public class FxManager : WorldViewTechniqueAncillary, IService, IFxService
{
   //---------------------------------------------------------------------------
   #region Temp structures

   /// <summary>
   /// This class is used to save instantiated Fx information and retrieve it when we start an new FxService.Play with this name value.
   /// All Instantiate fx which are not use for more than TimeOutForDeletion will be destroy.
   /// </summary>
   protected class InstantiatedFx
   {
      /// <summary>
      /// Definition name; AddToAvailableFx files the instance under it so Get can reuse it for the
      /// same fx.
      /// </summary>
      public StaticString Name;
      /// <summary>
      /// Replaced on every Get; it is also this instance's key in alreadyAttributedFxs.
      /// </summary>
      public ulong FxId;
      /// <summary>
      /// Written by AddToAvailableFx; DeleteUnusedFxs compares Time.time against it and
      /// TimeOutForDeletion.
      /// </summary>
      public float TimeAtSetToAvailable;
      public GameObject InstantiatedFxPrefab;
      /// <summary>
      /// Particle systems found under the instantiated prefab; left null for definitions without a
      /// prefab path.
      /// </summary>
      public ParticleSystem[] ParticuleSystems;
      /// <summary>
      /// Handle of the last started sound; StopSound sets it back to null, and while a persistent
      /// sound holds it PlaySound will not start another.
      /// </summary>
      public FMOD.Event SoundEvent;
      public string SoundEventName;
      public bool StopSoundImmediate;
      public bool IsSoundPersistent;
      /// <summary>
      /// Set by each Get from the caller; sounds play through it and TryGetTransform falls back to
      /// its transform.
      /// </summary>
      public AudioEmitter AudioEmitter;
      public DefaultFxDefinition DefaultFxDefinition;

      public InstantiatedFx()
      {
         InstantiatedFxPrefab = null;
         ParticuleSystems = null;
         SoundEvent = null;
         Name = string.Empty;
         FxId = 0;
      }
   }

   #endregion
   //---------------------------------------------------------------------------
   #region Vars

   protected const float TimeOutForDeletion = 30.0f;

   /// <summary>
   /// Starts at 1, so 0, which Get returns on failure, is not handed out as an id.
   /// </summary>
   protected ulong nextAvailableFxId = 1;
   protected IDatabase<DefaultFxDefinition> defaultFxDatabase;

   // available fx are fx not in use at the moment with same unique name.
   protected Dictionary<StaticString, List<InstantiatedFx>> availableFxs;

   // Already Attributed Fxs is all Fx which were attributed and not: play, scale, stopped.
   protected Dictionary<ulong, InstantiatedFx> alreadyAttributedFxs;

   private bool outOfOrder = false;

   #endregion
   //---------------------------------------------------------------------------
   #region Public Methods

   public FxManager()
      : base()
   {
      this.availableFxs = new Dictionary<StaticString, List<InstantiatedFx>>();
      this.alreadyAttributedFxs = new Dictionary<ulong, InstantiatedFx>();
      this.defaultFxDatabase = Databases.GetDatabase<DefaultFxDefinition>(true);
   }

   ulong IFxService.Get(string fxName, AudioEmitter audioEmitter)
   {
      if (outOfOrder)
      {
         return 0;
      }

      InstantiatedFx instantiatedFx = null;
      // Takes the last entry of the pooled list, so the most recently returned instance is handed
      // out first.
      if (this.availableFxs.TryGetValue(fxName, out List<InstantiatedFx> instantiatedFxs) == true && instantiatedFxs != null && instantiatedFxs.Count > 0)
      {
         // Retrieve the last of list : it is the last instantiated fx use.
         instantiatedFx = instantiatedFxs.ElementAt(instantiatedFxs.Count - 1);
         
         // remove from available list
         instantiatedFxs.Remove(instantiatedFx);
      }

      if (instantiatedFx == null)
      {
         // we didn't find a non-attributed-already Fx, so we must instanciate one.
         if (this.defaultFxDatabase.TryGetValue(fxName, out DefaultFxDefinition currentFx) == false)
         {
            Diagnostics.LogError("FxManager.Get : fxName '{0}' isn't present in DefaultFx database.", fxName);
            return 0;
         }

         // A new instance is built only when the pool has nothing for this name; a missing
         // definition or a failed build returns 0 without registering anything.
         instantiatedFx = this.InstantiateFx(currentFx);

         if (instantiatedFx == null)
         {
            Diagnostics.LogError("FxManager wasn't able to generate the fx '{0}'", fxName);
            return 0;
         }
      }

      // Every Get hands out a fresh id, so callers holding an id from before a Stop cannot
      // reach a reused pooled object.
      instantiatedFx.FxId = this.GenerateFxId();

      // The emitter replaces the previous holder's, but SoundEventName is left as it was, so a
      // pooled instance keeps a name set through SetSoundEventName for an earlier id.
      instantiatedFx.AudioEmitter = audioEmitter;
      // Add throws on a duplicate key. Every Get generates a new id, so it is never already
      // present here.
      this.alreadyAttributedFxs.Add(instantiatedFx.FxId, instantiatedFx);
      return instantiatedFx.FxId;
   }

   bool IFxService.IsLooping(ulong fxID)
   {
      // Unknown ids give false; otherwise any looping particle system or a persistent sound makes
      // the fx count as looping.
      if (this.alreadyAttributedFxs.TryGetValue(fxID, out InstantiatedFx instantiatedFx))
      {
         if (this.IsVfxValid(instantiatedFx) == true)
         {
            for (int i = 0; i < instantiatedFx.ParticuleSystems.Length; ++i)
            {
               if (instantiatedFx.ParticuleSystems[i].loop == true)
               {
                  return true;
               }
            }
         }

         if (instantiatedFx.IsSoundPersistent == true)
         {
            return true;
         }
      }
      return false;
   }

   void IFxService.Play(ulong fxID, float speedScale)
   {
      if (outOfOrder)
      {
         return;
      }

      if (this.alreadyAttributedFxs.TryGetValue(fxID, out InstantiatedFx instantiatedFx) == false)
      {
         return;
      }

      // Unless a particle system loops, Play has to follow Get before the next Update; until
      // something is playing, StopFxIfItIsAlreadyFinished treats the fx as finished and returns it
      // to the pool.
      this.PlayVfx(instantiatedFx, speedScale);
      this.PlaySound(instantiatedFx);
   }

   void IFxService.ScaleSpeed(ulong fxID, float speedScale)
   {
      if (outOfOrder)
      {
         return;
      }

      if (this.alreadyAttributedFxs.TryGetValue(fxID, out InstantiatedFx instantiatedFx) == false)
      {
         return;
      }

      // Only particle playback speed changes; the sound is left as it is.
      if (this.IsVfxValid(instantiatedFx) == true)
      {
         for (int i = 0; i < instantiatedFx.ParticuleSystems.Length; ++i)
         {
            if (instantiatedFx.ParticuleSystems[i] != null)
            {
               instantiatedFx.ParticuleSystems[i].playbackSpeed = speedScale;
            }
         }
      }
   }

   void IFxService.SetSoundEventName(ulong fxID, string soundEventName)
   {
      if (outOfOrder)
      {
         return;
      }

      if (this.alreadyAttributedFxs.TryGetValue(fxID, out InstantiatedFx instantiatedFx) == false)
      {
         return;
      }

      // Overrides the definition's sound name for this instance; it is used by the next PlaySound.
      instantiatedFx.SoundEventName = soundEventName;
   }

   void IFxService.Stop(ulong fxID)
   {
      if (outOfOrder)
      {
         return;
      }

      if (this.alreadyAttributedFxs.TryGetValue(fxID, out InstantiatedFx instantiatedFx) == false)
      {
         return;
      }

      // After this the id no longer resolves, and the pooled object may be handed out again under
      // a new id.
      this.StopVfx(instantiatedFx);
      this.StopSound(instantiatedFx);
      this.alreadyAttributedFxs.Remove(instantiatedFx.FxId);
      this.AddToAvailableFx(instantiatedFx);
   }

   bool IFxService.TryGetTransform(ulong fxID, out Transform transform)
   {
      if (outOfOrder)
      {
         transform = null;
         return false;
      }

      if (this.alreadyAttributedFxs.TryGetValue(fxID, out InstantiatedFx instantiatedFx))
      {
         // Prefers the prefab's transform; a sound-only fx falls back to its emitter, and false
         // comes back when neither exists or the id is unknown.
         if (instantiatedFx.InstantiatedFxPrefab == null)
         {
            if (instantiatedFx.AudioEmitter == null)
            {
               transform = null;
               return false;
            }

            transform = instantiatedFx.AudioEmitter.transform;
            return true;
         }

         transform = instantiatedFx.InstantiatedFxPrefab.transform;
         return true;
      }

      transform = null;
      return false;
   }

   public override IEnumerator BindServices(IServiceContainer serviceContainer)
   {
      yield return base.BindServices(serviceContainer);
      // Registers this object as the IFxService that other code obtains from the container.
      serviceContainer.AddService<IFxService>(this);
   }

   public override IEnumerator Ignite(IServiceContainer serviceContainer)
   {
      yield return base.Ignite(serviceContainer);
      // Replaces the database read in the constructor; a null result is only logged.
      this.defaultFxDatabase = Databases.GetDatabase<DefaultFxDefinition>(false);
      if (this.defaultFxDatabase == null)
      {
         Diagnostics.LogError("Failed to retrieve the defaultFx database.");
      }
      yield break;
   }

   public void Update()
   {
      // Deletion runs first, so instances whose visuals are gone are dropped before the finished
      // check stops the ones with nothing left playing.
      this.DeleteUnusedFxs();
      this.StopFxIfItIsAlreadyFinished();
   }

   public override void Unload()
   {
      base.Unload();

      // nextAvailableFxId is not reset, so ids issued after Unload cannot match earlier ones.
      availableFxs.Clear();
      alreadyAttributedFxs.Clear();
   }
   #endregion
   //---------------------------------------------------------------------------
   #region Protected Methods

   protected void AddToAvailableFx(InstantiatedFx instantiatedFx)
   {
      if (this.availableFxs.TryGetValue(instantiatedFx.Name, out List<InstantiatedFx> instantiatedFxs) == false)
      {
         instantiatedFxs = new List<InstantiatedFx>();
         availableFxs.Add(instantiatedFx.Name, instantiatedFxs);
         instantiatedFx.TimeAtSetToAvailable = Time.time;
      }

      // Pooled objects are kept under this manager's transform.
      if (instantiatedFx.InstantiatedFxPrefab != null)
      {
         instantiatedFx.InstantiatedFxPrefab.transform.parent = this.transform;
      }

      instantiatedFxs.Add(instantiatedFx);
   }

   protected void DeleteUnusedFxs()
   {
      // Keys are collected first and removed afterwards because a Dictionary cannot be modified
      // while it is being enumerated.
      List<ulong> toDelete = new List<ulong>();

      foreach (var pair in this.alreadyAttributedFxs)
      {
         InstantiatedFx instantiatedFx = pair.Value;

         // This also catches sound-only instances, which have no visuals: they leave the table
         // once their sound stops, and any prefab is detached and destroyed at once.
         if (IsVfxValid(instantiatedFx) == false && this.IsSoundStillPlaying(instantiatedFx) == false)
         {
            if (instantiatedFx.InstantiatedFxPrefab != null)
            {
               instantiatedFx.InstantiatedFxPrefab.transform.parent = null;
               UnityEngine.Object.DestroyImmediate(instantiatedFx.InstantiatedFxPrefab);
            }

            toDelete.Add(pair.Key);
         }
      }

      for (int i = 0; i < toDelete.Count; ++i)
      {
         this.alreadyAttributedFxs.Remove(toDelete[i]);
      }

      List<StaticString> toDeleteAvailableFx = new List<StaticString>();
      foreach (var pair in this.availableFxs)
      {
         List<InstantiatedFx> instantiatedFxs = pair.Value;

         if (instantiatedFxs != null && instantiatedFxs.Count > 0)
         {
            // Condition is needed for the while.
            InstantiatedFx curInstantiatedFx = instantiatedFxs[0];
            // Pooled instances are destroyed from the front of each list, where the earliest
            // returned ones sit, once more than 30 seconds have passed since TimeAtSetToAvailable.
            while (instantiatedFxs.Count > 0 && (Time.time - curInstantiatedFx.TimeAtSetToAvailable) > TimeOutForDeletion)
            {
               curInstantiatedFx = instantiatedFxs[0];
               if (curInstantiatedFx.InstantiatedFxPrefab != null)
               {
                  curInstantiatedFx.InstantiatedFxPrefab.transform.parent = null;
                  UnityEngine.Object.DestroyImmediate(curInstantiatedFx.InstantiatedFxPrefab);
               }

               instantiatedFxs.RemoveAt(0);
            }
         }

         // Names left without pooled instances are dropped from availableFxs.
         if (instantiatedFxs == null || instantiatedFxs.Count == 0)
         {
            toDeleteAvailableFx.Add(pair.Key);
         }
      }

      for (int i = 0; i < toDeleteAvailableFx.Count; ++i)
      {
         this.availableFxs.Remove(toDeleteAvailableFx[i]);
      }
   }

   protected ulong GenerateFxId()
   {
      return this.nextAvailableFxId++;
   }

   protected InstantiatedFx InstantiateFx(DefaultFxDefinition currentFx)
   {
      InstantiatedFx instantiatedFx = new InstantiatedFx();
      instantiatedFx.Name = currentFx.Name;

      instantiatedFx.DefaultFxDefinition = currentFx;

      // A definition without a prefab path yields a sound-only instance with no GameObject or
      // particle systems.
      if (string.IsNullOrEmpty(currentFx.XmlSerializableFxPrefabPath) == false)
      {
         UnityEngine.Object prefab = Resources.Load(currentFx.XmlSerializableFxPrefabPath);
         if (prefab == null)
         {
            Diagnostics.LogError("FxManager.InstanciateFx : failed to load prefab '{0}' .", currentFx.XmlSerializableFxPrefabPath);
            return null;
         }

         // The clone goes under the manager straight away, where pooled instances are kept.
         instantiatedFx.InstantiatedFxPrefab = UnityEngine.Object.Instantiate(prefab) as GameObject;
         if (instantiatedFx.InstantiatedFxPrefab == null)
         {
            Diagnostics.LogError("FxManager.InstanciateFx : wasn't able to instantiate the prefab '{0}' for the fx '{1}'.", currentFx.XmlSerializableFxPrefabPath, currentFx.Name);
            return null;
         }

         instantiatedFx.InstantiatedFxPrefab.transform.parent = this.transform;

         ParticleSystem[] particuleSystems = instantiatedFx.InstantiatedFxPrefab.GetComponentsInChildren<ParticleSystem>();
         instantiatedFx.ParticuleSystems = new ParticleSystem[particuleSystems.Length];
         for (int i = 0; i < particuleSystems.Length; ++i)
         {
            instantiatedFx.ParticuleSystems[i] = particuleSystems[i];
         }

         // A prefab without particle systems is rejected, as IsVfxValid would treat such an
         // instance as invalid.
         if (instantiatedFx.ParticuleSystems.Length == 0)
         {
            Diagnostics.LogError("FxManager.InstanciateFx :the prefab '{0}' doesn't contains any particule systems.", currentFx.XmlSerializableFxPrefabPath);
            return null;
         }

         if (instantiatedFx.ParticuleSystems.Count(match => match.GetComponent<ParticleSystem>() == null) > 0)
         {
            Diagnostics.Assert("FxManager.InstanciateFx :the prefab '{0}' has some null particule systems.", currentFx.XmlSerializableFxPrefabPath);
            return null;
         }
      }

      // Sound settings are copied for both kinds of definition.
      instantiatedFx.SoundEventName = currentFx.SoundEventName;
      instantiatedFx.IsSoundPersistent = currentFx.IsSoundPersistent;
      instantiatedFx.StopSoundImmediate = currentFx.StopSoundImmediate;

      return instantiatedFx;
   }

   protected bool IsSoundStillPlaying(InstantiatedFx instantiatedFx)
   {
      // Without a name, an emitter or a started event there is nothing to query, so it counts as
      // not playing; otherwise IAudioEventService decides.
      if (string.IsNullOrEmpty(instantiatedFx.SoundEventName) == false &&
         instantiatedFx.AudioEmitter != null &&
         instantiatedFx.SoundEvent != null)
      {
         IAudioEventService service = Services.GetService<IAudioEventService>();
         return service.IsEventPlaying(instantiatedFx.SoundEvent);
      }

      return false;
   }

   protected bool IsVfxValid(InstantiatedFx instantiatedFx)
   {
      // Visuals count as valid only when the definition names a prefab and the prefab and every
      // particle system still exist; Unity objects destroyed elsewhere compare equal to null,
      // which these checks catch.
      if (instantiatedFx != null && string.IsNullOrEmpty(instantiatedFx.DefaultFxDefinition.XmlSerializableFxPrefabPath) == false)
      {
         if (instantiatedFx.InstantiatedFxPrefab == null)
         {
            return false;
         }

         if (instantiatedFx.ParticuleSystems == null || instantiatedFx.ParticuleSystems.Length == 0)
         {
            return false;
         }

         for (int i = 0; i < instantiatedFx.ParticuleSystems.Length; ++i)
         {
            if (instantiatedFx.ParticuleSystems[i] == null)
            {
               return false;
            }
         }

         return true;
      }

      return false;
   }

   protected bool IsVfxStillPlaying(InstantiatedFx instantiatedFx)
   {
      bool playing = false;
      if (this.IsVfxValid(instantiatedFx) == true)
      {
         for (int i = 0; i < instantiatedFx.ParticuleSystems.Length; ++i)
         {
            // A looping system counts as playing even when stopped, so such an fx stays attributed
            // until Stop is called or its visuals become invalid.
            if (instantiatedFx.ParticuleSystems[i].loop == true || instantiatedFx.ParticuleSystems[i].isPlaying == true)
            {
               playing = true;
               break;
            }
         }
      }
      return playing;
   }

   protected void PlaySound(InstantiatedFx instantiatedFx)
   {
      if (string.IsNullOrEmpty(instantiatedFx.SoundEventName) == false)
      {
         if (instantiatedFx.AudioEmitter == null)
         {
            Diagnostics.LogError("Trying to play sound on the gameobject {0}, but it doesn't have an AudioEmitter component.", instantiatedFx.InstantiatedFxPrefab.transform.name);
            return;
         }

         // A persistent sound starts only while no event is held, so playing again without Stop
         // only logs a warning; a non-persistent sound starts on every Play and replaces the
         // stored handle.
         if (instantiatedFx.IsSoundPersistent == true)
         {
            if (instantiatedFx.SoundEvent == null)
            {
               instantiatedFx.SoundEvent = instantiatedFx.AudioEmitter.PlayPersistantEvent(instantiatedFx.SoundEventName);
            }
            else
            {
               Diagnostics.LogWarning("Trying to play a persistant sound on the gameobject {0} without stoping the previous one. Playsound is skipped.", instantiatedFx.InstantiatedFxPrefab.transform.gameObject.name);
            }
         }
         else
         {
            instantiatedFx.SoundEvent = instantiatedFx.AudioEmitter.PlayEvent(instantiatedFx.SoundEventName);
         }
      }
   }

   protected void PlayVfx(InstantiatedFx instantiatedFx, float speedScale = 1.0f)
   {
      if (this.IsVfxValid(instantiatedFx) == true)
      {
         // Reactivation undoes StopVfx; Clear drops particles left from an earlier use before
         // playing at the requested speed.
         instantiatedFx.InstantiatedFxPrefab.SetActive(true);
         for (int i = 0; i < instantiatedFx.ParticuleSystems.Length; ++i)
         {
            if (instantiatedFx.ParticuleSystems[i] != null)
            {
               instantiatedFx.ParticuleSystems[i].Clear();
               instantiatedFx.ParticuleSystems[i].playbackSpeed = speedScale;
               instantiatedFx.ParticuleSystems[i].Play();
            }
         }
      }
   }

   protected override void Releasing()
   {
      base.Releasing();
      // Update does not check this flag, so its cleanup keeps running.
      outOfOrder = true;
   }

   protected void StopFxIfItIsAlreadyFinished()
   {
      // Ids are collected first because Stop removes entries from the dictionary being enumerated;
      // Stop is reached through the interface because it is implemented explicitly.
      List<ulong> toStop = new List<ulong>();

      foreach (var pair in this.alreadyAttributedFxs)
      {
         InstantiatedFx instantiatedFx = pair.Value;
         if (this.IsVfxStillPlaying(instantiatedFx) == false && this.IsSoundStillPlaying(instantiatedFx) == false)
         {
            toStop.Add(instantiatedFx.FxId);
         }
      }

      for (int i = 0; i < toStop.Count; ++i)
      {
         ((IFxService)this).Stop(toStop[i]);
      }
   }

   protected void StopSound(InstantiatedFx instantiatedFx)
   {
      if (string.IsNullOrEmpty(instantiatedFx.SoundEventName) == true ||
          instantiatedFx.AudioEmitter == null ||
          instantiatedFx.SoundEvent == null)
      {
         return;
      }

      IAudioEventService service = Services.GetService<IAudioEventService>();
      // Skips the stop call for an event that has already ended, and only clears SoundEvent.
      if (service.IsEventPlaying(instantiatedFx.SoundEvent) == false)
      {
         // Event already stopped or not created. Stop requested is not needed.
         instantiatedFx.SoundEvent = null;
         return;
      }

      // Persistent sounds are stopped by event name on the emitter, others by their event handle,
      // with StopSoundImmediate taken from the definition.
      if (instantiatedFx.IsSoundPersistent == true)
      {
         instantiatedFx.AudioEmitter.StopPersistentEvent(instantiatedFx.SoundEventName, instantiatedFx.StopSoundImmediate);
      }
      else
      {
         instantiatedFx.AudioEmitter.StopEvent(instantiatedFx.SoundEvent, instantiatedFx.StopSoundImmediate);
      }

      instantiatedFx.SoundEvent = null;
   }

   protected void StopVfx(InstantiatedFx instantiatedFx)
   {
      if (this.IsVfxValid(instantiatedFx) == true)
      {
         for (int i = 0; i < instantiatedFx.ParticuleSystems.Length; ++i)
         {
            if (instantiatedFx.ParticuleSystems[i] != null)
            {
               instantiatedFx.ParticuleSystems[i].Stop();
            }
         }
         // Deactivating after stopping the systems hides the pooled object until PlayVfx
         // reactivates it.
         instantiatedFx.InstantiatedFxPrefab.SetActive(false);
      }
   }
   #endregion
}
