/*
 * Wraps a battle participant that is looked up by GUID. The constructor fetches the entity from
 * the game's entity repository and keeps it twice: once as a garrison and once as a positionable,
 * and either reference may stay null. Position and orientation are read live from that entity
 * until a caller assigns an override, after which the stored value wins. Targeting calls go
 * straight to the owned intentions object.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class BattleContender : IDisposable
{
    private WorldOrientation overridedWorldOrientation = WorldOrientation.Undefined;

    private WorldPosition overridedWorldPosition = WorldPosition.Invalid;

    public BattleContender(GameEntityGUID guid, byte group)
    {
        GUID = guid;
        Group = group;
        
        IGameService gameService = Services.GetService<IGameService>();
        IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
        IGameEntity gameEntity = null;
        // An unknown GUID aborts construction, but an entity implementing neither interface is
        // accepted and leaves both references null.
        if (!gameEntityRepositoryService.TryGetValue(guid, out gameEntity))
        {
            throw new InvalidOperationException("Invalid game guid.");
        }

        if (gameEntity is IGarrison)
        {
            Garrison = gameEntity as IGarrison;
        }

        if (gameEntity is IWorldPositionable)
        {
            WorldPositionable = gameEntity as IWorldPositionable;
        }
        TargetingInstructions = new ContenderTargetingIntentions();
        // The acknowledgement list and default strategy start null, so readers must handle null
        // until a caller assigns them; state and encounter choice keep their enum defaults.
        ContenderJoinAcknowledges = null;
        DefaultTargetingStrategy = null;
        IncomingReinforcementsCount = 0;
    }

    ~BattleContender()
    {
        Dispose(false);
    }

    public List<SteamID> ContenderJoinAcknowledges { get; set; }

    public ContenderState ContenderState { get; set; }

    public ContenderEncounterOptionChoice ContenderEncounterOptionChoice { get; set; }

    public StaticString DefaultTargetingStrategy { get; set; }

    public Deployment Deployment { get; set; }

    public IGarrison Garrison { get; private set; }

    public GameEntityGUID GUID { get; private set; }

    public byte Group { get; private set; }

    public int IncomingReinforcementsCount { get; set; }

    public ContenderTargetingIntentions TargetingInstructions { get; private set; }

    public WorldOrientation WorldOrientation
    {
        get
        {
            // Undefined means no override. The army's facing is used only when the garrison is an
            // Army, so a non-army without an override reports Undefined.
            if (overridedWorldOrientation == WorldOrientation.Undefined && Garrison is Army)
            {
                return (Garrison as Army).WorldOrientation;
            }
            return overridedWorldOrientation;
        }
        set
        {
            overridedWorldOrientation = value;
        }
    }

    public virtual WorldPosition WorldPosition
    {
        get
        {
            // An invalid override falls back to the entity's position. With no positionable
            // entity, the invalid override itself is returned.
            if (!overridedWorldPosition.IsValid && WorldPositionable != null)
            {
                return WorldPositionable.WorldPosition;
            }
            return overridedWorldPosition;
        }
        set
        {
            overridedWorldPosition = value;
        }
    }

    private IWorldPositionable WorldPositionable { get; set; }

    public void Dispose()
    {
        Dispose(true);
    }

    public void SetTargetingIntentionForUnit(GameEntityGUID unitGUID, UnitTargetingIntention intention)
    {
        TargetingInstructions.SetTargetingIntentionForUnit(unitGUID, intention);
    }

    public UnitTargetingIntention GetTargetingIntentionByUnit(GameEntityGUID unitGUID)
    {
        return TargetingInstructions.GetTargetingIntentionByUnit(unitGUID);
    }

    /// <summary>
    /// Ignores the disposing flag, so the finalizer and explicit calls behave alike; GUID, group
    /// and targeting intentions survive disposal.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        ContenderState = ContenderState.Invalid;
        Deployment = null;
        Garrison = null;
        WorldPositionable = null;
    }
}
