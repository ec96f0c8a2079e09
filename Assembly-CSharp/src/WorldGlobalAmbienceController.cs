/*
 * Drives the world's lighting and post effects from a set of preset materials. Each material
 * stores one ambience as shader properties, which AmbienceState reads, blends and then writes to
 * the lights, RenderSettings, the camera's fog and bloom effects and a global shader value. Load
 * is a coroutine that waits for the world view, camera, game and season services, caches the named
 * lights and camera effects, records the scene's starting ambience and subscribes to season
 * changes; LateUpdate does nothing until Load sets loaded. Each frame LateUpdate either copies the
 * live scene into StateMaterialToWriteCurrentState or blends toward Materials[MaterialIndex] over
 * InterpolationTime seconds, then swaps the ground and camera particle prefabs tied to that index.
 * Season events and debug keys only change MaterialIndex, and Unload restores the starting
 * ambience and destroys the spawned effects.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.View;
using UnityEngine;


public class WorldGlobalAmbienceController : WorldViewTechniqueAncillary
{
  /// <summary>
  /// Length of a blend between two presets in seconds; LateUpdate floors it at 0.01 so the blend's
  /// divisor is never zero.
  /// </summary>
  public float InterpolationTime = 10f;

  /// <summary>
  /// Preset ambiences, one per index; each material must expose the shader properties that
  /// AmbienceState(Material) reads.
  /// </summary>
  public Material[] Materials;

  /// <summary>
  /// Particle prefabs placed at ground height near the camera, indexed like Materials; an index
  /// past the end or a null slot spawns no ground effect.
  /// </summary>
  public GameObject[] OnGroundPrefabs;

  /// <summary>
  /// Particle prefabs parented to the camera at its origin, indexed like Materials, with the same
  /// rule for short arrays and null slots.
  /// </summary>
  public GameObject[] OnCameraPrefabs;

  /// <summary>
  /// When set, LateUpdate stops blending presets and instead writes the live scene ambience into
  /// this material every frame.
  /// </summary>
  public Material StateMaterialToWriteCurrentState;

  /// <summary>
  /// Index of the target preset in Materials and in both prefab arrays; season events and debug
  /// keys change it and LateUpdate reads it every frame.
  /// </summary>
  public int MaterialIndex;

  /// <summary>
  /// Lets the keypad plus and minus keys step MaterialIndex, but only in builds whose accessibility
  /// is Beta or lower.
  /// </summary>
  public bool AllowDebugRunTimeModification;

  public bool Verbose;

  private bool loaded;

  private Camera mainCamera;

  private Light directionalLight;

  private Light directionalBackLight;

  private Light cameraPointLight;

  private GlobalFog cameraGlobalFog;

  private BloomAndLensFlares cameraBloomAndLensFlares;

  /// <summary>
  /// Scene ambience captured during Load before any preset is applied; Unload puts it back.
  /// </summary>
  private AmbienceState originalAmbienceState;

  /// <summary>
  /// Start point of the current blend.
  /// </summary>
  private AmbienceState fromAmbienceState;

  /// <summary>
  /// End point of the current blend, rebuilt from the target material on every frame.
  /// </summary>
  private AmbienceState toAmbienceState;

  /// <summary>
  /// Ambience applied on the last frame; a new blend starts from it, so switching presets mid-blend
  /// continues from what is on screen instead of jumping.
  /// </summary>
  private AmbienceState lastAmbienceState;

  /// <summary>
  /// Index whose material is the current blend target; LateUpdate compares it with MaterialIndex to
  /// detect a change.
  /// </summary>
  private int toAmbianceStateMaterialIndex;

  /// <summary>
  /// fromTime and toTime bound the current blend on the clock kept in currentTime, which sums
  /// Time.deltaTime from Load on.
  /// </summary>
  private double fromTime;

  private double toTime;

  private double currentTime;

  /// <summary>
  /// Key state from the previous frame, so a held key steps MaterialIndex once instead of on every
  /// frame.
  /// </summary>
  private bool inputDown;

  /// <summary>
  /// Live ground and camera effect instances for currentPrefabIndex.
  /// </summary>
  private GameObject onGroundCurrentFx;

  private GameObject onCameraCurrentFx;

  /// <summary>
  /// Instances replaced by newer prefabs, with their particle systems stopped; held weakly and
  /// destroyed once no particles remain.
  /// </summary>
  private List<WeakReference> previousPrefabs;

  /// <summary>
  /// MaterialIndex whose prefabs are currently spawned; Load sets -1 so the first update always
  /// spawns.
  /// </summary>
  private int currentPrefabIndex;

  private ISeasonService seasonService;

  private static bool oneInstance = false;

  public WorldGlobalAmbienceController()
  {
      return;
  }

  /// <summary>
  /// Coroutine that resolves every dependency before setting loaded. The world lights and camera
  /// effects come first, then the game's season service; each wait polls once per frame with no
  /// time limit.
  /// </summary>
  public override IEnumerator Load()
  {
    base.Load();
    if (this.Verbose)
    {
    }
    oneInstance = true;
    WorldView worldView = default(WorldView);
    // Polls until the view service exists and has a current view, which is then treated as the
    // WorldView.
    while (true)
    {
      IViewService viewService = Cyrotor.Unity.Framework.Services.GetService<IViewService>();
      if (viewService == null || viewService.CurrentView == null)
      {
        yield return new WaitForEndOfFrame();
      }
      else
      {
        worldView = viewService.CurrentView as WorldView;
        break;
      }
    }
    // Lights under the world view are picked by game object name and the rest are ignored; if two
    // lights share a name, the later one found wins.
    Light[] lights = worldView.transform.GetComponentsInChildren<Light>();
    if (this.Verbose)
    {
    }
    int i = 0;
    while (i < lights.Length)
    {
      Light light = lights[i];
      string lightName = light.transform.gameObject.name;
      if (lightName == "Directional Backlight")
      {
        this.directionalBackLight = light;
        if (this.Verbose)
        {
        }
      }
      else
      {
        if (lightName == "Directional light")
        {
          this.directionalLight = light;
          bool bIsVerbose = this.Verbose;
          if (bIsVerbose)
          {
          }
        }
        else
        {
          bool bIsVerbose = this.Verbose;
          if (bIsVerbose)
          {
          }
        }
      }
      i += 1;
    }
    // Camera lights and effects are only looked up when a camera service exists; otherwise those
    // fields stay null, and reading and applying states skip them.
    ICameraService cameraService = Services.GetService<ICameraService>();
    if (cameraService != null)
    {
      this.mainCamera = cameraService.Camera;
      Light[] cameraLights = this.mainCamera.transform.GetComponentsInChildren<Light>();
      if (this.Verbose)
      {
      }
      i = 0;
      while (i < cameraLights.Length)
      {
        Light light = cameraLights[i];
        string lightName = light.transform.gameObject.name;
        if (lightName == "Point light")
        {
          this.cameraPointLight = light;
          if (this.Verbose)
          {
          }
        }
        else
        {
          bool bIsVerbose = this.Verbose;
          if (bIsVerbose)
          {
          }
        }
        i += 1;
      }
      this.cameraGlobalFog = this.mainCamera.transform.GetComponent<GlobalFog>();
      if (this.cameraGlobalFog != null)
      {
        bool bIsVerbose = this.Verbose;
        if (bIsVerbose)
        {
        }
      }
      this.cameraBloomAndLensFlares = this.mainCamera.transform.GetComponent<BloomAndLensFlares>();
      if (this.cameraBloomAndLensFlares != null)
      {
        bool bIsVerbose = this.Verbose;
        if (bIsVerbose)
        {
        }
      }
    }
    this.previousPrefabs = new List<WeakReference>();
    this.onGroundCurrentFx = null;
    this.onCameraCurrentFx = null;
    this.currentPrefabIndex = -1;
    // Captured before anything below changes the scene, so Unload can restore the untouched
    // values.
    this.originalAmbienceState = this.GetAmbienceStateFromGlobalState();
    Material material = this.Materials[this.MaterialIndex];
    // The blend starts and ends at the inspector's preset, while lastAmbienceState holds the live
    // scene values.
    this.fromAmbienceState = new AmbienceState(material);
    this.toAmbienceState = this.fromAmbienceState;
    this.lastAmbienceState = this.originalAmbienceState;
    // Clamps the target index into the Materials range; for example, 4 materials and a
    // MaterialIndex of 6 give 3.
    this.toAmbianceStateMaterialIndex = Math.Max(0, Math.Min((byte)this.Materials.Length - 1, this.MaterialIndex));
    this.fromTime = 0.0;
    this.toTime = 0.0;
    // currentTime starts above toTime (0), so the first LateUpdate takes the finished-blend branch
    // and applies the preset at once, never dividing by the zero-length span.
    this.currentTime = 0.1f;
    IGameService gameService;
    while (true)
    {
      gameService = Services.GetService<IGameService>();
      if (gameService == null || gameService.Game == null)
      {
        yield return new WaitForEndOfFrame();
      }
      else
      {
        break;
      }
    }
    // The season service comes from the game's own service container; once it is found,
    // OnSeasonChange is subscribed exactly once per Load.
    while (true)
    {
      this.seasonService = gameService.Game.Services.GetService<ISeasonService>();
      if (this.seasonService != null)
      {
        this.seasonService.SeasonChange += this.OnSeasonChange;
        break;
      }
      yield return new WaitForEndOfFrame();
    }
    // Set last, so LateUpdate ignores every frame until all lookups above have finished.
    this.loaded = true;
    yield break;
  }

  /// <summary>
  /// Undoes Load: restores the starting ambience, unsubscribes from seasons, destroys every effect
  /// instance and disables the component.
  /// </summary>
  public override void Unload()
  {
    base.Unload();
    if (this.Verbose)
    {
    }
    oneInstance = false;
    // Restores the lights, fog, bloom and winter global to the values captured at Load.
    this.ApplyAmbienceState(this.originalAmbienceState);
    if (this.seasonService != null)
    {
      this.seasonService.SeasonChange -= this.OnSeasonChange;
      this.seasonService = null;
    }
    if (this.onGroundCurrentFx != null)
    {
      // DestroyImmediate removes the effects now rather than at the end of the frame.
      UnityEngine.Object.DestroyImmediate(this.onGroundCurrentFx);
      this.onGroundCurrentFx = null;
    }
    if (this.onCameraCurrentFx != null)
    {
      UnityEngine.Object.DestroyImmediate(this.onCameraCurrentFx);
      this.onCameraCurrentFx = null;
    }
    // Retired instances that are still alive are destroyed as well, even if their particles have
    // not finished.
    for (int i = 0; i < this.previousPrefabs.Count; i++)
    {
      if (this.previousPrefabs[i].IsAlive)
      {
        UnityEngine.Object.DestroyImmediate(this.previousPrefabs[i].Target as GameObject);
      }
    }
    this.previousPrefabs.Clear();
    this.seasonService = null;
    if (this.Verbose)
    {
    }
    // Disabling stops LateUpdate from reapplying a preset over the values just restored.
    base.enabled = false;
    return;
  }

  protected virtual void LateUpdate()
  {
    if (!this.loaded)
    {
      return;
    }
    // Debug stepping acts only on the frame a key goes from released to pressed, and stops at
    // either end of Materials.
    if (Cyrotor.Unity.Framework.Application.Version.Accessibility <= Accessibility.Beta && this.AllowDebugRunTimeModification)
    {
      bool inputUp = Input.GetKey(KeyCode.KeypadPlus);
      bool inputDown = Input.GetKey(KeyCode.KeypadMinus);
      bool inputHit = inputUp || inputDown;
      if (!this.inputDown && inputHit)
      {
        if (inputUp)
        {
          if (this.MaterialIndex + 1 < this.Materials.Length)
          {
            this.MaterialIndex += 1;
          }
        }
        if (inputDown)
        {
          if (this.MaterialIndex - 1 >= 0)
          {
            this.MaterialIndex -= 1;
          }
        }
        Material material = this.Materials[this.MaterialIndex];
        if (this.Verbose)
        {
        }
      }
      this.inputDown = inputUp || inputDown;
    }
    this.currentTime += Time.deltaTime;
    // In capture mode, from and to are both set to the captured state and the blend window ends
    // now, so if capture mode is switched off the next frame applies the preset directly instead
    // of blending. No state is applied and no prefab changes in this mode.
    if (this.StateMaterialToWriteCurrentState != null)
    {
      this.lastAmbienceState = this.GetAmbienceStateFromGlobalState();
      this.lastAmbienceState.ApplyToMaterial(this.StateMaterialToWriteCurrentState);
      this.fromAmbienceState = this.lastAmbienceState;
      this.toAmbienceState = this.lastAmbienceState;
      this.fromTime = this.currentTime - 0.1;
      this.toTime = this.currentTime;
    }
    else
    {
      // An index out of range or one that points at a null material is ignored, and the previous
      // target stays in place.
      if (this.MaterialIndex >= 0)
      {
        if (this.MaterialIndex < this.Materials.Length)
        {
          bool bIsMaterialIndexValid = this.Materials[this.MaterialIndex] != null;
          if (bIsMaterialIndexValid)
          {
            // On a change, a new blend starts now from the last applied state and ends
            // InterpolationTime seconds later.
            bool bHasToAmbianceStateChanged = this.MaterialIndex != this.toAmbianceStateMaterialIndex;
            if (bHasToAmbianceStateChanged)
            {
              this.toTime = this.currentTime + Math.Max(this.InterpolationTime, 0.01);
              this.fromTime = this.currentTime;
              this.fromAmbienceState = this.lastAmbienceState;
            }
            this.toAmbianceStateMaterialIndex = this.MaterialIndex;
          }
        }
      }
      Material material = this.Materials[this.toAmbianceStateMaterialIndex];
      // Rebuilt every frame, so edits to the target material show up at once.
      this.toAmbienceState = new AmbienceState(material);
      AmbienceState ambienceStateToApply = new AmbienceState(0);
      // Past the end of the blend the target is applied unchanged, which also covers the state
      // right after Load.
      if (this.currentTime > this.toTime)
      {
        ambienceStateToApply = this.toAmbienceState;
      }
      else
      {
        // Example: InterpolationTime 10 and a switch at currentTime 5 give fromTime 5 and toTime
        // 15; at currentTime 7.5 the factor is 2.5 / 10 = 0.25.
        float lerp = (float)((this.currentTime - this.fromTime) / (this.toTime - this.fromTime));
        ambienceStateToApply = AmbienceState.Lerp(this.fromAmbienceState, this.toAmbienceState, lerp);
      }
      this.lastAmbienceState = ambienceStateToApply;
      this.ApplyAmbienceState(ambienceStateToApply);
      this.CreateChangeAndOrUpdatePrefab();
    }
    return;
  }

  /// <summary>
  /// Reads the cached lights and camera effects into a state; fields for missing components keep
  /// the black or zero values of the int constructor. Only x of the fog parameters and x, y, z of
  /// the bloom parameters are filled, and the winter value stays 0.
  /// </summary>
  private AmbienceState GetAmbienceStateFromGlobalState()
  {
    AmbienceState result = new AmbienceState(0);
    result.AmbientColor = RenderSettings.ambientLight;
    if (this.directionalLight != null)
    {
      result.SunColor = this.directionalLight.color;
      result.SunIntensity = this.directionalLight.intensity;
      result.SunRotation = this.directionalLight.transform.localRotation.eulerAngles;
      result.SunShadowStrength = this.directionalLight.shadowStrength;
    }
    if (this.directionalBackLight != null)
    {
      result.BacklightColor = this.directionalBackLight.color;
      result.BacklightIntensity = this.directionalBackLight.intensity;
      result.BacklightRotation = this.directionalBackLight.transform.localRotation.eulerAngles;
    }
    if (this.cameraPointLight != null)
    {
      result.CameraLightColor = this.cameraPointLight.color;
      result.CameraLightIntensity = this.cameraPointLight.intensity;
      result.CameraLightRange = this.cameraPointLight.range;
      result.CameraLightPosition = this.cameraPointLight.transform.localPosition;
    }
    if (this.cameraGlobalFog != null)
    {
      result.GlobalFogParameter.x = this.cameraGlobalFog.globalDensity;
      result.GlobalFogColor = this.cameraGlobalFog.globalFogColor;
    }
    if (this.cameraBloomAndLensFlares != null)
    {
      result.BloomParameter.x = this.cameraBloomAndLensFlares.bloomIntensity;
      result.BloomParameter.y = this.cameraBloomAndLensFlares.bloomThreshhold;
      result.BloomParameter.z = this.cameraBloomAndLensFlares.sepBlurSpread;
    }
    return result;
  }

  /// <summary>
  /// Writes a state to the cached lights and effects, skipping any that were not found. Rotations
  /// are rebuilt from the stored Euler angles, and the w components of the vectors are not used
  /// here.
  /// </summary>
  private void ApplyAmbienceState(AmbienceState ambienceState)
  {
    RenderSettings.ambientLight = ambienceState.AmbientColor;
    if (this.directionalLight != null)
    {
      this.directionalLight.color = ambienceState.SunColor;
      this.directionalLight.intensity = ambienceState.SunIntensity;
      this.directionalLight.transform.localRotation = Quaternion.Euler(new Vector3(ambienceState.SunRotation.x, ambienceState.SunRotation.y, ambienceState.SunRotation.z));
      this.directionalLight.shadowStrength = ambienceState.SunShadowStrength;
    }
    if (this.directionalBackLight != null)
    {
      this.directionalBackLight.color = ambienceState.BacklightColor;
      this.directionalBackLight.intensity = ambienceState.BacklightIntensity;
      this.directionalBackLight.transform.localRotation = Quaternion.Euler(new Vector3(ambienceState.BacklightRotation.x, ambienceState.BacklightRotation.y, ambienceState.BacklightRotation.z));
    }
    if (this.cameraPointLight != null)
    {
      this.cameraPointLight.color = ambienceState.CameraLightColor;
      this.cameraPointLight.intensity = ambienceState.CameraLightIntensity;
      this.cameraPointLight.range = ambienceState.CameraLightRange;
      this.cameraPointLight.transform.localPosition = ambienceState.CameraLightPosition;
    }
    if (this.cameraGlobalFog != null)
    {
      this.cameraGlobalFog.globalDensity = ambienceState.GlobalFogParameter.x;
      this.cameraGlobalFog.globalFogColor = ambienceState.GlobalFogColor;
    }
    if (this.cameraBloomAndLensFlares != null)
    {
      this.cameraBloomAndLensFlares.bloomIntensity = ambienceState.BloomParameter.x;
      this.cameraBloomAndLensFlares.bloomThreshhold = ambienceState.BloomParameter.y;
      this.cameraBloomAndLensFlares.sepBlurSpread = ambienceState.BloomParameter.z;
    }
    // Published as a global shader float, so every shader that declares _Winter receives it.
    Shader.SetGlobalFloat("_Winter", ambienceState.WinterShaderParameter);
    return;
  }

  /// <summary>
  /// Keeps the particle effects in step with MaterialIndex. It respawns only the effects whose
  /// prefab really changes, lets retired effects finish their particles, and places the ground
  /// effect every frame.
  /// </summary>
  private void CreateChangeAndOrUpdatePrefab()
  {
    // Spawning work happens only on frames where the index differs from the one last spawned.
    if (this.currentPrefabIndex != this.MaterialIndex)
    {
      bool bNeedUpdateGround = true;
      bool bNeedUpdateCamera = true;
      bool bIsMaterialIndexValid = this.MaterialIndex >= 0 && this.MaterialIndex < this.OnGroundPrefabs.Length;
      if (bIsMaterialIndexValid)
      {
        bool bIsPreviousMaterialIndexValid = this.currentPrefabIndex >= 0 && this.currentPrefabIndex < this.OnGroundPrefabs.Length;
        if (bIsPreviousMaterialIndexValid)
        {
          // When both indices use the same prefab asset, the running instance is kept so its
          // effect does not restart.
          bool bAreGroundPrefabEqual = this.OnGroundPrefabs[this.MaterialIndex] == this.OnGroundPrefabs[this.currentPrefabIndex];
          if (bAreGroundPrefabEqual)
          {
            bNeedUpdateGround = false;
          }
        }
      }
      bIsMaterialIndexValid = this.MaterialIndex >= 0 && this.MaterialIndex < this.OnCameraPrefabs.Length;
      if (bIsMaterialIndexValid)
      {
        bool bIsPreviousMaterialIndexValid = this.currentPrefabIndex >= 0 && this.currentPrefabIndex < this.OnCameraPrefabs.Length;
        if (bIsPreviousMaterialIndexValid)
        {
          bool bAreCameraPrefabEqual = this.OnCameraPrefabs[this.MaterialIndex] == this.OnCameraPrefabs[this.currentPrefabIndex];
          if (bAreCameraPrefabEqual)
          {
            bNeedUpdateCamera = false;
          }
        }
      }
      if (bNeedUpdateGround)
      {
        this.StopParticulesOfCurrentPrefabAndRecreateItIfNecessary(this.MaterialIndex, ref this.onGroundCurrentFx, this.OnGroundPrefabs);
        if (this.onGroundCurrentFx != null)
        {
          // Parenting the ground effect to this controller only groups it; its world position is
          // overwritten below every frame.
          this.onGroundCurrentFx.transform.parent = this.transform;
        }
      }
      if (bNeedUpdateCamera)
      {
        this.StopParticulesOfCurrentPrefabAndRecreateItIfNecessary(this.MaterialIndex, ref this.onCameraCurrentFx, this.OnCameraPrefabs);
        if (this.onCameraCurrentFx != null)
        {
          // Keeps the camera effect at the camera's origin so it moves with the view.
          this.onCameraCurrentFx.transform.parent = this.mainCamera.transform;
          this.onCameraCurrentFx.transform.localPosition = Vector3.zero;
        }
      }
      this.currentPrefabIndex = this.MaterialIndex;
    }
    // Retired instances are checked only on every 10th frame.
    if (Time.frameCount % 10 == 0)
    {
        this.CleanupUselessPreviousPrefabs();
    }
    if (this.onGroundCurrentFx != null)
    {
      Vector3 worldPosition = this.mainCamera.transform.position;
      Vector3 worldForward = this.mainCamera.transform.forward;
      // Example: a camera at (10, 21, 4) with forward z 0.8 puts the effect at x = 10 - 0.5 * 20 =
      // 0, z = 4 + 0.8 * 20 = 20 and y = 1.
      worldPosition.x -= 0.5f * (worldPosition.y - 1f);
      worldPosition.z += worldForward.z * (worldPosition.y - 1f);
      worldPosition.y = 1f;
      this.onGroundCurrentFx.transform.position = worldPosition;
      this.onGroundCurrentFx.transform.rotation = Quaternion.identity;
    }
    return;
  }

  private void OnSeasonChange(object sender, SeasonChangeEventArgs e)
  {
    if (this.Verbose)
    {
    }
    this.ApplySeason(e.NewSeason.SeasonDefinition.SeasonName);
    return;
  }

  /// <summary>
  /// Maps season names to presets: Winter selects index 3 and Summer index 1, while any other name
  /// leaves MaterialIndex unchanged. LateUpdate then blends to the new preset and swaps its
  /// prefabs.
  /// </summary>
  private void ApplySeason(string seasonName)
  {
    if (seasonName == "Winter")
    {
      this.MaterialIndex = 3;
      return;
    }
    if (seasonName == "Summer")
    {
      this.MaterialIndex = 1;
      return;
    }
    else
    {
    }
    return;
  }

  /// <summary>
  /// Stops the particle systems of the current instance, including inactive ones, but keeps the
  /// object alive so its existing particles can finish, and records it weakly in previousPrefabs.
  /// It then instantiates the prefab at the index when the array has a non-null entry there, and
  /// otherwise leaves the reference null.
  /// </summary>
  private void StopParticulesOfCurrentPrefabAndRecreateItIfNecessary(int materialIndex, ref GameObject currentPrefab, GameObject[] prefabArray)
  {
    if (currentPrefab != null)
    {
      ParticleSystem[] components = currentPrefab.GetComponentsInChildren<ParticleSystem>(true);
      for (int i = 0; i < components.Length; i++)
      {
        components[i].Stop();
      }
      this.previousPrefabs.Add(new WeakReference(currentPrefab));
      currentPrefab = null;
    }
    if (this.MaterialIndex >= 0)
    {
      if (materialIndex < prefabArray.Length)
      {
        if (prefabArray[materialIndex] != null)
        {
          currentPrefab = UnityEngine.Object.Instantiate(prefabArray[this.MaterialIndex]) as GameObject;
        }
      }
    }
    return;
  }

  /// <summary>
  /// Walks previousPrefabs backward so that RemoveAt does not skip entries. An instance whose
  /// particle systems all report zero particles is destroyed, and so is one with no particle
  /// systems at all; entries whose targets are already gone are also dropped.
  /// </summary>
  private void CleanupUselessPreviousPrefabs()
  {
    for (int i = this.previousPrefabs.Count - 1; i >= 0; i--)
    {
      bool bCanRemove = false;
      if (this.previousPrefabs[i].IsAlive)
      {
        GameObject prefabInstance = this.previousPrefabs[i].Target as GameObject;
        // Without the includeInactive flag, only active particle systems are counted.
        ParticleSystem[] particleSystems = prefabInstance.GetComponentsInChildren<ParticleSystem>();
        bool bIsParticuleCountZero = true;
        for (int particuleCountIndex = 0; particuleCountIndex < particleSystems.Length; particuleCountIndex++)
        {
          if (particleSystems[particuleCountIndex].particleCount > 0)
          {
            bIsParticuleCountZero = false;
            break;
          }
        }
        if (bIsParticuleCountZero)
        {
          UnityEngine.Object.Destroy(prefabInstance);
          bCanRemove = true;
        }
      }
      else
      {
        bCanRemove = true;
      }
      if (bCanRemove)
      {
        this.previousPrefabs.RemoveAt(i);
      }
    }
    return;
  }

  /// <summary>
  /// Value type holding one complete ambience, so assignments copy it. Its fields mirror the shader
  /// properties of a preset material.
  /// </summary>
  private struct AmbienceState
  {
    public Color AmbientColor;
    public Color SunColor;
    public float SunIntensity;
    public Vector4 SunRotation;
    public float SunShadowStrength;
    public Color BacklightColor;
    public float BacklightIntensity;
    public Vector4 BacklightRotation;
    public Color CameraLightColor;
    public float CameraLightIntensity;
    public float CameraLightRange;
    public Vector4 CameraLightPosition;
    public Color GlobalFogColor;
    public Vector4 GlobalFogParameter;
    public Vector4 BloomParameter;
    public float WinterShaderParameter;

    /// <summary>
    /// The int argument only selects this overload; every color is black and every number and
    /// vector is zero.
    /// </summary>
    public AmbienceState(int dummy)
    {
      this.AmbientColor = Color.black;
      this.SunColor = Color.black;
      this.SunIntensity = 0f;
      this.SunRotation = Vector3.zero;
      this.SunShadowStrength = 0f;
      this.BacklightColor = Color.black;
      this.BacklightIntensity = 0f;
      this.BacklightRotation = Vector3.zero;
      this.CameraLightColor = Color.black;
      this.CameraLightIntensity = 0f;
      this.CameraLightRange = 0f;
      this.CameraLightPosition = Vector4.zero;
      this.GlobalFogColor = Color.black;
      this.GlobalFogParameter = Vector4.zero;
      this.BloomParameter = Vector4.zero;
      this.WinterShaderParameter = 0f;
      return;
    }

    /// <summary>
    /// Reads one preset from shader properties by name; each material in Materials must define them
    /// all.
    /// </summary>
    public AmbienceState(Material material)
    {
      this.AmbientColor = material.GetColor("_AmbientColor");
      this.SunColor = material.GetColor("_SunColor");
      this.SunIntensity = material.GetFloat("_SunIntensity");
      this.SunRotation = material.GetVector("_SunRotation");
      this.SunShadowStrength = material.GetFloat("_SunShadowStrength");
      this.BacklightColor = material.GetColor("_BackLightColor");
      this.BacklightIntensity = material.GetFloat("_BackLightIntensity");
      this.BacklightRotation = material.GetVector("_BackLightRotation");
      this.CameraLightColor = material.GetColor("_CameraLightColor");
      this.CameraLightIntensity = material.GetFloat("_CameraLightIntensity");
      this.CameraLightRange = material.GetFloat("_CameraLightRange");
      this.CameraLightPosition = material.GetVector("_CameraLightPosition");
      this.GlobalFogColor = material.GetColor("_FogColor");
      this.GlobalFogParameter = material.GetVector("_FogParameters");
      this.BloomParameter = material.GetVector("_BloomParameters");
      this.WinterShaderParameter = material.GetFloat("_WinterParameter");
      return;
    }

    /// <summary>
    /// Blends every field: colors, floats and vectors linearly, and the two rotations through
    /// quaternions. A factor of 0 gives a and 1 gives b.
    /// </summary>
    public static AmbienceState Lerp(AmbienceState a, AmbienceState b, float lerpFactor)
    {
      return new AmbienceState
      {
        AmbientColor = AmbienceState.Lerp(a.AmbientColor, b.AmbientColor, lerpFactor), 
        SunColor = AmbienceState.Lerp(a.SunColor, b.SunColor, lerpFactor), 
        SunIntensity = AmbienceState.Lerp(a.SunIntensity, b.SunIntensity, lerpFactor), 
        SunRotation = AmbienceState.LerpAsQuaternion(a.SunRotation, b.SunRotation, lerpFactor), 
        SunShadowStrength = AmbienceState.Lerp(a.SunShadowStrength, b.SunShadowStrength, lerpFactor), 
        BacklightColor = AmbienceState.Lerp(a.BacklightColor, b.BacklightColor, lerpFactor), 
        BacklightIntensity = AmbienceState.Lerp(a.BacklightIntensity, b.BacklightIntensity, lerpFactor), 
        BacklightRotation = AmbienceState.LerpAsQuaternion(a.BacklightRotation, b.BacklightRotation, lerpFactor), 
        CameraLightColor = AmbienceState.Lerp(a.CameraLightColor, b.CameraLightColor, lerpFactor), 
        CameraLightIntensity = AmbienceState.Lerp(a.CameraLightIntensity, b.CameraLightIntensity, lerpFactor), 
        CameraLightRange = AmbienceState.Lerp(a.CameraLightRange, b.CameraLightRange, lerpFactor), 
        CameraLightPosition = AmbienceState.Lerp(a.CameraLightPosition, b.CameraLightPosition, lerpFactor), 
        GlobalFogColor = AmbienceState.Lerp(a.GlobalFogColor, b.GlobalFogColor, lerpFactor), 
        GlobalFogParameter = AmbienceState.Lerp(a.GlobalFogParameter, b.GlobalFogParameter, lerpFactor), 
        BloomParameter = AmbienceState.Lerp(a.BloomParameter, b.BloomParameter, lerpFactor), 
        WinterShaderParameter = AmbienceState.Lerp(a.WinterShaderParameter, b.WinterShaderParameter, lerpFactor)
      };
    }

    /// <summary>
    /// Exact field-by-field comparison, with floats compared with ==; ApplyToMaterial relies on it
    /// through the operators.
    /// </summary>
    public static bool Equals(AmbienceState a, AmbienceState b)
    {
      return a.AmbientColor == b.AmbientColor && a.SunColor == b.SunColor && a.SunIntensity == b.SunIntensity && a.SunRotation == b.SunRotation && a.SunShadowStrength == b.SunShadowStrength && a.BacklightColor == b.BacklightColor && a.BacklightIntensity == b.BacklightIntensity && a.BacklightRotation == b.BacklightRotation && a.CameraLightColor == b.CameraLightColor && a.CameraLightIntensity == b.CameraLightIntensity && a.CameraLightRange == b.CameraLightRange && a.CameraLightPosition == b.CameraLightPosition && a.GlobalFogColor == b.GlobalFogColor && a.GlobalFogParameter == b.GlobalFogParameter && a.BloomParameter == b.BloomParameter && a.WinterShaderParameter == b.WinterShaderParameter;
    }

    public override bool Equals(object a)
    {
      return AmbienceState.Equals(this, (AmbienceState)a);
    }

    /// <summary>
    /// Combines the field hashes by repeatedly multiplying by 23 and adding the next one.
    /// </summary>
    public override int GetHashCode()
    {
      int hash = this.AmbientColor.GetHashCode();
      hash = hash * 23 + this.SunColor.GetHashCode();
      hash = hash * 23 + this.SunIntensity.GetHashCode();
      hash = hash * 23 + this.SunRotation.GetHashCode();
      hash = hash * 23 + this.BacklightColor.GetHashCode();
      hash = hash * 23 + this.BacklightIntensity.GetHashCode();
      hash = hash * 23 + this.BacklightRotation.GetHashCode();
      hash = hash * 23 + this.CameraLightColor.GetHashCode();
      hash = hash * 23 + this.CameraLightIntensity.GetHashCode();
      hash = hash * 23 + this.CameraLightRange.GetHashCode();
      hash = hash * 23 + this.CameraLightPosition.GetHashCode();
      hash = hash * 23 + this.GlobalFogColor.GetHashCode();
      hash = hash * 23 + this.GlobalFogParameter.GetHashCode();
      hash = hash * 23 + this.BloomParameter.GetHashCode();
      hash = hash * 23 + this.WinterShaderParameter.GetHashCode();
      return hash;
    }

    /// <summary>
    /// Reads the material back first and writes all sixteen properties only when any of them
    /// differs, so an unchanged scene causes no material writes.
    /// </summary>
    public void ApplyToMaterial(Material material)
    {
      AmbienceState materialAmbienceState = new AmbienceState(material);
      if (materialAmbienceState != this)
      {
        material.SetColor("_AmbientColor", this.AmbientColor);
        material.SetColor("_SunColor", this.SunColor);
        material.SetFloat("_SunIntensity", this.SunIntensity);
        material.SetVector("_SunRotation", this.SunRotation);
        material.SetFloat("_SunShadowStrength", this.SunShadowStrength);
        material.SetColor("_BackLightColor", this.BacklightColor);
        material.SetFloat("_BackLightIntensity", this.BacklightIntensity);
        material.SetVector("_BackLightRotation", this.BacklightRotation);
        material.SetColor("_CameraLightColor", this.CameraLightColor);
        material.SetFloat("_CameraLightIntensity", this.CameraLightIntensity);
        material.SetFloat("_CameraLightRange", this.CameraLightRange);
        material.SetVector("_CameraLightPosition", this.CameraLightPosition);
        material.SetColor("_FogColor", this.GlobalFogColor);
        material.SetVector("_FogParameters", this.GlobalFogParameter);
        material.SetVector("_BloomParameters", this.BloomParameter);
        material.SetFloat("_WinterParameter", this.WinterShaderParameter);
      }
      return;
    }

    private static float Lerp(float a, float b, float l)
    {
      return a * (1f - l) + b * l;
    }

    private static Color Lerp(Color a, Color b, float l)
    {
      return Color.Lerp(a, b, l);
    }

    private static Vector4 Lerp(Vector4 a, Vector4 b, float l)
    {
      return Vector4.Lerp(a, b, l);
    }

    /// <summary>
    /// Turns the x, y, z Euler angles into quaternions, blends them and converts the result back,
    /// giving angles in the 0 to 360 range; w is blended linearly.
    /// </summary>
    private static Vector4 LerpAsQuaternion(Vector4 a, Vector4 b, float l)
    {
      Quaternion qa = Quaternion.Euler(new Vector3(a.x, a.y, a.z));
      Quaternion qb = Quaternion.Euler(new Vector3(b.x, b.y, b.z));
      Quaternion q = Quaternion.Lerp(qa, qb, l);
      Vector3 qv = q.eulerAngles;
      float lv = WorldGlobalAmbienceController.AmbienceState.Lerp(a.w, b.w, l);
      return new Vector4(qv.x, qv.y, qv.z, lv);
    }

    public static bool operator ==(AmbienceState a, AmbienceState b)
    {
      return AmbienceState.Equals(a, b);
    }

    public static bool operator !=(AmbienceState a, AmbienceState b)
    {
      return !AmbienceState.Equals(a, b);
    }

}
}
