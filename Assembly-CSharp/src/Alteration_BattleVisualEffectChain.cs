/*
 * Turns a request into a BattleVisualEffectChain and keeps it until it ends. The request is an
 * event carrying this alteration's own name. Once per frame every stored chain is advanced, and
 * each chain is dropped as soon as it reports finished. Chains are built with the world parameters
 * and position service this alteration holds, so none is created until those services and the
 * linked WorldBattleUnit exist.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class Alteration_BattleVisualEffectChain : Alteration
{
    #region Fields
    readonly StaticString name = new StaticString("Alteration_BattleVisualEffectChain");
    readonly List<BattleVisualEffectChain> chains = new List<BattleVisualEffectChain>();
    #endregion

    #region Properties
    /// <summary>
    /// Get the alteration name.
    /// </summary>
    public override StaticString Name
    {
        get
        {
            return this.name;
        }
    }

    public WorldBattleUnit WorldBattleUnit { get; set; } 
    #endregion
    
    #region Methods
    public override void OnAlterationAdded()
    {
        base.OnAlterationAdded();
        this.WorldBattleUnit = base.GetComponent<WorldBattleUnit>();
    }

    public override Response HandleEvent(StaticString eventName, params object[] parameters)
    {
        // Exactly four parameters are expected, in this order: effect name (string), repetition
        // (string), repetition count (int) and interval (float). Any other type in those slots
        // makes the casts below throw.
        if (eventName == this.Name && this.worldPositionningService != null && parameters.Length == 4 && this.WorldBattleUnit != null)
        {
            var battleVisualEffectName = (string)parameters[0];
            var repetition = new StaticString((string)parameters[1]);
            var repetitionCount = (int)parameters[2];
            var interval = (float)parameters[3];
            var worldParameters = this.worldPositionningService.World.WorldParameters;
            this.chains.Add(new BattleVisualEffectChain(battleVisualEffectName, (string)repetition, repetitionCount, interval, this.WorldBattleUnit, worldParameters, this.positionService));
        }
        return Response.Pass;
    }

    public void Update()
    {
        for (int i = 0; i < this.chains.Count; i++)
        {
            this.chains[i].Update();
            if (this.chains[i].IsFinished)
            {
                this.chains.RemoveAt(i);
                // Stepping the index back after RemoveAt keeps the element that slid into slot i
                // from being skipped.
                i--;
            }
        }
    }
    #endregion
}
