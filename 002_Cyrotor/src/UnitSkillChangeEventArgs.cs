using System;
using Cyrotor;

/// <summary>
/// A unit's skill reached a level.
/// </summary>
public class UnitSkillChangeEventArgs : EventArgs
{
    public UnitSkillChangeEventArgs(StaticString unitSkillName, int level)
    {
        this.UnitSkillName = unitSkillName;
        this.Level = level;
    }

    public StaticString UnitSkillName { get; set; }

    public int Level { get; set; }
}
