/*
 * Drives a battle unit that is being attacked. Begin turns it to a Defense formation facing the
 * attacker. When the instruction carries strike-backs and the unit has a positive battle range,
 * front pawns counter-attack while the rest go to reserve. With counter-attacking pawns, the state
 * ends when all of them report ActionsFinished; with none, it waits for the attacker's AttackEnded
 * event. Run caps both cases at five seconds, and End removes the subscriptions.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Graphics.Render;

using UnityEngine;
using System;

public class WorldBattleUnitState_Defense : WorldBattleUnitState
{
    #region Fields
    /// <summary>
    /// Time at which the cycle started evolving.
    /// </summary>
    private double startTime;

    /// <summary>
    /// Service used to get informations about position of objects in the world.
    /// </summary>
    private IWorldPositionningService worldPositionningService;

    /// <summary>
    /// Count of the pawns that attack.
    /// </summary>
    private int attackingPawnsCount;

    /// <summary>
    /// Indicates that the defense had a counter-attack.
    /// </summary>
    private bool counterAttack;
    #endregion

    #region Constructors
    public WorldBattleUnitState_Defense(WorldBattleUnit battleUnit) : base(battleUnit)
    {
        var gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();

        this.worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
    }
    #endregion

    #region Properties
    /// <summary>
    /// Time cap in seconds, set to 5 in Begin.
    /// </summary>
    public float Duration { get; private set; }

    /// <summary>
    /// Gets the world battle unit that initiated this state.
    /// </summary>
    public WorldBattleUnit Attacker { get; private set; }

    /// <summary>
    /// Gets the attack and counter information of attack.
    /// </summary>
    public UnitActionDefendInstruction DefenseInstruction { get; private set; }

    #endregion

    #region Methods
    /// <summary>
    /// Expects parameters[0] to be the attacking WorldBattleUnit and parameters[1] a
    /// UnitActionDefendInstruction with a non-null StrikeBacks array.
    /// </summary>
    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);

        this.Attacker = (WorldBattleUnit)parameters[0];
        this.DefenseInstruction = (UnitActionDefendInstruction)parameters[1];
        // Any strike-back means a counter-attack. Only StrikeBacks[0] decides below whether it is
        // ranged and which projectile is used.
        this.counterAttack = this.DefenseInstruction.StrikeBacks.Length > 0;

        this.Duration = 5f;
        this.startTime = Game.Time;

        this.BattleUnit.CheckNewBattleEvents = false;
        // Pawns stay interruptible only when the unit merely defends; a counter-attack locks them
        // as an attack does.
        this.BattleUnit.PawnsCanBeInterrupted = !counterAttack;

        this.attackingPawnsCount = 0;

        if (this.counterAttack)
        {
            // TargetCurrent changes only for a counter-attack; otherwise the unit keeps its
            // previous target.
            this.BattleUnit.TargetCurrent = this.Attacker;
        }

        WorldOrientation orientation = this.worldPositionningService.GetOrientation(this.BattleUnit.WorldPosition, this.Attacker.WorldPosition);
        // The Defense formation type is the only one used here, whatever the attack.
        WorldFormation formation = WorldFormation.GetFormation(orientation, this.BattleUnit.WorldPawns.Length, WorldFormation.WorldFormationType.Defense);

        // Check if we need to correct the position of each pawn in the formation.
        if (this.BattleUnit.WorldFormation != formation)
        {
            // When the formation changes, the unit reorients toward the attacker and every living
            // pawn walks to its slot. Otherwise pawns move only if FillFormationFrontPositions
            // returns true.
            this.BattleUnit.WorldFormation = formation;
            this.BattleUnit.Reoriente(this.BattleUnit.WorldFormation, this.worldPositionningService.GetDirection(this.BattleUnit.WorldPosition, this.Attacker.WorldPosition));
            this.BattleUnit.FillFormationFrontPositions(this.BattleUnit.WorldFormation);

            // Do the moves.
            for (int i = 0; i < this.BattleUnit.WorldPawns.Length; i++)
            {
                if (this.BattleUnit.WorldPawns[i].IsAlive)
                {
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
                if (this.BattleUnit.WorldPawns[i].IsAlive)
                {
                    WorldBattleEventWarMove warMove = new WorldBattleEventWarMove(this.BattleUnit.WorldPawns[i], this.BattleUnit.WorldFormation.WorldFormationPositions[this.BattleUnit.WorldPawns[i].FormationIndex], orientation);
                    this.BattleUnit.WorldPawns[i].Enqueue(warMove);
                }
            }
        }

        this.BattleUnit.WorldOrientation = orientation;

        // Modify the behaviour of each pawn.
        float battleRange = this.BattleUnit.Unit.GetPropertyValue(SimulationProperties.BattleRange);
        // isRanged stays false without a counter-attack, so StrikeBacks[0] is never read when
        // StrikeBacks is empty.
        bool isRanged = false;
        if (this.counterAttack)
        {
            isRanged = this.DefenseInstruction.StrikeBacks[0].IsRanged;
        }

        BattleActionData_Projectile projectileData = null;
        if(isRanged && this.DefenseInstruction.StrikeBacks[0].UnitActionsInstructions != null && this.DefenseInstruction.StrikeBacks[0].UnitActionsInstructions.Count > 0)
        {
            System.Collections.Generic.List<BattleActionData_Projectile> strikeBackProjectiles = new System.Collections.Generic.List<BattleActionData_Projectile>();
            for (int i = 0; i < this.DefenseInstruction.StrikeBacks[0].UnitActionsInstructions.Count; i++)
            {
                if (this.DefenseInstruction.StrikeBacks[0].UnitActionsInstructions[i].BattleAction != null)
                {
                    strikeBackProjectiles.AddRange(this.DefenseInstruction.StrikeBacks[0].UnitActionsInstructions[i].BattleAction.GetData<BattleActionData_Projectile>());
                }
            }

            if (strikeBackProjectiles.Count > 0) // Shouldn't be 0, but let's protect out of security.
            {
                // Counter attacks are always close range.
                BattleActionData_Projectile.RangeRestrictionType restrictionType = BattleActionData_Projectile.RangeRestrictionType.CloseRange;
                // Prefers the first close-range projectile and falls back to the first one
                // collected. Example: with [A long-only, B long-only], A is chosen.
                for (int i = 0; i < strikeBackProjectiles.Count; i++)
                {
                    if (strikeBackProjectiles[i].IsValidForRangeType(restrictionType))
                    {
                        projectileData = strikeBackProjectiles[i];
                        break;
                    }
                }
                if(projectileData == null)
                {
                    projectileData = strikeBackProjectiles[0];
                }
            }
        }

        for (int i = 0; i < this.BattleUnit.WorldPawns.Length; i++)
        {
            if (!this.BattleUnit.WorldPawns[i].IsAlive)
            {
                continue;
            }

            // Every living pawn receives the projectile when the strike-back is ranged, including
            // pawns that end up in reserve.
            if (isRanged)
            {
                BattleUnit.WorldPawns[i].OnRangedAttackStart(projectileData);
            }

            // Only front-slot pawns counter-attack, and only when the unit's BattleRange is above
            // zero. With a range of 0, every pawn goes to reserve even when strike-backs exist.
            if (counterAttack && battleRange > 0)
            {
                if (this.BattleUnit.WorldFormation.WorldFormationPositions[this.BattleUnit.WorldPawns[i].FormationIndex].IsFront)
                {
                    float randomDelay = UnityEngine.Random.Range(0f, 0.2f);
                    WorldBattleEventPawnFlags pawnEvent = new WorldBattleEventPawnFlags(this.BattleUnit.WorldPawns[i], WorldPawnAnimatorConstraint.PawnFlags.Attack, randomDelay);
                    this.BattleUnit.WorldPawns[i].Enqueue(pawnEvent);

                    this.attackingPawnsCount++;

                    this.BattleUnit.WorldPawns[i].ActionsFinished += this.WorldBattlePawn_ActionsFinished;
                    // The continue skips the reserve event below, so each living pawn gets exactly
                    // one flag event.
                    continue;
                }
            }

            // Change the front of the pawn to move it to close/long distance.
            {
                WorldBattleEventPawnFlags pawnEvent = new WorldBattleEventPawnFlags(this.BattleUnit.WorldPawns[i], WorldPawnAnimatorConstraint.PawnFlags.Reserve | WorldPawnAnimatorConstraint.PawnFlags.AirDefense, 0f);
                this.BattleUnit.WorldPawns[i].Enqueue(pawnEvent);
            }
        }

        // No pawn is attacking, so the end is tied to the attacker's AttackEnded instead. This
        // also happens when counterAttack is true but battleRange is 0 or no living pawn holds a
        // front slot.
        if (this.attackingPawnsCount == 0) // No counter attack, idle at the end.
        {
            Attacker.AttackEnded += WorldBattleUnit_AttackEnded;
        }
    }

    /// <summary>
    /// Unsubscribes from the attacker and from every pawn, living or not. OnAttackEnd is reported
    /// only after a counter-attack.
    /// </summary>
    public override void End(bool abort)
    {
        base.End(abort);

        this.Attacker.AttackEnded -= WorldBattleUnit_AttackEnded;
        for (int i = 0; i < this.BattleUnit.WorldPawns.Length; i++)
        {
            this.BattleUnit.WorldPawns[i].ActionsFinished -= this.WorldBattlePawn_ActionsFinished;
        }

        if (this.counterAttack)
        {
            this.BattleUnit.OnAttackEnd();
        }
    }

    public override void Run()
    {
        base.Run();

        // Run the cycle.
        double currentTime = Game.Time;
        double elapsedTime = currentTime - this.startTime;

        // Once Duration has passed, the pending subscriptions are dropped and idle is requested,
        // whichever end condition was still awaited.
        if (elapsedTime >= this.Duration)
        {
            Attacker.AttackEnded -= WorldBattleUnit_AttackEnded;
            if (this.counterAttack)
            {
                for (int i = 0; i < this.BattleUnit.WorldPawns.Length; i++)
                {
                    if (!this.BattleUnit.WorldPawns[i].IsAlive)
                    {
                        continue;
                    }

                    this.BattleUnit.WorldPawns[i].ActionsFinished -= this.WorldBattlePawn_ActionsFinished;
                }
            }

            this.BattleUnit.PostStateChange(typeof(WorldBattleUnitState_Idle));
        }
    }

    /// <summary>
    /// Counts down the counter-attacking pawns; reaching zero requests the idle state.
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

    /// <summary>
    /// Fires when the attacker's attack ends. The unit goes idle only if no counter-attacking pawn
    /// is still counted.
    /// </summary>
    private void WorldBattleUnit_AttackEnded(object sender, WorldBattleUnitActionsFinishedEventArgs args)
    {
        args.BattleUnit.AttackEnded -= WorldBattleUnit_AttackEnded;
        if (this.attackingPawnsCount <= 0)
        {
            this.BattleUnit.PostStateChange(typeof(WorldBattleUnitState_Idle));
        }
    }
    #endregion
}
