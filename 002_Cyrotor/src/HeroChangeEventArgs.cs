using System;

/// <summary>
/// A garrison's hero changed: the former and the new one.
/// </summary>
public class HeroChangeEventArgs : EventArgs
{
    public HeroChangeEventArgs(Unit lastHero, Unit newHero)
    {
        this.LastHero = lastHero;
        this.NewHero = newHero;
    }

    public Unit LastHero { get; private set; }

    public Unit NewHero { get; private set; }
}
