using System;
using UnityEngine;
using Cyrotor;
using Cyrotor.Extensions;

/// <summary>
/// Routes attack animation events to the battle unit and pawn: hit application, projectile launch
/// and attack end.
/// </summary>
public class Alteration_AnimationEvent : Alteration
{
   private WorldBattleUnit worldBattleUnit;

   private WorldBattlePawn worldBattlePawn;

   // For performance, we avoid allocating multiple times the memory space for a name
   private readonly StaticString name = new StaticString("Alteration_AnimationEvent");

   /// <summary>
   /// Gets the name of this <see cref="Alteration" />.
   /// </summary>
   public override StaticString Name
   {
      get
      {
         return this.name;
      }
   }

   /// <summary>
   /// Called when this <see cref="Alteration" /> has been added, after the constructor.
   /// </summary>
   public override void OnAlterationAdded()
   {
      base.OnAlterationAdded();
      // get the right nearest object
      if (base.gameObject.transform.parent != null)
      {
         this.worldBattleUnit = base.gameObject.transform.parent.GetComponent<WorldBattleUnit>();
      }

      // The unit is looked up on the parent and the pawn on this object; if either is missing
      // every event passes unhandled.
      this.worldBattlePawn = this.GetComponent<WorldBattlePawn>();
   }

   /// <summary>Called when an event is fired on this Hierarchy Node.</summary>
   /// <param name="eventName">The name of the Event. This can be used by the script to determine how to react.</param>
   /// <param name="parameters">The event parameters.</param>
   /// <returns>The response.</returns>
   public override Alteration.Response HandleEvent(StaticString eventName, params object[] parameters)
   {
      if (this.worldBattleUnit == null || this.worldBattlePawn == null)
      {
         return Alteration.Response.Pass;
      }

      if (eventName == Alteration.Events.AlterationHit)
      {
         // Only hit information whose application method is OnHit is applied at this point.
         if (this.worldBattleUnit.HitInformationGiven != null && this.worldBattleUnit.HitInformationGiven.Count > 0)
         {
            this.worldBattleUnit.ApplyHitInformationGivenByApplicationMethod(BattleEffect.BattleEffectRealizationApplicationMethod.OnHit);
         }
      }
      else if (eventName == Alteration.Events.AlterationProjectile)
      {
         this.worldBattlePawn.AlterationController.NotifyEvent(Alteration.Events.LaunchProjectile, this.worldBattlePawn, this.worldBattleUnit.TargetCurrent, this.worldBattlePawn.CurrentProjectileData);
      }
      else if (eventName == Alteration.Events.AlterationAttackEnd)
      {
         // A dead pawn is not sent back to idle so its death state is kept, but its attack is
         // still finished.
         if (this.worldBattlePawn.IsAlive)
         {
            this.worldBattlePawn.WorldPawnAnimatorConstraint.Flags = WorldPawnAnimatorConstraint.PawnFlags.Idle;
         }
         this.worldBattlePawn.FinishAttack();
      }
      return Alteration.Response.Pass;
   }
}
