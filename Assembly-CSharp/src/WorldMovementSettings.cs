/*
 * Serializable camera movement settings: drag button, axis speed, edge scrolling and the allowed
 * elevation band.
 */
using System;

using UnityEngine;

using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Graphics;

using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

[Serializable]
public class WorldMovementSettings
{
    public Cyrotor.Unity.View.MouseButton DragButton;
    public float AxisMoveSpeedCoef = 6;
    public float DragDelta = 0.1f;
    public float EdgeScrollingSpeedCoef = 5.0f;
    public float EdgeScrollingSmoothCoef = 0.1f;
    public float EdgeScrollingBorderSize = 1;
    public bool EnableEdgeScrolling = true;
    
    public float MinimumElevation = 10;
    public float MaximumElevation = 400.0f;
    /// <summary>
    /// Returns float.Epsilon when the bounds are equal or inverted, so the range is never zero or
    /// negative; bounds of 10 and 400 give 390.
    /// </summary>
    public float ElevationRange { get { return MinimumElevation >= MaximumElevation ? float.Epsilon : this.MaximumElevation - this.MinimumElevation; } }
    
}
