/*
 * Draws a fading ribbon behind a weapon by sampling the world positions of two descendant
 * transforms, a base and a tip, and stitching each pair of consecutive samples into a quad.
 * HandleEvent only flips the Emit request flag. The Start coroutine builds a child object holding
 * the mesh, and Update does the rest each frame: it finds the two slots, adds samples on a
 * rotation or timer trigger, drops aged samples and rebuilds the mesh. Emit is the request and
 * Emitting is the running state. After Emit is cleared, Emitting stays true while old samples age
 * out, and drops to false once a rebuild finds fewer than two samples.
 */
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Extensions;

public class Alteration_WeaponTrail : Alteration
{
    /// <summary>
    /// Event names that HandleEvent maps to setting or clearing Emit.
    /// </summary>
    public static StaticString EventStart = new StaticString("Alteration_WeaponTrail_Start");
    public static StaticString EventStop = new StaticString("Alteration_WeaponTrail_Stop");

    /// <summary>
    /// Period of timer-driven sampling in seconds, also used to wrap the countdown in
    /// lastSamplingTime.
    /// </summary>
    public float DeltaTime = 0.2f; // Time offset between samples.
    public float DeltaPosition = 1.0f; // Position offset between samples.
    /// <summary>
    /// Threshold in degrees, compared with Vector3.Angle between the current and last sampled blade
    /// direction.
    /// </summary>
    public float DeltaRotation = 1.0f; // Angle offset between samples.
    /// <summary>
    /// Seconds a sample survives. It drives both the removal of old samples and the white-to-clear
    /// colour fade.
    /// </summary>
    public float LifeTime = 1.0f; // How long do samples live ?
    public Material WeaponTrailMaterial;
    /// <summary>
    /// Request flag set by events. Update turns it into Emitting and clears it again when a slot
    /// transform is missing.
    /// </summary>
    public bool Emit;
    public bool Emitting { get; private set; }
    private readonly StaticString name = new StaticString("Alteration_WeaponTrail");

    private Transform weaponTrailBase;
    private Transform weaponTrailTip;
    /// <summary>
    /// Countdown in seconds to the next timed sample. At 0 the first emitting frame goes negative
    /// and samples at once.
    /// </summary>
    private float lastSamplingTime;
    /// <summary>
    /// Blade direction at the last angle-triggered sample. It starts as zero.
    /// </summary>
    private Vector3 lastSamplingDirection = Vector3.zero;
    /// <summary>
    /// Ordered oldest first, because samples are appended at the end and removed from the front.
    /// </summary>
    private List<Sample> samples = new List<Sample>();
    private GameObject WeaponTrail { get; set; }
    private Mesh WeaponTrailMesh { get; set; }
    public override StaticString Name
    {
        get { return this.name; }
    }

    /// <summary>
    /// Only records the request; Update reacts on its next frame. Every event, known or not,
    /// returns Pass.
    /// </summary>
    public override Response HandleEvent(StaticString eventName, params object[] parameters)
    {
        if (eventName == EventStart)
        {
            Emit = true;
        }
        else if (eventName == EventStop)
        {
            Emit = false;
        }

        return Response.Pass;
    }

    protected override System.Collections.IEnumerator Start()
    {
        yield return base.Start();
        // The trail object is parented with an identity local transform, so sample positions are
        // stored as offsets from its world position.
        WeaponTrail = new GameObject("WeaponTrail");
        WeaponTrail.transform.localScale = Vector3.one;
        WeaponTrail.transform.parent = this.transform;
        WeaponTrail.transform.localPosition = Vector3.zero;
        WeaponTrail.transform.localRotation = Quaternion.identity;
        MeshFilter meshFilter = WeaponTrail.AddComponent<MeshFilter>();
        MeshRenderer meshRenderer = WeaponTrail.AddComponent<MeshRenderer>();
        meshRenderer.material = WeaponTrailMaterial;

        // Create meshes
        WeaponTrailMesh = new Mesh();
        // The StaticString name is cast to string to label the mesh.
        WeaponTrailMesh.name = (string)name + ".WeaponTrailMesh";
        meshFilter.mesh = WeaponTrailMesh;
    }

