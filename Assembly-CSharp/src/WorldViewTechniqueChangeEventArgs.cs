/*
 * Carries a world view technique and the change action applied to it, for handlers of technique
 * change events.
 */
using System;

public class WorldViewTechniqueChangeEventArgs : EventArgs
{
    public WorldViewTechniqueChangeEventArgs(WorldViewTechniqueChangeAction action, WorldViewTechnique worldViewTechnique)
    {
        this.Action = action;
        this.WorldViewTechnique = worldViewTechnique;
    }

    public WorldViewTechniqueChangeAction Action { get; private set; }

    public WorldViewTechnique WorldViewTechnique { get; private set; }
}
