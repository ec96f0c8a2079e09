/*
 * Base for a battle step bound to a context: a new event starts with NeedExecution true, Execute
 * performs the step, and IsFinished tells when it is done.
 */
using UnityEngine;

public abstract class WorldBattleEvent<T> where T : IWorldBattleEventCompliant
{
    public abstract bool IsFinished { get; }

    public WorldBattleEvent(T context)
    {
        NeedExecution = true;
        Context = context;
    }

    public int BitField { get; set; }

    public T Context { get; private set; }

    public bool NeedExecution { get; set; }

    public virtual void Clean()
    {
    }

    public abstract void Execute();
}
