/*
 * Shows a status effect prefab on a battle unit, fading it in and out and letting it trail the
 * unit smoothly. Subclasses set statusFxPrefabName before OnAlterationAdded, which loads the
 * prefab and collects its particle systems, tintable materials and lights, then hides it. PlayFx
 * and StopFx only set fade state through StartFading. Update advances the fade with UpdateFading
 * and deactivates the effect once a fade-out ends. Each frame it also damps the position and
 * scales light intensity by the 2D empire layer's opacity and by whether the active empire can see
 * the unit's tile.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;
using Cyrotor.Utilities.Maps;
using UnityEngine;

public class Alteration_UnitStatusFx : Alteration
{
    public enum FadeType
    {
        None,
        In,
        Out
    }

    /// <summary>
    /// Game.Time when the current fade began; UpdateFading measures progress from it.
    /// </summary>
    protected double fadeStartingTime;

    /// <summary>
    /// Current fade level from 0 (hidden) to 1 (full), applied to tint alpha and light intensity.
    /// </summary>
    protected float fadeValueCurrent;

    /// <summary>
    /// Length in seconds of the current fade; shortened when a fade reverses partway.
    /// </summary>
    protected float fadeDurationCurrent;

    protected float fadeEndValue;

    protected float fadeStartValue;

    protected FadeType fadeTypeCurrent = FadeType.None;

    protected bool isFading;

    protected bool isPlaying;

    protected bool isStopping;

    protected string statusFxPrefabName;

    protected GameObject statusFxGameObject;

    protected Transform statusFxTransform;

    protected ParticleSystem[] statusFxParticleSystems;

    protected List<Material> statusFxMaterials;

    protected Light[] statusFxLights;

    protected Dictionary<Light, float> statusFxLightsDefaultIntensity;

    /// <summary>
    /// Per-tile bit mask of which empires see each tile; Update tests the active empire's bits
    /// against it.
    /// </summary>
    protected GridMap<short> visibilityMap;

    protected IPlayerControllerRepositoryService playerControllerRepositoryService;

    protected ILayerService layerService;

    protected Layer layer2DEmpire;

    /// <summary>
    /// Durations in seconds of Game.Time for a full fade from 0 to 1 or back.
    /// </summary>
    public float FadeInDuration = 0.25f;

    public float FadeOutDuration = 0.5f;

    /// <summary>
    /// SmoothDamp smooth times in seconds; the smaller moving value keeps the effect closer to a
    /// moving unit.
    /// </summary>
    public float PositionDampingDurationMoving = 0.1f;

    public float PositionDampingDurationIdle = 0.35f;

    /// <summary>
    /// Velocity state that SmoothDamp carries between frames; PlayFx resets it after snapping the
    /// effect to its target.
    /// </summary>
    protected Vector3 positionDampingVelocity;

    public WorldBattleUnit WorldBattleUnit
    {
        get; set;
    }

    /// <summary>
    /// True while the effect is shown or still fading out; Update only follows the unit in that
    /// time.
    /// </summary>
    public bool MustBeUpdated
    {
        get
        {
            return isPlaying || isStopping;
        }
    }

    /// <summary>
    /// The view services are optional, and without them the light visibility factor is skipped. If
    /// the prefab path does not load, the effect fields stay null and PlayFx does nothing.
    /// </summary>
    public override void OnAlterationAdded()
    {
        base.OnAlterationAdded();
        WorldBattleUnit = GetComponent<WorldBattleUnit>();
        IViewService service = Cyrotor.Unity.Framework.Services.GetService<IViewService>();
        if (service != null && service.CurrentView != null)
        {
            WorldView worldView = service.CurrentView as WorldView;
            if (worldView != null)
            {
                layerService = worldView.CurrentWorldViewTechnique.GetService<ILayerService>();
                if (layerService != null)
                {
                    layer2DEmpire = layerService.GetLayer<Layer>("View2DEmpire");
                }
                visibilityMap = (worldView.WorldController.World.Atlas.GetMap(WorldAtlas.Maps.Visibility) as GridMap<short>);
                IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
                playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
            }
        }
        UnityEngine.Object original = Resources.Load(statusFxPrefabName);
        if (original != null)
        {
            statusFxGameObject = (UnityEngine.Object.Instantiate(original) as GameObject);
            statusFxTransform = statusFxGameObject.transform;
            // Assumes a WorldBattleUnit component exists on this object.
            statusFxTransform.parent = WorldBattleUnit.transform;
            statusFxParticleSystems = statusFxGameObject.GetComponentsInChildren<ParticleSystem>();
            statusFxMaterials = new List<Material>();
            for (int i = 0; i < statusFxParticleSystems.Length; i++)
            {
                // Renderer.materials returns per-renderer instances, so changing alpha here does
                // not alter the shared materials.
                Material[] materials = statusFxParticleSystems[i].renderer.materials;
                for (int j = 0; j < materials.Length; j++)
                {
                    // Only materials exposing _TintColor are kept, since SetFadingValue fades them
                    // through that property's alpha.
                    if (materials[j].HasProperty("_TintColor"))
                    {
                        statusFxMaterials.Add(materials[j]);
                    }
                }
            }
            statusFxLights = statusFxGameObject.GetComponentsInChildren<Light>();
            statusFxLightsDefaultIntensity = new Dictionary<Light, float>();
            for (int k = 0; k < statusFxLights.Length; k++)
            {
                statusFxLightsDefaultIntensity.Add(statusFxLights[k], statusFxLights[k].intensity);
            }
            // Starts fully transparent and inactive so the first PlayFx fades in from zero.
            SetFadingValue(0f);
            statusFxGameObject.SetActive(false);
            isFading = false;
            isPlaying = false;
            isStopping = false;
        }
    }

    /// <summary>
    /// Hard stop: halts every particle system and deactivates the object with no fade.
    /// </summary>
    protected virtual void InterruptFx()
    {
        if (statusFxGameObject != null)
        {
            if (statusFxParticleSystems != null)
            {
                for (int i = 0; i < statusFxParticleSystems.Length; i++)
                {
                    if (statusFxParticleSystems[i] != null)
                    {
                        statusFxParticleSystems[i].Stop();
                    }
                }
            }
            statusFxGameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Calling it again while already playing does nothing. During a fade-out it reverses the fade
    /// but keeps the running particles instead of clearing and restarting them. From a stopped
    /// state it activates the object, snaps it to the target position and restarts every particle
    /// system.
    /// </summary>
    protected virtual void PlayFx()
    {
        if (isPlaying)
        {
            return;
        }
        if (statusFxGameObject != null)
        {
            StartFading(FadeInDuration, FadeType.In);
            if (!isStopping)
            {
                statusFxGameObject.SetActive(true);
                statusFxTransform.position = GetFxTargetPosition();
                positionDampingVelocity = Vector3.zero;
                if (statusFxParticleSystems != null)
                {
                    for (int i = 0; i < statusFxParticleSystems.Length; i++)
                    {
                        if (statusFxParticleSystems[i] != null)
                        {
                            statusFxParticleSystems[i].Clear();
                            statusFxParticleSystems[i].Play();
                        }
                    }
                }
            }
            else
            {
                isStopping = false;
            }
            isPlaying = true;
        }
    }

    /// <summary>
    /// The default fades out and lets Update deactivate the effect at the end; immediate=true
    /// deactivates it right away and cancels any fade.
    /// </summary>
    protected virtual void StopFx(bool immediate = false)
    {
        isPlaying = false;
        if (!immediate)
        {
            isStopping = true;
            StartFading(FadeOutDuration, FadeType.Out);
        }
        else
        {
            InterruptFx();
            isFading = false;
        }
    }

    /// <summary>
    /// Subtracts the offset, so callers pass how far to shift the effect backwards, for example
    /// after the unit's world position changes.
    /// </summary>
    protected void TranslateFx(Vector3 difference)
    {
        statusFxTransform.position -= difference;
    }

    /// <summary>
    /// The fade is advanced before positioning, and a fade-out that completes this frame interrupts
    /// the effect before MustBeUpdated is checked, so it stops following the unit that same frame.
    /// </summary>
    protected void Update()
    {
        if (isFading)
        {
            isFading = UpdateFading();
            if (!isFading && isStopping)
            {
                InterruptFx();
                isStopping = false;
            }
        }
        if (MustBeUpdated)
        {
            UpdatePosition();
        }
        // Example: layer opacity 0.25 gives a factor of 0.75, and a tile the active empire cannot
        // see makes it 0.
        float lightFactor = 1f;
        if (layer2DEmpire != null && layer2DEmpire.Opacity > 0f)
        {
            lightFactor *= 1f - layer2DEmpire.Opacity;
        }
        if (visibilityMap != null)
        {
            Empire empire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
            int bits = empire.Bits;
            // The tile is visible when any bit of the active empire is set in its map value.
            bool isVisible = (visibilityMap.GetValue(WorldBattleUnit.WorldPosition) & bits) != 0;
            lightFactor *= (isVisible ? 1 : 0);
        }
        if (statusFxLights != null)
        {
            for (int i = 0; i < statusFxLights.Length; i++)
            {
                // The intensity is rebuilt each frame from the stored default, the current fade
                // value and this factor, so it recovers once the unit is visible again.
                statusFxLights[i].intensity = statusFxLightsDefaultIntensity[statusFxLights[i]] * fadeValueCurrent * lightFactor;
            }
        }
    }

    /// <summary>
    /// For a fresh fade the full duration is used. When a fade of the other direction is running,
    /// the new fade starts from the current value and its duration is scaled by the distance left.
    /// For example, a fade-out at 0.4 turning into a fade-in gets a fraction of |(1 - 0.4) / (1 -
    /// 0)| = 0.6, so 0.6 × 0.25 = 0.15 s, running from 0.4. A request in the same direction as a
    /// running fade keeps the running timeline.
    /// </summary>
    private void StartFading(float duration, FadeType fadeType)
    {
        if (fadeType == FadeType.In)
        {
            fadeStartValue = 0f;
            fadeEndValue = 1f;
        }
        else
        {
            fadeStartValue = 1f;
            fadeEndValue = 0f;
        }
        if (isFading)
        {
            if (fadeTypeCurrent == fadeType)
            {
                return;
            }
            float remainingFraction;
            if (fadeValueCurrent < fadeStartValue)
            {
                remainingFraction = Mathf.Abs((fadeEndValue - fadeValueCurrent) / (fadeEndValue - fadeStartValue));
            }
            else
            {
                remainingFraction = Mathf.Abs((fadeEndValue - fadeValueCurrent) / (fadeEndValue - fadeStartValue));
            }
            fadeDurationCurrent = remainingFraction * duration;
            fadeStartValue = fadeValueCurrent;
        }
        else
        {
            fadeDurationCurrent = duration;
        }
        fadeStartingTime = Game.Time;
        fadeTypeCurrent = fadeType;
        isFading = true;
    }

    /// <summary>
    /// Linear interpolation from start to end value. For example, 0.1 s into a 0.25 s fade-in gives
    /// progress 0.4 and value 0.4. Progress is clamped at 1 and the fade counts as complete only
    /// once it exceeds 1. Returns true while more frames are needed.
    /// </summary>
    private bool UpdateFading()
    {
        bool isComplete = false;
        double now = Game.Time;
        double elapsed = now - fadeStartingTime;
        float progress = (float)elapsed / fadeDurationCurrent;
        if (progress > 1f)
        {
            progress = 1f;
            isComplete = true;
        }
        fadeValueCurrent = progress * (fadeEndValue - fadeStartValue) + fadeStartValue;
        SetFadingValue(fadeValueCurrent);
        return !isComplete;
    }

    /// <summary>
    /// Sets tint alpha on every collected material and scales each light from its stored default.
    /// Update then applies the visibility factor to the lights.
    /// </summary>
    private void SetFadingValue(float fadingValue)
    {
        for (int i = 0; i < statusFxMaterials.Count; i++)
        {
            Color color = statusFxMaterials[i].GetColor("_TintColor");
            color.a = fadingValue;
            statusFxMaterials[i].SetColor("_TintColor", color);
        }
        for (int j = 0; j < statusFxLights.Length; j++)
        {
            statusFxLights[j].intensity = statusFxLightsDefaultIntensity[statusFxLights[j]] * fadingValue;
        }
    }

    /// <summary>
    /// Idle units use the longer damping time, so the effect settles more slowly onto a stopped
    /// unit.
    /// </summary>
    private void UpdatePosition()
    {
        Vector3 fxTargetPosition = GetFxTargetPosition();
        if (!WorldBattleUnit.IsMoving)
        {
            statusFxTransform.position = Vector3.SmoothDamp(statusFxTransform.position, fxTargetPosition, ref positionDampingVelocity, PositionDampingDurationIdle);
        }
        else
        {
            statusFxTransform.position = Vector3.SmoothDamp(statusFxTransform.position, fxTargetPosition, ref positionDampingVelocity, PositionDampingDurationMoving);
        }
    }

    /// <summary>
    /// Follows the unit's transform when idle and its pawn barycenter while moving.
    /// </summary>
    private Vector3 GetFxTargetPosition()
    {
        Vector3 result = WorldBattleUnit.transform.position;
        if (WorldBattleUnit.IsMoving)
        {
            result = WorldBattleUnit.PawnBarycenterDummy.transform.position;
        }
        return result;
    }

}
