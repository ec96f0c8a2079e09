/*
 * Drives a battle unit through one attack on a target. Begin reshapes the formation toward the
 * target, picks a projectile for ranged or friendly-fire actions, and queues attack or reserve
 * flags on each living pawn. Attacking pawns are counted and watched through ActionsFinished; when
 * the count reaches zero, or after the five second Duration, the unit is asked to switch to the
 * idle state. End clears the targeted and altitude effects raised in Begin and reports the attack
 * end to the unit.
 */
using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;
using UnityEngine;

public class WorldBattleUnitState_Attack : WorldBattleUnitState
{
    #region Fields
    /// <summary>
    /// Time at which the cycle started evolving.
    /// </summary>
    private double startTime;

    /// <summary>
    /// Count of the pawns that attack.
    /// </summary>
    private int attackingPawnsCount;

    /// <summary>
    /// Service used to get informations about position of objects in the world.
    /// </summary>
    private IWorldPositionningService worldPositionningService;

    /// <summary>
    /// Provides methods used to get informations about position of objects in the world.
    /// </summary>
    private IGlobalPositionningService positionService;

    /// <summary> The unit that has the highest altitude, regardless of the attacker </summary>
    private WorldBattleUnit highestUnit;

    #endregion

    #region Constructors and Finalizers
    /// <summary>
    /// Initializes a new instance of the <see cref="WorldBattleUnitState_Attack"/> class.
    /// </summary>
    public WorldBattleUnitState_Attack(WorldBattleUnit battleUnit) : base(battleUnit)
    {
        // Services are read from the global registry at construction, so the game service and its
        // world positioning service must already exist when this state is created.
        var gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();

        this.worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();

        // The global positioning service is found only when the current view is a WorldView;
        // otherwise it stays null. ComputeAltitudeDifference, which Begin calls, uses it.
        this.positionService = null;
        IViewService viewService = Cyrotor.Unity.Framework.Services.GetService<IViewService>();
        if (viewService != null && viewService.CurrentView != null)
        {
            WorldView worldView = viewService.CurrentView as WorldView;
            if (worldView != null)
            {
                this.positionService = worldView.CurrentWorldViewTechnique.Services.GetService<IGlobalPositionningService>();
            }
        }
    }
    #endregion

    #region Properties
    /// <summary>
    /// Upper bound in seconds for the attack. Run leaves the state once this much game time has
    /// passed since Begin.
    /// </summary>
    public float Duration { get; private set; }

    /// <summary>
    /// Gets the world battle unit that is the objective of this state.
    /// </summary>
    public WorldBattleUnit Target { get; private set; }

    /// <summary>
    /// Gets the information about the Attack.
    /// </summary>
    public UnitActionAttackInstruction AttackInstruction { get; private set; }

    #endregion

    #region Methods

