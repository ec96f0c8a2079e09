/*
 * Serializable holder for camera clip planes and field of view defaults.
 */
using System;

[Serializable]
public class CameraSettings
{
    public float FarClipPlane = 1000f;
    public float FieldOfView = 40f;
    public float NearClipPlane = 0.1f;
}
