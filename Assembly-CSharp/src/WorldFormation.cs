/*
 * Describes a unit's formation as a set of polar slot positions loaded from a database and rotated
 * for one world orientation. OriginalWorldFormationPositions keeps the stored angles.
 * WorldFormationPositions holds copies turned by 60 degrees per orientation step, and both the
 * constructor and the WorldOrientation setter rebuild that array. GetFormation caches the database
 * values once and picks the first entry whose slot count and type match. Equality compares only
 * type and orientation.
 */
using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Math;
using UnityEngine;
using Cyrotor.Unity.Simulation;
using System.Xml.Serialization;

public struct WorldFormation : IDatatableElement
{
    /// <summary>
    /// Filled on the first GetFormation call; later calls read this cached array instead of the
    /// database.
    /// </summary>
    private static WorldFormation[] worldFormationDatabaseValues;

    private WorldOrientation worldOrientation;

    public WorldFormation(WorldFormationPosition[] worldFormationPositions, WorldOrientation worldOrientation, WorldFormation.WorldFormationType type)
    {
        if (worldFormationPositions == null)
        {
            throw new ArgumentNullException("worldFormationPositions");
        }

        // An undefined orientation is rejected because its numeric value drives the rotation
        // below.
        if (worldOrientation == WorldOrientation.Undefined)
        {
            throw new ArgumentException("World orientation is undefined.");
        }

        this.OriginalWorldFormationPositions = worldFormationPositions;
        this.worldOrientation = worldOrientation;
        this.Type = type;
        this.WorldFormationPositions = new WorldFormationPosition[this.OriginalWorldFormationPositions.Length];
        for (int i = 0; i < this.OriginalWorldFormationPositions.Length; i++)
        {
            // Each slot keeps its radius and front flag and gains 60 degrees per orientation step.
            // An original angle of 30 with orientation value 2 becomes 30 + 120 = 150 degrees. New
            // position objects are created, so the originals are not rotated.
            this.WorldFormationPositions[i] = new WorldFormationPosition(this.OriginalWorldFormationPositions[i].Radius, this.OriginalWorldFormationPositions[i].AngleInDegrees + ((int)worldOrientation * 60), this.OriginalWorldFormationPositions[i].IsFront);
        }
    }

    /// <summary>
    /// Type of formation
    /// </summary>
    public enum WorldFormationType
    {
        /// <summary>
        /// Normal
        /// </summary>
        Normal = 0,
        /// <summary>
        /// Defense
        /// </summary>
        Defense = 1,
        /// <summary>
        /// Offense
        /// </summary>
        Offense = 2
    }

    #region Properties
    [XmlIgnore]
    public Cyrotor.StaticString Name { get; private set; }

    [XmlAttribute]
    public WorldFormation.WorldFormationType Type { get; private set; }

    /// <summary>
    /// Slots as read from data, never rotated.
    /// </summary>
    [XmlElement(ElementName = "WorldFormationPosition", Type = typeof(WorldFormationPosition))]
    public WorldFormationPosition[] OriginalWorldFormationPositions { get; private set; }

    /// <summary>
    /// Rotated slots, not serialized, so they exist only once the constructor or the
    /// WorldOrientation setter has built them.
    /// </summary>
    [XmlIgnore]
    public WorldFormationPosition[] WorldFormationPositions { get; private set; }

    /// <summary>
    /// Gets or sets the world orientation.
    /// </summary>
    /// <value>
    /// The world orientation.
    /// </value>
    public WorldOrientation WorldOrientation
    {
        get
        {
            return this.worldOrientation;
        }

        set
        {
            // Setting the same orientation keeps the current array. Any other value rebuilds it
            // from the originals, so rotations never accumulate.
            if (this.worldOrientation == value)
            {
                return;
            }
            this.worldOrientation = value;
            this.WorldFormationPositions = new WorldFormationPosition[this.OriginalWorldFormationPositions.Length];
            for (int i = 0; i < this.OriginalWorldFormationPositions.Length; i++)
            {
                this.WorldFormationPositions[i] = new WorldFormationPosition(this.OriginalWorldFormationPositions[i].Radius, this.OriginalWorldFormationPositions[i].AngleInDegrees + ((int)this.worldOrientation * 60), this.OriginalWorldFormationPositions[i].IsFront);
            }
        }
    }

    /// <summary>
    /// Gets the name for the XML serialization. Thanks Unity!
    /// </summary>
    /// <value>
    /// The name of the XML serializable.
    /// </value>
    [XmlAttribute("Name")]
    public string XmlSerializableName
    {
        get
        {
            return (string)this.Name;
        }

        private set
        {
            // XML serialization reads and writes the name through this string property because
            // Name is a StaticString.
            this.Name = (Cyrotor.StaticString)value;
        }
    }

    #endregion

    #region Methods

    public static WorldFormation GetFormation(WorldOrientation worldOrientation, int unitSize, WorldFormation.WorldFormationType formationType)
    {
        if (worldFormationDatabaseValues == null)
        {
            var worldFormationDatabase = Databases.GetDatabase<WorldFormation>(false);
            worldFormationDatabaseValues = worldFormationDatabase.GetValues();
        }

        for (int i = 0; i < worldFormationDatabaseValues.Length; i++)
        {
            // The slot count must equal unitSize exactly, and the first match wins. Its original
            // positions are rotated for the requested orientation.
            if (worldFormationDatabaseValues[i].OriginalWorldFormationPositions.Length == unitSize
                && worldFormationDatabaseValues[i].Type == formationType)
            {
                return new WorldFormation(worldFormationDatabaseValues[i].OriginalWorldFormationPositions, worldOrientation, formationType);
            }
        }

        // With no match, the default struct is returned: its position arrays are null, its Type is
        // Normal and its orientation holds the enum's zero value.
        return default(WorldFormation);
    }

    public override bool Equals(object other)
    {
        if (object.ReferenceEquals(other, null))
        {
            return false;
        }

        if (other.GetType() == typeof(WorldFormation))
        {
            var worldFormation = (WorldFormation)other;
            // Positions and name are not compared, so two formations with the same type and
            // orientation are equal even with different slot counts.
            return this.Type == worldFormation.Type && this.WorldOrientation == worldFormation.WorldOrientation;
        }

        return false;
    }

    public override int GetHashCode()
    {
        // Hashing only the type agrees with Equals, since equal formations always share a type.
        return this.Type.GetHashCode();
    }

    /// <summary>
    /// Rotates the formation based on the given orientation.
    /// </summary>
    /// <param name="worldOrientation">The world orientation.</param>
    /// <returns>
    /// A new WorldFormation with the new orientation.
    /// </returns>
    public WorldFormation Rotate(WorldOrientation worldOrientation)
    {
        // Rebuilds from the unrotated originals, so the result depends only on the new
        // orientation, not on the current one.
        return new WorldFormation(this.OriginalWorldFormationPositions, worldOrientation, this.Type);
    }

    #endregion

    #region Custom operators

    /// <summary>
    /// Same rule as Equals: only type and orientation are compared.
    /// </summary>
    public static bool operator ==(WorldFormation left, WorldFormation right)
    {
        return left.Type == right.Type && left.WorldOrientation == right.WorldOrientation;
    }

    public static bool operator !=(WorldFormation left, WorldFormation right)
    {
        return left.Type != right.Type || left.WorldOrientation != right.WorldOrientation;
    }

    #endregion
}
