/*
 * Tests battle messaging and behaviour. Orders and round reports are packed into a memory stream
 * with the messaging writer and read back with its reader, with checks that every written byte is
 * read and the fields survive. A full game is then fought to check that a unit out of range moves
 * before it attacks, and a battle pawn's event queue and the animation event manager are driven
 * directly. The tests that start a game or make game objects reset EngineLoop before and after,
 * because game, view and event services are global.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Cyrotor.Endless.Battle;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Battles: the targeting that a player sets in the targeting phase reaches the contender's intentions; units move
    /// on the battlefield.
    /// </summary>
    [Collection("Engine")]
    public class BattleTests
    {
        /// <summary>
        /// The unit-targeting order has two shapes: one names a target unit (GUID 12, with a
        /// position as well) and one names only a tile. Both are packed back to back into one
        /// stream, so the second Unpack must begin exactly where the first one stopped.
        /// </summary>
        [Fact]
        public void UnitTargeting_CrossesTheWireAndIsKeptPerUnit()
        {
            GameEntityGUID unit = new GameEntityGUID(11ul);
            OrderChangeUnitTargeting onUnit = new OrderChangeUnitTargeting(new GameEntityGUID(1ul), new GameEntityGUID(2ul), unit, new GameEntityGUID(12ul), new WorldPosition(3, 4));
            OrderChangeUnitTargeting onTile = new OrderChangeUnitTargeting(new GameEntityGUID(1ul), new GameEntityGUID(2ul), new GameEntityGUID(13ul), new WorldPosition(5, 6));
            MemoryStream stream = new MemoryStream();
            onUnit.Pack(new Cyrotor.Unity.Messaging.BinaryWriter(stream));
            onTile.Pack(new Cyrotor.Unity.Messaging.BinaryWriter(stream));
            // The stream is rewound so the reader starts at the first byte written. Without this
            // it would start at the end.
            stream.Position = 0;

            // The receiver makes the orders without a constructor, as the post-order messages do.
            Cyrotor.Unity.Messaging.BinaryReader reader = new Cyrotor.Unity.Messaging.BinaryReader(stream);
            // GetUninitializedObject runs no constructor and no field initializer, so Unpack has
            // to restore every piece of state the asserts read.
            OrderChangeUnitTargeting received = (OrderChangeUnitTargeting)FormatterServices.GetUninitializedObject(typeof(OrderChangeUnitTargeting));
            received.Unpack(reader);
            OrderChangeUnitTargeting receivedTile = (OrderChangeUnitTargeting)FormatterServices.GetUninitializedObject(typeof(OrderChangeUnitTargeting));
            receivedTile.Unpack(reader);
            // Position equal to Length shows the two Unpacks read exactly what the two Packs
            // wrote. An extra or missing field would leave bytes unread or run past the end.
            Assert.Equal(stream.Length, stream.Position);
            // TargetingOnUnit chooses which target counts: the unit GUID for the first order, the
            // tile position (5, 6) for the second.
            Assert.True(received.TargetingIntention.TargetingOnUnit);
            Assert.Equal(12ul, (ulong)received.TargetingIntention.TargetUnitGUID);
            Assert.False(receivedTile.TargetingIntention.TargetingOnUnit);
            Assert.Equal(new WorldPosition(5, 6), receivedTile.TargetingIntention.TargetPosition);

            ContenderTargetingIntentions intentions = new ContenderTargetingIntentions();
            // Intentions are stored per unit GUID. The second entry is keyed by the unit that
            // Unpack restored into the tile order.
            intentions.SetTargetingIntentionForUnit(unit, received.TargetingIntention);
            intentions.SetTargetingIntentionForUnit(receivedTile.UnitGUID, receivedTile.TargetingIntention);
            // Assert.Same requires the stored intention to be the very instance passed in.
            Assert.Same(received.TargetingIntention, intentions.GetTargetingIntentionByUnit(unit));
            // The lookup uses a newly made GUID with the same number, 13, so it relies on keys
            // comparing by value.
            Assert.Equal(new WorldPosition(5, 6), intentions.GetTargetingIntentionByUnit(new GameEntityGUID(13ul)).TargetPosition);
        }

        /// <summary>
        /// A unit's round report crosses the wire unchanged: a move with no final orientation, a targeting intention
        /// change (its unit named) and an effect with its realization data.
        /// </summary>
        [Fact]
        public void RoundUnitReport_CrossesTheWireUnchanged()
        {
            GameEntityGUID unit = new GameEntityGUID(11ul);
            // Three instructions of different kinds go into one report, and the reader must
            // rebuild each as its own type, in the same order.
            RoundUnitReport report = new RoundUnitReport(unit, 2);
            // WorldOrientation.Undefined covers the case of a move with no final orientation.
            report.ReportInstruction(new UnitActionMoveInstruction(unit) { FinalOrientation = WorldOrientation.Undefined, Path = new[] { new WorldPosition(1, 2) } });
            // The intention is null, so only the unit GUID, not the intention, is checked after
            // reading.
            report.ReportInstruction(new UnitTargetingIntentionChangedInstruction(unit, null));
            report.ReportInstruction(new BattleEffectUpdateInstruction(unit) { BattleEffectName = "Effect", RealizationApplicationData = "Effect", Damage = 5f });
            MemoryStream stream = new MemoryStream();
            report.Pack(new Cyrotor.Unity.Messaging.BinaryWriter(stream));
            stream.Position = 0;

            // The receiving report is built with placeholder arguments, and Unpack then fills in
            // its contents.
            RoundUnitReport received = new RoundUnitReport(GameEntityGUID.Zero, 0);
            received.Unpack(new Cyrotor.Unity.Messaging.BinaryReader(stream));
            Assert.Equal(stream.Length, stream.Position);
            // The casts by index also check that the instruction order and types survived.
            Assert.Equal(WorldOrientation.Undefined, ((UnitActionMoveInstruction)received.Instructions[0]).FinalOrientation);
            Assert.Equal(new WorldPosition(1, 2), ((UnitActionMoveInstruction)received.Instructions[0]).Path[0]);
            Assert.Equal(unit, received.Instructions[1].UnitGUID);
            Assert.Equal(5f, ((BattleEffectUpdateInstruction)received.Instructions[2]).Damage);
            Assert.Equal("Effect", ((BattleEffectUpdateInstruction)received.Instructions[2]).RealizationApplicationData);
        }

        /// <summary>
        /// A soldier deployed at the back of its area (as the deployment cursor moves it), out of its target's range,
        /// walks toward it before it strikes: the round reports its move from its tile to one in range, then its attack,
        /// and the battlefield moves its battle unit there.
        /// </summary>
        [Fact]
        public void AUnitOutOfItsTargetsRangeMovesBeforeItAttacks()
        {
            EngineLoop.Reset();
            // The game starts in the main turn state, so orders can be posted at once.
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            // The two spawned armies stand beside each other: armies[0] is the player's and
            // armies[1] is attacked.
            Army[] armies = EncounterTests.SpawnArmiesBeside(game, playerController);
            GameEntityGUID soldier = armies[0].StandardUnits[0].GUID;
            IEncounterRepositoryService encounters = game.GetService<IEncounterRepositoryService>();
            WorldPosition back = WorldPosition.Invalid;
            List<UnitActionMoveInstruction> moves = new List<UnitActionMoveInstruction>();
            List<string> actions = new List<string>();
            List<WorldPosition> onTheMap = new List<WorldPosition>();
            // Encounters are made only once the attack is posted, so the handlers are attached
            // when the encounter enters the repository.
            encounters.EncounterRepositoryChange += (sender, e) =>
            {
                Encounter encounter;
                if (!encounters.TryGetValue(e.EncounterGUID, out encounter))
                {
                    return;
                }

                encounter.EncounterStateChange += (s, args) =>
                {
                    // This finds the contender belonging to the player's empire. It is looked up
                    // again on each state change.
                    Contender contender = encounter.Contenders.SingleOrDefault(match => match.Empire == playerController.Empire);
                    if (args.EncounterState == EncounterState.Deployment)
                    {
                        // The relative position (0, 2) inside the deployment area is turned into a
                        // world tile. It is kept in back so the move's path can be compared with
                        // it later.
                        back = contender.Deployment.DeploymentArea.RelativePositionToWorldPosition(new WorldPosition(0, 2));
                        playerController.PostOrder(new OrderChangeUnitDeployment(encounter.GUID, contender.GUID, soldier, back));
                    }
                };
                encounter.RoundUpdate += (s, args) =>
                {
                    // Single throws unless the soldier appears exactly once across all contenders'
                    // unit reports for the round.
                    RoundUnitReport report = args.RoundReport.RoundContenderReports.SelectMany(contender => contender.RoundUnitReports).Single(unit => unit.UnitGUID == soldier);
                    moves.AddRange(report.Instructions.OfType<UnitActionMoveInstruction>());
                    // Each round adds one string: the action types from the report's instructions
                    // and its state reports, joined by "+", such as "Move+Attack".
                    actions.Add(string.Join("+", report.Instructions.Concat(report.RoundUnitStateReports.SelectMany(state => state.Instructions)).OfType<UnitActionInstruction>().Select(action => action.Type)));
                    GameObject worldEncounter;
                    ((WorldView)Services.GetService<IViewService>().CurrentView).CurrentWorldViewTechnique.GetService<IWorldEntityFactoryService>().TryGetValue(encounter.GUID, out worldEncounter);
                    // This records where the map's battle unit for the soldier stands when the
                    // round update is handled.
                    onTheMap.Add(worldEncounter.GetComponent<WorldEncounter>().WorldContenders.SelectMany(contender => contender.WorldBattleUnits).Single(unit => unit.Unit.GUID == soldier).WorldPosition);
                };
            };
            // Fight returns the sequence of states the battle went through, and the last one must
            // be "BattleHasEnded".
            Assert.Equal("BattleHasEnded", EncounterTests.Fight(game, playerController, new OrderAttack(playerController.Empire.Index, armies[0].GUID, armies[1].GUID)).Last());

            // Single requires exactly one move instruction for the soldier over the whole battle.
            UnitActionMoveInstruction move = moves.Single();
            IWorldPositionningService positions = game.GetService<IWorldPositionningService>();
            Assert.Equal(back, move.Path.First());
            // The back tile is more than one tile from the enemy army, so the soldier must move
            // before attacking. The move's end lies at distance 1.
            Assert.True(positions.GetDistance(back, armies[1].WorldPosition) > 1);
            Assert.Equal(1, positions.GetDistance(move.Path.Last(), armies[1].WorldPosition));
            Assert.Equal("Move+Attack", actions[0]);
            // The first round's update still finds the battle unit on the back tile, and the
            // second finds it at the end of the path.
            Assert.Equal(new[] { back, move.Path.Last() }, onTheMap.Take(2));
            EngineLoop.Reset();
        }

        /// <summary>
        /// A pawn's event queued in a new round runs even if the last round's event was still running when the round
        /// started.
        /// </summary>
        [Fact]
        public void APawnsEventQueuedAtTheRoundStartRunsWhileTheLastRoundsEventWasRunning()
        {
            EngineLoop.Reset();
            GameObject body = new GameObject("Pawn");
            body.AddComponent<Animator>();
            body.AddComponent<WorldPawnAnimatorConstraint>();
            WorldBattlePawn pawn = body.AddComponent<WorldBattlePawn>();
            // The battle pawn takes its animator constraint before its base set-up, which needs a unit.
            pawn.Ignite(null, 0, false, null).MoveNext();
            // The attack event is queued and started by EventUpdate, and then RoundStart begins a
            // new round while that event is still current.
            pawn.Enqueue(new WorldBattleEventPawnFlags(pawn, WorldPawnAnimatorConstraint.PawnFlags.Attack, 100f));
            pawn.EventUpdate();
            pawn.RoundStart();
            pawn.Enqueue(new WorldBattleEventPawnFlags(pawn, WorldPawnAnimatorConstraint.PawnFlags.Reserve));
            pawn.EventUpdate();
            // The reserve event, queued after the round start, must have run and set its flags
            // despite the earlier event.
            Assert.Equal(WorldPawnAnimatorConstraint.PawnFlags.Reserve, pawn.WorldPawnAnimatorConstraint.Flags);
            EngineLoop.Reset();
        }
    }

    /// <summary>
    /// Battle pawns: the animation events of a state are handed to the emitter when the state's time reaches them, once a loop.
    /// </summary>
    [Collection("Engine")]
    public class AnimationEventTests
    {
        /// <summary>
        /// The hit event sits at normalized time 0.5. Traced through times 0.2, 0.6, 0.9 and 1.7:
        /// 0.2 is before it (0 events), 0.6 passes it (1), 0.9 is still in the same loop (0), and
        /// 1.7 is the second loop past 0.5 (1).
        /// </summary>
        [Fact]
        public void EventIsDueOnceEachTimeTheStatePassesItsTime()
        {
            UnityEngine.EngineLoop.Reset();
            try
            {
                UnityEngine.RuntimeAnimatorController controller = new UnityEngine.RuntimeAnimatorController();
                MecanimEventData data = new UnityEngine.GameObject("Data").AddComponent<MecanimEventData>();
                MecanimEvent hit = new MecanimEvent();
                hit.NormalizedTime = 0.5f;
                // One data entry binds the controller to its event list. The manager finds events
                // through this entry.
                data.Data = new MecanimEventData.MecanimEventDataEntry[] { new MecanimEventData.MecanimEventDataEntry() };
                data.Data[0].AnimatorController = controller;
                data.Data[0].Events = new MecanimEvent[] { hit };
                // The data source is set on the manager itself, so it stays until the engine is
                // reset.
                MecanimEventManager.SetEventDataSource(new MecanimEventData[] { data });

                UnityEngine.Animator animator = new UnityEngine.GameObject("Pawn").AddComponent<UnityEngine.Animator>();
                animator.runtimeAnimatorController = controller;
                System.Collections.Generic.List<MecanimEvent> due = new System.Collections.Generic.List<MecanimEvent>();
                int[] counts = new int[4];
                MecanimEvent raised = null;
                float[] times = { 0.2f, 0.6f, 0.9f, 1.7f };
                for (int index = 0; index < times.Length; index++)
                {
                    animator.ForceStateNormalizedTime(times[index]);
                    MecanimEventManager.GetEvents(due, controller.GetInstanceID(), animator);
                    counts[index] = due.Count;
                    // This keeps the last event found, so raised holds the hit event reported at
                    // time 1.7.
                    raised = (due.Count > 0) ? due[0] : raised;
                    due.Clear();
                }

                Assert.Equal(new int[] { 0, 1, 0, 1 }, counts);
                // Setting the context from the event also gives it the id of the controller the
                // event was found under.
                MecanimEvent.SetCurrentContext(raised);
                Assert.Equal(controller.GetInstanceID(), MecanimEvent.Context.ControllerId);
                Assert.Same(raised, MecanimEvent.Context.Current);
            }
            finally
            {
                // The reset is in finally, so the global engine state is cleared even when an
                // assertion fails.
                UnityEngine.EngineLoop.Reset();
            }
        }
    }
}
