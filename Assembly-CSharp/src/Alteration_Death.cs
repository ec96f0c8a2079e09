/*
 * Ends a battle pawn's life in two stages. The event named after this alteration stops every
 * running fx on the same alteration controller. A later AlterationDeathEnd event makes the linked
 * pawn perform its death.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class Alteration_Death : Alteration
{
    #region Fields
    readonly StaticString name = new StaticString("Alteration_Death");
    #endregion
    
    #region Properties
    public WorldBattlePawn BattlePawn { get; private set; }

    public override StaticString Name
    {
        get
        {
            return this.name;
        }
    }
    #endregion

    #region Methods
    public override void OnAlterationAdded()
    {
        base.OnAlterationAdded();
        // The pawn is only looked up when the object has a parent; otherwise BattlePawn stays null
        // and AlterationDeathEnd does nothing.
        if (base.gameObject.transform.parent != null)
        {
            this.BattlePawn = base.gameObject.GetComponent<WorldBattlePawn>();
        }
    }

    public override Response HandleEvent(StaticString eventName, params object[] parameters)
    {
        if (eventName == this.Name)
        {
            this.AlterationController.NotifyEvent(Events.StopAllFx, new object[0]);
        }

        if (eventName == Events.AlterationDeathEnd && this.BattlePawn != null)
        {
            this.BattlePawn.PerformDeath(false);
        }

        return Response.Pass;
    }
    #endregion
}
