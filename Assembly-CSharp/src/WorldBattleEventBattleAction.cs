using UnityEngine;


using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// Plays a battle action's start and end visuals; user actions may also queue an invoke animation
/// on the pawns and hold the queue for a while.
/// </summary>
public class WorldBattleEventBattleAction : WorldBattleEvent<WorldBattleUnit>
{
    double startTime;

    public WorldBattleEventBattleAction(WorldBattleUnit context, BattleActionUpdateInstruction battleActionUpdateInstruction, WorldBattleDirector battleDirector) : base(context)
    {
        BattleActionInstruction = battleActionUpdateInstruction;
        BattleDirector = battleDirector;
        Duration = 0f;
    }

    public BattleActionUpdateInstruction BattleActionInstruction { get; private set; }

    public float Duration { get; private set; }

    public WorldBattleDirector BattleDirector { get; private set; }

    public override bool IsFinished
    {
        get
        {
            if (NeedExecution)
                return false;

            // les séquences de combats n'ont pas une durée fixe, et dépendent des animations à lancer
            // donc on doit attendre un certain temps suivant la durée des animations, pour que la battle action considère sa séquence comme terminée
            if (Duration > 0)
            {
                // Measured on Game.Time, the same clock Execute records startTime from.
                double endTime = Game.Time;
                double elapsedTime = endTime - startTime;

                // With Duration 2 and startTime 10.0, the event stays unfinished until Game.Time
                // reaches 12.0.
                if (elapsedTime < Duration)
                    return false;
            }

            return true;
        }
    }

    public override void Execute()
    {
        NeedExecution = false;
        // Recorded before any branch so IsFinished always has a start to measure from.
        startTime = Game.Time;
        if (BattleActionInstruction.IsBeginning)
            this.BattleDirector.NotifyBattleVisualEffectToUnitAndPawns(Context, Context, Alteration.Events.BattleActionStart, BattleActionInstruction.BattleActionName, BattleActionInstruction);

        if (BattleActionInstruction.BattleActionState == BattleAction.State.Finished)
            this.BattleDirector.NotifyBattleVisualEffectToUnitAndPawns(Context, Context, Alteration.Events.BattleActionEnd, BattleActionInstruction.BattleActionName, BattleActionInstruction);

        // Only in-progress actions look up the database; an unknown name returns early with
        // Duration still zero, so the event finishes at once.
        if (BattleActionInstruction.BattleActionState == BattleAction.State.InProgress)
        {
            IDatabase<BattleAction> battleActionDatabase = Databases.GetDatabase<BattleAction>(false);
            BattleAction ba;
            if (!battleActionDatabase.TryGetValue(BattleActionInstruction.BattleActionName, out ba))
                return;

            if (ba is BattleActionUser)
            {
                // Gestion des "BattleAction de type BattleActionUser", i.e des battle actions type sprint, totem etc
                // on récupere l'information de l'entité parent du BattleActionUpdateInstruction (ici un totem par exemple)
                // on verifie qu'on n'ait pas déjà joué cette battle action récemment
                // mise en file d'attente d'un event qui gère l'animation correspondante
                ParseBattleActionUser(Context, this.BattleActionInstruction, ba);

                // Set even when ParseBattleActionUser queues nothing, so the queue still waits two
                // seconds.
                this.Duration = 2;
            }
        }
    }

    /// <summary>
    /// Queues an invoke flag and a wait for the invoke animation on each living pawn, unless the
    /// action name is already in the encounter unit's last active battle actions.
    /// </summary>
    private void ParseBattleActionUser(WorldBattleUnit worldBattleUnit, BattleActionUpdateInstruction battleActionUpdateInstruction, BattleAction battleAction)
    {
        BattleActionUser battleActionUser = battleAction as BattleActionUser;
        if (battleActionUser == null)
            return;

        EncounterUnit encounterUnit = this.BattleDirector.GetEncounterUnit(battleActionUpdateInstruction);
        // Without a matching encounter unit nothing is queued.
        if (encounterUnit == null)
            return;

        bool play = false;
        for (int j = 0; j < encounterUnit.LastActiveBattleActions.Count; j++)
        {
            if (encounterUnit.LastActiveBattleActions[j].BattleActionName == battleActionUpdateInstruction.BattleActionName)
            {
                play = true;
                break;
            }
        }

        // A name already present counts as recently played and its animation is skipped.
        if (!play)
        {
            for (int i = 0; i < worldBattleUnit.WorldPawns.Length; i++)
            {
                if (worldBattleUnit.WorldPawns[i].IsAlive)
                {
                    // Flag comes first, then the wait, so each pawn enters the invoke state before
                    // the wait for it is checked.
                    WorldBattleEventPawnFlags worldBattleEventPawnFlags = new WorldBattleEventPawnFlags(worldBattleUnit.WorldPawns[i], WorldPawnAnimatorConstraint.PawnFlags.Invoke, 0f);
                    worldBattleUnit.WorldPawns[i].Enqueue(worldBattleEventPawnFlags);

                    WorldBattleEventWaitForAnimationState worldBattleEventWaitForAnimationState = new WorldBattleEventWaitForAnimationState(worldBattleUnit.WorldPawns[i], WorldBattleEventWaitForAnimationState.StateNames.Invoke, WorldPawnAnimatorConstraint.PawnFlags.Invoke);
                    worldBattleUnit.WorldPawns[i].Enqueue(worldBattleEventWaitForAnimationState);
                }
            }
        }
    }
}
