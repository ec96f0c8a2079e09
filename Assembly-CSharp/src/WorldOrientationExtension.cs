/*
 * Extension methods for WorldOrientation that treat its values 0..5 as six directions 60° apart,
 * wrapping modulo 6, with Undefined handled separately. Lerp and LerpDirection share one branch
 * structure: Lerp gives the orientation reached by turning from the receiver toward other, and
 * LerpDirection gives the matching signed step, so the two must be changed together. ToQuaternion
 * turns an orientation into a rotation about an axis, and Rotate turns it by a number of steps.
 */
using System;
using UnityEngine;

public static class WorldOrientationExtension 
{
    /// <summary>
    /// Returns one 60° step toward other along the shorter way round, but when other is exactly
    /// opposite it returns other directly. Example: 0 toward 4 gives difference 4, a backward turn,
    /// so the result is 5; 5 toward 0 gives -5, a forward turn, so the result is 0.
    /// </summary>
    public static WorldOrientation Lerp(this WorldOrientation worldOrientation, WorldOrientation other)
    {
        bool same = worldOrientation == other;
        WorldOrientation result;
        if (same)
        {
            result = worldOrientation;
        }
        else
        {
            bool undefined = worldOrientation == WorldOrientation.Undefined || other == WorldOrientation.Undefined;
            if (undefined)
            {
                result = WorldOrientation.Undefined;
            }
            else
            {
                int difference = other - worldOrientation;
                // A difference of ±3 means other is opposite, and self+3 mod 6 then equals other.
                bool opposite = Math.Abs(difference) == 3;
                if (opposite)
                {
                    result = (WorldOrientation)(((int)worldOrientation + 3) % 6);
                }
                else
                {
                    // Differences 4 and 5 are shorter going backward; adding 5 mod 6 takes off one
                    // step without going negative.
                    bool wrapsBackward = difference > 3;
                    if (wrapsBackward)
                    {
                        result = (WorldOrientation)(((int)worldOrientation + 5) % 6);
                    }
                    else
                    {
                        bool forward = difference < -3 || difference > 0;
                        if (forward)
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
    /// Signed step count matching Lerp's choice: 0 when equal or when either side is Undefined, 3
    /// when opposite, otherwise -2..2, where a positive value means the forward (+1) turn.
    /// </summary>
    public static int LerpDirection(this WorldOrientation worldOrientation, WorldOrientation other)
    {
        bool same = worldOrientation == other;
        int result;
        if (same)
        {
            result = 0;
        }
        else
        {
            bool undefined = worldOrientation == WorldOrientation.Undefined || other == WorldOrientation.Undefined;
            if (undefined)
            {
                result = 0;
            }
            else
            {
                int difference = other - worldOrientation;
                bool opposite = Math.Abs(difference) == 3;
                if (opposite)
                {
                    result = 3;
                }
                else
                {
                    bool wrapsBackward = difference > 3;
                    if (wrapsBackward)
                    {
                        // Differences 4 and 5 become -2 and -1.
                        result = difference - 6;
                    }
                    else
                    {
                        bool forward = difference < -3 || difference > 0;
                        if (forward)
                        {
                            // For difference in 1..3 this is difference. For difference in -5..-4 it is 2 and 1, for
                            // example 5→0 gives 1.
                            result = (6 + difference) % 6;
                        }
                        else
                        {
                            result = difference;
                        }
                    }
                }
            }
        }
        return result;
    }

    public static Quaternion ToQuaternion(this WorldOrientation worldOrientation)
    {
        // Orientation 0 maps to 90°, and each step takes off 60°: 1 gives 30° and 3 gives -90°.
        return Quaternion.AngleAxis(90f - (int)worldOrientation * 60f, Vector3.up);
    }

    public static Quaternion ToQuaternion(this WorldOrientation worldOrientation, Vector3 axis)
    {
        return Quaternion.AngleAxis(90f - (int)worldOrientation * 60f, axis);
    }

    public static WorldOrientation Rotate(this WorldOrientation orientation, int angle)
    {
        bool undefined = orientation == WorldOrientation.Undefined;
        WorldOrientation result;
        if (undefined)
        {
            result = WorldOrientation.Undefined;
        }
        else
        {
            // Brings angle into 1..11 so the sum is non-negative before % 6. Example: angle -7
            // becomes -1+6 = 5, and orientation 2 becomes 7 % 6 = 1.
            angle = angle % 6 + 6;
            result = (WorldOrientation)(((int)orientation + angle) % 6);
        }
        return result;
    }
}
