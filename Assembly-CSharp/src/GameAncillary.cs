/*
 * Base class for helpers attached to a game. Ignition keeps the service container as the Game. The
 * load hooks finish at once unless a subclass overrides them, and Releasing drops the Game
 * reference.
 */
using Cyrotor.Unity.Framework;
using System.Collections;
using UnityEngine;

public class GameAncillary : Ancillary
{
    public GameAncillary()
    {
    }

    protected Game Game { get; private set; }

    public override IEnumerator Ignite(IServiceContainer serviceContainer)
    {
        // A second call returns at once, so base ignition never runs twice.
        if (base.HasBeenIgnited)
        {
            yield break;
        }

        yield return base.Ignite(serviceContainer);

        // Base ignition can fail and leave this false, so the container is cast only after it
        // succeeds.
        if (base.HasBeenIgnited)
        {
            this.Game = serviceContainer as Game;

            // A container that is not a Game records an error rather than throwing.
            if (this.Game == null)
            {
                base.SetLastError(Error.ErrorCode.Exception, "Cannot cast the service container into a game interface.");
            }
        }
    }

    public virtual IEnumerator LoadGame(Game game)
    {
        yield break;
    }

    public virtual IEnumerator OnWorldLoaded(World world)
    {
        yield break;
    }

    protected override void Releasing()
    {
        base.Releasing();
        this.Game = null;
    }
}
