/*
 * Reacts to defense boost hits. The event named after this alteration carries a HitInformation.
 * For each hit, the target unit's stat-change alteration is sent the negated DefenseReduction, at
 * most once per attacker per round. The per-round record is emptied on RoundStart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class Alteration_DefenseBoost : Alteration
{
    private readonly StaticString name = new StaticString("Alteration_DefenseBoost");
    /// <summary>
    /// GUIDs of attacker units whose stat change was already sent in the current round.
    /// </summary>
    protected List<GameEntityGUID> alreadyNotifyStatChangeThisRound;
    protected WorldBattleUnit worldBattleUnit;
    public override StaticString Name
    {
        get
        {
            return this.name;
        }
    }
    public override Response HandleEvent(StaticString eventName, params object[] parameters)
    {
        if (eventName == this.Name)
        {
            if (parameters.Length == 1)
            {
                this.TakeDefenseBoost((WorldBattleUnit.HitInformation)parameters[0]);
            }
        }
        else if (eventName == Events.RoundStart)
        {
            this.alreadyNotifyStatChangeThisRound.Clear();
        }
        return Response.Pass;
    }
    public override void OnAlterationAdded()
    {
        base.OnAlterationAdded();
        this.alreadyNotifyStatChangeThisRound = new List<GameEntityGUID>();
        this.worldBattleUnit = base.GetComponent<WorldBattleUnit>();
    }
    protected void TakeDefenseBoost(WorldBattleUnit.HitInformation hitInformation)
    {
        this.PlayFx(hitInformation.TargetUnit);
        // A second hit from the same attacker in one round still reaches PlayFx but sends no
        // further stat change.
        if (!this.alreadyNotifyStatChangeThisRound.Contains(hitInformation.AttackerUnit.Unit.GUID))
        {
            this.NotifyStatChange(hitInformation);
            this.alreadyNotifyStatChangeThisRound.Add(hitInformation.AttackerUnit.Unit.GUID);
        }
    }
    protected void PlayFx(WorldBattleUnit unit)
    {
    }
    protected void NotifyStatChange(WorldBattleUnit.HitInformation hitInformation)
    {
        // The reduction is negated, so a DefenseReduction of 5 is sent as -5. It goes to the hit's
        // target unit, not to this alteration's own unit.
        hitInformation.TargetUnit.AlterationController.NotifyEvent(Alteration_UnitStatChange.EventDefense, -hitInformation.DefenseReduction);
    }
    protected List<WorldBattlePawn> GetPawnsToPlayFxOn(WorldBattleUnit unit)
    {
        var pawnsList = new List<WorldBattlePawn>(unit.WorldPawns);
        // Keeps only living pawns whose formation slot is marked as front.
        pawnsList.RemoveAll(match => !match.IsAlive || !unit.WorldFormation.WorldFormationPositions[match.FormationIndex].IsFront);
        return pawnsList;
    }
}
