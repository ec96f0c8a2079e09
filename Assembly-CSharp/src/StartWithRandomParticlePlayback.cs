/*
 * One-shot randomizer that gives each particle system on this object and its children the same
 * random start time and playback speed, then removes itself.
 */
using Cyrotor.Unity.Framework;
using System;
using UnityEngine;

public class StartWithRandomParticlePlayback : Cyrotor.Unity.Framework.Behaviour
{
    public float MinimalSpeed = 0.8f;
    public float MaximalSpeed = 2.0f;

    protected virtual void Start()
    {
        ParticleSystem[] particles = this.GetComponentsInChildren<ParticleSystem>();
        // -1 marks the time as not chosen yet; the first system's duration picks a time between 0
        // and that duration, reused for all others. For example, a duration of 4 might give 1.7
        // for every system.
        float simulationTime = -1.0f;
        float playbackSpeed = UnityEngine.Random.Range(this.MinimalSpeed, this.MaximalSpeed);

        for (int i = 0; i < particles.Length; ++i)
        {
            if (simulationTime < 0.0f)
            {
                simulationTime = UnityEngine.Random.Range(0, particles[i].duration);
            }
            particles[i].time = simulationTime;
            particles[i].playbackSpeed = playbackSpeed;
        }

        // Destroys only this component, so the randomizing runs once.
        Destroy(this);
    }
}
