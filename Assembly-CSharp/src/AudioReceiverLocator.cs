/*
 * Each frame, moves this object along its parent's local z axis to a set fraction of the distance
 * from the parent, along its downward tilt, to the height-zero plane. Start caches the parent
 * transform once, and LateUpdate then reads the parent's height and pitch to compute that
 * distance.
 */
using System.Collections;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class AudioReceiverLocator : Cyrotor.Unity.Framework.Behaviour
{
    /// <summary>
    /// Scales the computed depth before it becomes the local z offset.
    /// </summary>
    public float GroundDistancePercent;

    private Transform parentTransform;

    protected override IEnumerator Start()
    {
        this.parentTransform = this.transform.parent;

        yield break;
    }

    protected virtual void LateUpdate()
    {
        // cos(90° − pitch) equals sin(pitch), so depth is height divided by the sine of the tilt.
        // At y = 10 and pitch 30°, cos 60° = 0.5 gives a depth of 20, and a GroundDistancePercent
        // of 0.5 puts the object at local z = 10. It runs in LateUpdate so it uses the parent's
        // pose after this frame's updates.
        float depth = this.parentTransform.position.y / Mathf.Cos((90f - this.parentTransform.eulerAngles.x) * Mathf.Deg2Rad);
        this.transform.localPosition = new Vector3(this.transform.localPosition.x, this.transform.localPosition.y, depth * this.GroundDistancePercent);
    }
}
