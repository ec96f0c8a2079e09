/*
 * The non-generic base exposes HighlightRequiresVisibility, true by default, so callers can query
 * it without knowing the entity type. The generic base fetches the T component from its own object
 * once base Start has finished, exposes that entity's world position, and drops the reference on
 * destroy.
 */
using System.Collections;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.View;
using UnityEngine;

public abstract class EntityWorldCursorTarget : CursorTarget
{
    public virtual bool HighlightRequiresVisibility
    {
        get { return true; }
    }
}

public abstract class EntityWorldCursorTarget<T> : EntityWorldCursorTarget, IWorldPositionable where T : WorldEntity
{
    public T WorldEntity
    {
        get;
        private set;
    }

    public WorldPosition WorldPosition
    {
        get
        {
            if (this.WorldEntity == null)
            {
                // Invalid before Start has found the entity, or after OnDestroy has cleared it.
                return WorldPosition.Invalid;
            }
            return this.WorldEntity.WorldPosition;
        }
    }

    protected override IEnumerator Start()
    {
        yield return base.Start();
        this.WorldEntity = base.GetComponent<T>();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        this.WorldEntity = null;
    }
}
