/*
 * Wraps a unit's defense as a queued battle event, so its reaction to an attacker starts in order
 * with the other events queued around it.
 */
using UnityEngine;


using Cyrotor.Unity.Framework;

/// <summary>
/// Posts a defense state reacting to the attacker and finishes at once.
/// </summary>
public class WorldBattleEventDefense : WorldBattleEvent<WorldBattleUnit>
{
    IWorldPositionningService worldPositionningService;

    public WorldBattleEventDefense(WorldBattleUnit context, WorldBattleUnit attacker, UnitActionDefendInstruction defenseInstruction) : base(context)
    {
        Attacker = attacker;
        DefenseInstruction = defenseInstruction;
    }

    public WorldBattleUnit Attacker { get; private set; }

    public UnitActionDefendInstruction DefenseInstruction { get; private set; }

    public override bool IsFinished
    {
        get
        {
            // Finished only depends on Execute having run, not on how the defense animation plays
            // out.
            if (NeedExecution)
                return false;

            return true;
        }
    }

    public override void Execute()
    {
        NeedExecution = false;

        // The attacker and instruction are handed on as state arguments; the defense itself runs
        // inside the unit state.
        Context.PostStateChange(typeof(WorldBattleUnitState_Defense), Attacker, DefenseInstruction);
    }
}
