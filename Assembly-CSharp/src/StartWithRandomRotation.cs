/*
 * Turns an integer random value into an angle based on MinimalRandomAngle, either as a plain
 * remainder or snapped to AngleStep. ApplyTransformation rotates the transform and removes the
 * component. ApplyTransformationToMatrix instead returns a Y rotation premultiplied onto a given
 * matrix.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public class StartWithRandomRotation : StartWithTransformation
{
    public float MinimalRandomAngle = 0;
    public float MaximalRandomAngle = 360;
    public float AngleStep = 0;

    public Vector3 Axis = Vector3.up;
    public Vector3 Origin = Vector3.zero;
    public bool RotateAroundOrigin = false;

    public override void ApplyTransformation(int randomValue)
    {
        float angle = 0;
        float randomAngleRange = MaximalRandomAngle - MinimalRandomAngle;
        if (AngleStep == 0)
        {
            // Float remainder of the integer input: with limits 0 and 360, randomValue 725 gives
            // angle 5. A negative input gives a negative remainder, placing the angle below the
            // minimum.
            angle = MinimalRandomAngle + (randomValue % randomAngleRange);
        }
        else
        {
            // Number of whole steps in the range, which must be at least 1 or the int modulo below
            // divides by zero. For 0 to 360 with step 90 there are 4 steps; randomValue 725 gives
            // 725 % 4 = 1, so the angle is 90, and 360 itself is never reached.
            int angleDivisions = Mathf.FloorToInt(randomAngleRange / AngleStep);
            angle = MinimalRandomAngle + (randomValue % angleDivisions) * AngleStep;
        }

        if (RotateAroundOrigin)
        {
            // Rotates position and orientation in world space around Origin.
            this.transform.RotateAround(Origin, Axis, angle);
        }
        else
        {
            // Rotates in local space, Rotate's default, without moving the position.
            this.transform.Rotate(Axis, angle);
        }

        // One-shot: the component removes itself after rotating.
        Destroy(this);
    }

    public override Matrix4x4 ApplyTransformationToMatrix(int randomValue, Matrix4x4 matrix)
    {
        float randomAngleRange = MaximalRandomAngle - MinimalRandomAngle;
        float angle = 0;
        if (AngleStep == 0)
        {
            angle = MinimalRandomAngle + (randomValue % randomAngleRange);
        }
        else
        {
            int angleDivisions = Mathf.FloorToInt(randomAngleRange / AngleStep);
            angle = MinimalRandomAngle + (randomValue % angleDivisions) * AngleStep;
        }

        Vector3 scale = new Vector3(1, 1, 1);
        // Always about Y; Axis, Origin and RotateAroundOrigin are not read here, and the component
        // is not destroyed.
        Quaternion rotation = Quaternion.Euler(0, angle, 0);

        // Premultiplying applies the rotation after the input matrix's transform, about the world
        // origin.
        return Matrix4x4.TRS(Vector3.zero, rotation, scale) * matrix;
    }
}
