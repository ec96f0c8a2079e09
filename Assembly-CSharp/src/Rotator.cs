/*
 * Spins its object each frame about Axis at AngularSpeed degrees per second, either in place or
 * around the world point Origin.
 */
using Cyrotor.Unity.Framework;

using UnityEngine;

public class Rotator : Cyrotor.Unity.Framework.Behaviour
{

    #region Public Variables

    public bool RotateAroundOrigin;

    public float AngularSpeed;

    public Vector3 Axis = Vector3.up;

    public Vector3 Origin = Vector3.zero;

    #endregion Public Variables

    #region Private Methods

    protected virtual void Update()
    {
        // At AngularSpeed 90 and a 0.02 s frame, each step is 1.8 degrees.
        float angle = Time.deltaTime * AngularSpeed;
        ApplyRotation(angle);
    }

    private void ApplyRotation(float angle)
    {
        if (RotateAroundOrigin)
        {
            transform.RotateAround(Origin, Axis, angle);
        }
        else
        {
            transform.Rotate(Axis, angle);
        }
    }

    #endregion Private Methods

}
