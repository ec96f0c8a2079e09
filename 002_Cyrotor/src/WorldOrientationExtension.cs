using System;
using UnityEngine;

public static class WorldOrientationExtension 
{
    /// <summary>
    /// Takes a single 60° step from worldOrientation toward other along the shorter way. At exactly
    /// opposite facings it jumps straight to the opposite one. Undefined on either side gives
    /// Undefined.
    /// </summary>
    public static WorldOrientation Lerp(this WorldOrientation worldOrientation, WorldOrientation other)
    {
        bool flag = worldOrientation == other;
        WorldOrientation result;
        if (flag)
        {
            result = worldOrientation;
        }
        else
        {
            bool flag2 = worldOrientation == WorldOrientation.Undefined || other == WorldOrientation.Undefined;
            if (flag2)
            {
                result = WorldOrientation.Undefined;
            }
            else
            {
                // The difference lies in -5..5. A value above 3 means the shorter way is backward,
                // for example 0→5 gives 5 and steps to 5. A value below -3 means forward, for
                // example 5→0 gives -5 and steps to 0.
                int num = other - worldOrientation;
                bool flag3 = Math.Abs(num) == 3;
                if (flag3)
                {
                    result = (WorldOrientation)(((int)worldOrientation + 3) % 6);
                }
                else
                {
                    bool flag4 = num > 3;
                    if (flag4)
                    {
                        result = (WorldOrientation)(((int)worldOrientation + 5) % 6);
                    }
                    else
                    {
                        bool flag5 = num < -3 || num > 0;
                        if (flag5)
                        {
                            result = (WorldOrientation)(((int)worldOrientation + 1) % 6);
                        }
                        else
                        {
                            result = (WorldOrientation)(((int)worldOrientation + 5) % 6);
                        }
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Signed number of 60° steps along the shorter way, in -2..3. Opposite facings give +3.
    /// </summary>
    public static int LerpDirection(this WorldOrientation worldOrientation, WorldOrientation other)
    {
        bool flag = worldOrientation == other;
        int result;
        if (flag)
        {
            result = 0;
        }
        else
        {
            bool flag2 = worldOrientation == WorldOrientation.Undefined || other == WorldOrientation.Undefined;
            if (flag2)
            {
                result = 0;
            }
            else
            {
                int num = other - worldOrientation;
                bool flag3 = Math.Abs(num) == 3;
                if (flag3)
                {
                    result = 3;
                }
                else
                {
                    bool flag4 = num > 3;
                    if (flag4)
                    {
                        result = num - 6;
                    }
                    else
                    {
                        bool flag5 = num < -3 || num > 0;
                        if (flag5)
                        {
                            // For num in 1..3 this is num. For num in -5..-4 it is 2 and 1, for
                            // example 5→0 gives 1.
                            result = (6 + num) % 6;
                        }
                        else
                        {
                            result = num;
                        }
                    }
                }
            }
        }
        return result;
    }

    public static Quaternion ToQuaternion(this WorldOrientation worldOrientation)
    {
        // Facing 0 maps to 90°, and each facing turns a further -60°.
        return Quaternion.AngleAxis(90f - (int)worldOrientation * 60f, Vector3.up);
    }

    public static Quaternion ToQuaternion(this WorldOrientation worldOrientation, Vector3 axis)
    {
        return Quaternion.AngleAxis(90f - (int)worldOrientation * 60f, axis);
    }

    public static WorldOrientation Rotate(this WorldOrientation orientation, int angle)
    {
        bool flag = orientation == WorldOrientation.Undefined;
        WorldOrientation result;
        if (flag)
        {
            result = WorldOrientation.Undefined;
        }
        else
        {
            // Brings angle into 1..11 for any int so that the sum below is never negative.
            // Rotate(2, -7) gives -1+6 = 5, then (2+5)%6 = 1.
            angle = angle % 6 + 6;
            result = (WorldOrientation)(((int)orientation + angle) % 6);
        }
        return result;
    }
}
