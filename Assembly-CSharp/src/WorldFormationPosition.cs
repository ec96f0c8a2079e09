/*
 * Holds one formation slot in polar form, a radius and an angle in degrees read from XML
 * attributes, and converts it to Cartesian coordinates on the ground plane.
 */
using UnityEngine;
using System.Xml.Serialization;

public class WorldFormationPosition
{
    #region Constructors
    public WorldFormationPosition()
    {
    }

    public WorldFormationPosition(float radius, float angleInDegrees, bool isFront = false)
    {
        this.Radius = radius;
        this.AngleInDegrees = angleInDegrees;
        this.IsFront = isFront;
    }
    #endregion

    #region Properties

    [XmlAttribute]
    public float Radius { get; private set; }

    [XmlAttribute("Angle")]
    public float AngleInDegrees { get; private set; }

    [XmlIgnore]
    public float AngleInRadians
    {
        get { return this.AngleInDegrees * Mathf.Deg2Rad; }
        set { this.AngleInDegrees = value * Mathf.Rad2Deg; }
    }

    [XmlAttribute]
    public bool IsFront { get; set; }

    [XmlIgnore]
    public float X
    {
        // X and Y come from radius and angle: radius 2 at 90 degrees gives X about 0 and Y 2.
        get { return this.Radius * Mathf.Cos(this.AngleInRadians); }
    }

    [XmlIgnore]
    public float Y
    {
        get { return this.Radius * Mathf.Sin(this.AngleInRadians); }
    }
    #endregion

    #region Custom operator

    public static implicit operator Vector3(WorldFormationPosition worldFormationPosition)
    {
        // Y becomes the z component and height is 0, so radius 2 at 90 degrees becomes about (0,
        // 0, 2).
        return new Vector3(worldFormationPosition.X, 0, worldFormationPosition.Y);
    }

    #endregion
}
