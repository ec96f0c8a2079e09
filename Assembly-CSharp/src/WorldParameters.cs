/*
 * Holds the world's size in columns and rows, as shorts, and a cyclic-world flag, all fixed at
 * construction.
 */
using UnityEngine;

public struct WorldParameters
{
    public readonly short Columns;

    public readonly bool IsCyclicWorld;

    public readonly short Rows;

    public WorldParameters(short columns, short rows, bool isCyclicWorld)
    {
        this.Columns = columns;
        this.Rows = rows;
        this.IsCyclicWorld = isCyclicWorld;
    }
}