    protected virtual void Update()
    {
        if (Emit)
        {
            // Search for particles slots (once)
            if (weaponTrailBase == null)
            {
                // Looked up by name only while null, so a found slot is reused. If it is missing,
                // emission is cancelled and the lookup is retried on the next Emit.
                this.weaponTrailBase = this.transform.Search("WeaponTrail.Base");
                if (this.weaponTrailBase == null)
                {
                    Emit = false;
                    Emitting = false;
                    return;
                }
            }

            if (weaponTrailTip == null)
            {
                this.weaponTrailTip = this.transform.Search("WeaponTrail.Tip");
                if (this.weaponTrailTip == null)
                {
                    Emit = false;
                    Emitting = false;
                    return;
                }
            }

            // Prepare material (once)
            if (!Emitting)
            {
                // The material is reassigned each time emission starts from the stopped state.
                Emitting = true;
                MeshRenderer meshRenderer = this.WeaponTrail.GetComponent<MeshRenderer>();
                meshRenderer.material = this.WeaponTrailMaterial;
            }
        }

        if (Emitting)
        {
            bool addFirstSample = false;
            bool forceMeshUpdate = false;
            
            // Check if we as to add sample because of angle
            Vector3 currentDirection = weaponTrailTip.position - weaponTrailBase.position;
            // Example: with DeltaRotation 1, a swing that turns the base-to-tip direction by 3
            // degrees since the last sampled direction adds a sample and stores the new direction.
            if (Vector3.Angle(currentDirection, this.lastSamplingDirection) > this.DeltaRotation)
            {
                this.lastSamplingDirection = currentDirection;
                // While fading out, with Emit false, no samples are added; the mesh only ages.
                addFirstSample = Emit; // do not add samples when not emiting (otherwise weapon trail is creating "line" after moving)
                forceMeshUpdate = true;
            }
            
            // Check if we have to add sample by time
            if (!addFirstSample)
            {
                // Runs only when the angle test did not already add a sample.
                lastSamplingTime -= Time.deltaTime;
                if (lastSamplingTime < 0)
                {
                    // C# % keeps the sign, so the wrap preserves the cadence. Example: DeltaTime
                    // 0.2 and countdown −0.07 give −0.07 % 0.2 = −0.07, plus 0.2 = 0.13 seconds to
                    // the next sample; −0.45 gives 0.15.
                    lastSamplingTime %= DeltaTime;
                    lastSamplingTime += DeltaTime;
                    
                    addFirstSample = Emit; // do not add samples when not emiting (otherwise weapon trail is creating "line" after moving)
                    forceMeshUpdate = true;
                }
            }

            // add new sample
            if (addFirstSample)
            {
                Sample firstSample = new Sample();
                // Both points are stored relative to the trail object's world position, matching
                // the vertex space of the child mesh.
                firstSample.Base = weaponTrailBase.position - WeaponTrail.transform.position;
                firstSample.Tip = weaponTrailTip.position - WeaponTrail.transform.position;
                firstSample.Time = Time.time;
                samples.Add(firstSample);
            }
            
            // early exit if no samples
            if (samples.Count == 0)
            {
                return;
            }
            
            // remove old samples
            int firstIndexToKeep = samples.Count;
            // Scans from the oldest sample for the first one younger than LifeTime, then keeps one
            // older sample so the tail reaches the expiry edge. Example: ages 1.3, 1.1, 0.8, 0.2
            // with LifeTime 1 give index 2, then 1, so only the first is removed. If all samples
            // are expired, the whole list goes. If the first sample is young, the result is −1 and
            // nothing is removed.
            for (int i = 0; i < samples.Count; i++)
            {
                Sample sample = samples[i];
                float currentTime = Time.time;
                float age = currentTime - sample.Time;
                if (age < this.LifeTime)
                {
                    firstIndexToKeep = i - 1; // keep one sample before
                    break;
                }
            }
            if (firstIndexToKeep > 0)
            {
                samples.RemoveRange(0, firstIndexToKeep);
                forceMeshUpdate = true;
            }
            
            // Update mesh if needed
            if (forceMeshUpdate)
            {
                // Clear mesh
                WeaponTrailMesh.Clear();

                // Update mesh only if we have at least two samples
                if (samples.Count > 1)
                {
                    // Create mesh
                    Vector3[] vertices = new Vector3[(samples.Count * 2)];
                    // Two vertices, colours and UVs per sample, and six triangle indices per
                    // segment. Example: 3 samples give 6 vertices and 12 indices.
                    Vector2[] uv = new Vector2[(samples.Count * 2)];
                    int[] triangles = new int[(samples.Count - 1) * 6];
                    Color[] colors = new Color[(samples.Count * 2)];
                    for (int i = 0; i < samples.Count; i++)
                    {
                        // Get sample
                        Sample sample = samples[i];

                        // Calculate age, lifetime and color of the current sample
                        var age = Time.time - sample.Time;
                        // This can exceed 1 for the kept older sample; Color.Lerp clamps it, so
                        // that edge is fully clear.
                        float lifeTimePercent = age / LifeTime;

                        // Vertices & colors
                        vertices[i * 2] = sample.Base;
                        vertices[(i * 2) + 1] = sample.Tip;
                        var color = Color.Lerp(Color.white, Color.clear, lifeTimePercent);
                        colors[i * 2] = color;
                        colors[(i * 2) + 1] = color;

                        // UV
                        float uvX = (float)i / (float)samples.Count;
                        uv[i * 2] = new Vector2(uvX, 0);
                        uv[(i * 2) + 1] = new Vector2(uvX, 1);

                        // Triangles
                        if (i > 0)
                        {
                            // Two triangles join sample i−1 to sample i. For i = 1 these are (0,
                            // 1, 2) and (3, 2, 1).
                            triangles[(i - 1) * 6] = (i * 2) - 2;
                            triangles[((i - 1) * 6) + 1] = (i * 2) - 1;
                            triangles[((i - 1) * 6) + 2] = i * 2;
                            triangles[((i - 1) * 6) + 3] = (i * 2) + 1;
                            triangles[((i - 1) * 6) + 4] = i * 2;
                            triangles[((i - 1) * 6) + 5] = (i * 2) - 1;
                        }
                    }

                    // Send mesh to GPU
                    WeaponTrailMesh.Clear();
                    WeaponTrailMesh.vertices = vertices;
                    WeaponTrailMesh.colors = colors;
                    WeaponTrailMesh.uv = uv;
                    WeaponTrailMesh.triangles = triangles;
                }
                else
                {
                    // Not enough samples : stop emitting
                    this.Emitting = this.Emit;
                }
            }
        }
    }

    /// <summary>
    /// A captured blade edge: base and tip offsets plus the Time.time at which they were taken.
    /// </summary>
    private struct Sample
    {
        public Vector3 Base;
        public Vector3 Tip;
        public float Time;
    }
}
