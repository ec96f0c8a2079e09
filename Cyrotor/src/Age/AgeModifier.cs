using UnityEngine;

/// <summary>
/// An animation of a value of its element over Duration seconds of the engine's Time, after StartDelay: started
/// forward (from its start value to its end value) or reversed; IsRunning until it reaches its end.
/// </summary>
public abstract class AgeModifier : MonoBehaviour
{
    public float Duration = 0.25f;

    public float StartDelay;

    private float startTime;

    private bool reverse;

    public bool IsRunning { get; private set; }

    public AgeTransform AgeTransform
    {
        get { return this.GetComponent<AgeTransform>(); }
    }

    public void StartAnimation()
    {
        this.Begin(false);
    }

    public void StartAnimationReverse()
    {
        this.Begin(true);
    }

    /// <summary>
    /// Stops the animation and puts the start value back.
    /// </summary>
    public void Reset()
    {
        this.IsRunning = false;
        this.Apply(0f);
    }

    /// <summary>
    /// Sets the animated value at that ratio (0 the start value, 1 the end value).
    /// </summary>
    public abstract void Apply(float ratio);

    protected static float Lerp(float start, float end, float ratio)
    {
        return start + ((end - start) * ratio);
    }

    protected virtual void Update()
    {
        if (!this.IsRunning)
        {
            return;
        }

        float elapsed = Time.time - this.startTime;
        if (elapsed < 0f)
        {
            return;
        }

        float ratio = this.Duration > 0f ? Mathf.Clamp01(elapsed / this.Duration) : 1f;
        this.Apply(this.reverse ? 1f - ratio : ratio);
        if (ratio >= 1f)
        {
            this.IsRunning = false;
        }
    }

    private void Begin(bool reverse)
    {
        this.reverse = reverse;
        this.startTime = Time.time + this.StartDelay;
        this.IsRunning = true;
        this.Apply(reverse ? 1f : 0f);
    }
}
