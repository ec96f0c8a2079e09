/*
 * Serializable subclass of the framework camera manager with no members of its own.
 */
using System;

[Serializable]
public class CameraManager : global::Cyrotor.Unity.View.CameraManager
{
}