    /// <summary>
    /// Expects parameters[0] to be the target WorldBattleUnit and parameters[1] its
    /// UnitActionAttackInstruction. The indexing or the casts throw if either entry is missing or
    /// of another type.
    /// </summary>
    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);

        this.Target = (WorldBattleUnit)parameters[0];
        this.AttackInstruction = (UnitActionAttackInstruction)parameters[1];

        this.Duration = 5f;
        this.startTime = Game.Time;

        // New battle events are held back and pawns cannot be interrupted until the state changes;
        // the idle state turns both back on.
        this.BattleUnit.CheckNewBattleEvents = false;
        this.BattleUnit.PawnsCanBeInterrupted = false;

        this.attackingPawnsCount = 0;

        this.BattleUnit.TargetCurrent = this.Target;

        // Reset before ComputeAltitudeDifference, so End only clears an altitude effect raised
        // during this attack.
        this.highestUnit = null;

        this.ComputeAltitudeDifference();

        // The targeted marker is shown only when the current target differs from the theoretical
        // one. End makes the same check before removing it.
        if (BattleUnit.TargetCurrent != BattleUnit.TargetTheorical)
        {
            BattleUnit.TargetCurrent.AlterationController.NotifyEvent(Alteration.Events.UnitStatusFxTargeted, true);
        }

        WorldOrientation orientation = this.worldPositionningService.GetOrientation(this.BattleUnit.WorldPosition, this.Target.WorldPosition);

        // A ranged action at distance 1 or less is treated as melee, so isRanged && !isMelee means
        // a long-range shot. Example: a ranged instruction at distance 3 leaves isMelee false. At
        // distance 1 it sets isMelee true, so only front pawns strike.
        bool isRanged = AttackInstruction.IsRanged;
        bool isFriendlyFire = this.Target.Unit.Garrison.Empire == this.BattleUnit.Unit.Garrison.Empire;
        bool isMelee = !isRanged;

        int distance = this.worldPositionningService.GetDistance(this.BattleUnit.WorldPosition, this.Target.WorldPosition);

        if (distance <= 1)
        {
            isMelee = true;
        }

        WorldFormation formation; 

        // Friendly targets and long-range shots use the Normal formation; every other case uses
        // Offense.
        if (isFriendlyFire || (isRanged && !isMelee))
        {
            formation = WorldFormation.GetFormation(orientation, this.BattleUnit.WorldPawns.Length, WorldFormation.WorldFormationType.Normal);
        }
        else
        {
            formation = WorldFormation.GetFormation(orientation, this.BattleUnit.WorldPawns.Length, WorldFormation.WorldFormationType.Offense);
        }

        // Check if we need to correct the position of each pawn in the formation.
        if (this.BattleUnit.WorldFormation != formation)
        {
            // When the wanted formation differs from the current one, the unit reorients toward
            // the target and refills its front slots. Every living pawn then walks to its new
            // slot.
            this.BattleUnit.WorldFormation = formation;
            this.BattleUnit.Reoriente(this.BattleUnit.WorldFormation, this.worldPositionningService.GetDirection(this.BattleUnit.WorldPosition, this.Target.WorldPosition));
            this.BattleUnit.FillFormationFrontPositions(this.BattleUnit.WorldFormation);

            // Do the moves.
            for (int i = 0; i < this.BattleUnit.WorldPawns.Length; i++)
            {
                if (this.BattleUnit.WorldPawns[i].IsAlive)
                {
                    // Each move targets the slot at the pawn's FormationIndex and faces the attack
                    // orientation. Moves enter the pawn's queue ahead of the flag events added
                    // below.
                    WorldBattleEventWarMove warMove = new WorldBattleEventWarMove(this.BattleUnit.WorldPawns[i], this.BattleUnit.WorldFormation.WorldFormationPositions[this.BattleUnit.WorldPawns[i].FormationIndex], orientation);
                    this.BattleUnit.WorldPawns[i].Enqueue(warMove);
                }
            }
        }
        else if (this.BattleUnit.FillFormationFrontPositions(this.BattleUnit.WorldFormation))
        {
            // Do the moves.
            for (int i = 0; i < this.BattleUnit.WorldPawns.Length; i++)
            {
                // Reached only when FillFormationFrontPositions returned true for the unchanged
                // formation.
                if (this.BattleUnit.WorldPawns[i].IsAlive)
                {
                    WorldBattleEventWarMove warMove = new WorldBattleEventWarMove(this.BattleUnit.WorldPawns[i], this.BattleUnit.WorldFormation.WorldFormationPositions[this.BattleUnit.WorldPawns[i].FormationIndex], orientation);
                    this.BattleUnit.WorldPawns[i].Enqueue(warMove);
                }
            }
        }

        this.BattleUnit.WorldOrientation = orientation;

        BattleActionData_Projectile projectileData = null;

        // A projectile is looked up only for ranged or friendly-fire attacks. For plain melee,
        // projectileData stays null.
        if (isRanged || isFriendlyFire)
        {
            if (this.AttackInstruction.UnitActionsInstructions != null && this.AttackInstruction.UnitActionsInstructions.Count > 0)
            {
                System.Collections.Generic.List<BattleActionData_Projectile> projectiles = new System.Collections.Generic.List<BattleActionData_Projectile>();
                for (int i = 0; i < this.AttackInstruction.UnitActionsInstructions.Count; i++)
                {
                    if (this.AttackInstruction.UnitActionsInstructions[i].BattleAction != null)
                    {
                        projectiles.AddRange(this.AttackInstruction.UnitActionsInstructions[i].BattleAction.GetData<BattleActionData_Projectile>());
                    }
                }

                // Takes the first projectile valid for the range type: close range when the attack
                // counts as melee, long range otherwise. If none fits, the first collected
                // projectile is used. Example: with [A long-only, B close] in a melee case, B is
                // chosen.
                if (projectiles.Count > 0) 
                {
                    BattleActionData_Projectile.RangeRestrictionType restrictionType = BattleActionData_Projectile.RangeRestrictionType.LongRange;
                    if(isMelee)
                    {
                        restrictionType = BattleActionData_Projectile.RangeRestrictionType.CloseRange;
                    }
                    for (int i = 0; i < projectiles.Count; i++)
                    {
                        if (projectiles[i].IsValidForRangeType(restrictionType))
                        {
                            projectileData = projectiles[i];
                            break;
                        }
                    }
                    if(projectileData == null)
                    {
                        projectileData = projectiles[0];
                    }
                }
            }
        }

        // Modify the behaviour of each pawn.
        for (int i = 0; i < this.BattleUnit.WorldPawns.Length; i++)
        {
            if (!this.BattleUnit.WorldPawns[i].IsAlive)
            {
                continue;
            }

            // A pawn attacks when the shot is long range, when it holds a front slot, or when the
            // target is friendly. Every other living pawn is put in reserve.
            if ((isRanged && !isMelee) || this.BattleUnit.WorldFormation.WorldFormationPositions[this.BattleUnit.WorldPawns[i].FormationIndex].IsFront || isFriendlyFire)
            {
                WorldPawnAnimatorConstraint.PawnFlags flags = WorldPawnAnimatorConstraint.PawnFlags.Attack;

                // Friendly targets get the Invoke flag instead of Attack. Ranged pawns receive the
                // projectile first, and Distance is added only for long-range shots.
                if (isFriendlyFire)
                {
                    flags = WorldPawnAnimatorConstraint.PawnFlags.Invoke;
                    BattleUnit.WorldPawns[i].OnRangedAttackStart(projectileData);
                }
                else if(isRanged)
                {
                    if (!isMelee)
                    {
                        flags |= WorldPawnAnimatorConstraint.PawnFlags.Distance;
                    }
                    BattleUnit.WorldPawns[i].OnRangedAttackStart(projectileData);
                }
                // Each attacking pawn starts after its own random delay of 0 to 0.2 seconds.
                float randomDelay = UnityEngine.Random.Range(0f, 0.2f);
                WorldBattleEventPawnFlags pawnEvent = new WorldBattleEventPawnFlags(this.BattleUnit.WorldPawns[i], flags, randomDelay);
                this.BattleUnit.WorldPawns[i].Enqueue(pawnEvent);

                // Each counted pawn subscribes once. WorldBattlePawn_ActionsFinished undoes both
                // the count and the subscription.
                this.attackingPawnsCount++;

                this.BattleUnit.WorldPawns[i].ActionsFinished += this.WorldBattlePawn_ActionsFinished;
            }
            else
            {
                // Change the front of the pawn to move it to close/long distance.
                WorldBattleEventPawnFlags pawnEvent = new WorldBattleEventPawnFlags(this.BattleUnit.WorldPawns[i], WorldPawnAnimatorConstraint.PawnFlags.Reserve | WorldPawnAnimatorConstraint.PawnFlags.AirDefense, 0f);
                this.BattleUnit.WorldPawns[i].Enqueue(pawnEvent);
            }
        }
    }

    /// <summary>
    /// Mirrors Begin. It removes the targeted marker under the same condition, clears the altitude
    /// effect on whichever unit was higher, then reports the attack end to the unit.
    /// </summary>
    public override void End(bool abort)
    {
        base.End(abort);

        if (this.BattleUnit.TargetCurrent != this.BattleUnit.TargetTheorical)
        {
            this.BattleUnit.TargetCurrent.AlterationController.NotifyEvent(Alteration.Events.UnitStatusFxTargeted, false);
        }
        if (this.highestUnit != null)
        {
            this.highestUnit.AlterationController.NotifyEvent(Alteration_UnitStatChange.EventAltitude, false);
        }

        this.BattleUnit.OnAttackEnd();
    }

    /// <summary>
    /// Time-based exit. If the pawns have not all finished within Duration, living pawns are
    /// unsubscribed and the idle state is requested.
    /// </summary>
    public override void Run()
    {
        base.Run();

        // Run the cycle.
        double currentTime = Game.Time;
        double elapsedTime = currentTime - this.startTime;

        if (elapsedTime >= this.Duration)
        {
            for (int i = 0; i < this.BattleUnit.WorldPawns.Length; i++)
            {
                if (!this.BattleUnit.WorldPawns[i].IsAlive)
                {
                    continue;
                }

                this.BattleUnit.WorldPawns[i].ActionsFinished -= this.WorldBattlePawn_ActionsFinished;
            }

            this.BattleUnit.PostStateChange(typeof(WorldBattleUnitState_Idle));
        }
    }

    /// <summary>
    /// Compares the ground altitude under the attacker and the target and, if they differ, notifies
    /// the higher unit with the absolute difference. Example: attacker at 12 and target at 9 gives
    /// the attacker the event with 3; reversed, the target gets it with 3. Equal altitudes raise
    /// nothing and leave highestUnit null.
    /// </summary>
    private void ComputeAltitudeDifference()
    {
        Vector3 attackerPosition2D = this.positionService.GetAbsoluteWorldPosition2D(this.BattleUnit.WorldPosition);
        Vector3 targetPosition2D = this.positionService.GetAbsoluteWorldPosition2D(this.Target.WorldPosition);
        float altitudeAttacker = this.positionService.GetAltitudeFromAbsoluteWorldPosition(attackerPosition2D);
        float altitudeTarget = this.positionService.GetAltitudeFromAbsoluteWorldPosition(targetPosition2D);

        float difference = altitudeAttacker - altitudeTarget;
        if (difference != 0)
        {
            if (difference > 0)
            {
                this.highestUnit = this.BattleUnit;
            }
            else
            {
                difference = -difference;
                this.highestUnit = this.Target;
            }
            this.highestUnit.AlterationController.NotifyEvent(Alteration_UnitStatChange.EventAltitude, true, difference);
        }
    }

    /// <summary>
    /// Called by each counted pawn when its actions finish. Once the count is at or below zero, the
    /// idle state is requested.
    /// </summary>
    private void WorldBattlePawn_ActionsFinished(object sender, WorldBattlePawnActionsFinishedEventArgs args)
    {
        this.attackingPawnsCount--;
        args.BattlePawn.ActionsFinished -= this.WorldBattlePawn_ActionsFinished;

        if (this.attackingPawnsCount <= 0)
        {
            this.BattleUnit.PostStateChange(typeof(WorldBattleUnitState_Idle));
        }
    }
    #endregion
}
