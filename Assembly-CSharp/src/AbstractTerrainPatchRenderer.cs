/*
 * Defines a patch renderer base whose virtual members return neutral defaults for subclasses to
 * override: a zero world position, no height found, decals always ready, a null decal mesh,
 * protection calls that do nothing, and protection version 0. Protection groups a world position,
 * a type code and a value.
 */
using UnityEngine;
using System.Collections.Generic;

public class AbstractTerrainPatchRenderer : PatchRenderer
{
    public class Protection
    {
        public static class ProtectionTypes
        {
            public static int Radius;
            /// <summary>
            /// Radius keeps the int default 0 and Probability is 1, so the two type codes differ.
            /// </summary>
            public static int Probability = 1;
        }

        public WorldPosition Position;
        public int ProtectionType;
        public float Value;

        public Protection(WorldPosition position, int type, float value)
        {
            Position = position;
            ProtectionType = type;
            Value = value;
        }
    }

    public AbstractTerrainPatchRenderer(uint dependentLayerMask, bool hideObjectNotExplored)
        : base(dependentLayerMask, hideObjectNotExplored)
    {
    }

    public virtual Vector3 AbsoluteWorldPosition()
    {
        return Vector3.zero;
    }

    /// <summary>
    /// The default writes 0 into result and returns false, so callers should check the return value
    /// before using the height.
    /// </summary>
    public virtual bool GetYPosition(Vector3 position, ref float result)
    {
        result = 0.0f;
        return false;
    }

    public virtual bool ReadyForDecal()
    {
        return true;
    }

    /// <summary>
    /// Forwards to the seven-argument overload with addColor false and Color.black, so subclasses
    /// only need to override that overload.
    /// </summary>
    public Mesh CreateDecalMesh(Transform transform, float pushDistance, float maximumAngle, Vector2 uVTiling, Vector2 uvOffset)
    {
        return CreateDecalMesh(transform, pushDistance, maximumAngle, uVTiling, uvOffset, false, Color.black);
    }

    public virtual Mesh CreateDecalMesh(Transform transform, float pushDistance, float maximumAngle, Vector2 uvTiling, Vector2 uvOffset, bool addColor, Color color)
    {
        return null;
    }

    public virtual void AddProtection(Protection protection)
    {
    }

    public virtual void RemoveProtection(Protection protection)
    {
    }

    public virtual void FillProtection(WorldPosition position, List<Protection> protections)
    {
    }

    public virtual int ProtectionVersion()
    {
        return 0;
    }
}
