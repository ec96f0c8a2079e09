using System.IO;
using System.Runtime.Serialization;
using Cyrotor.Endless.Battle;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Battles: the targeting that a player sets in the targeting phase reaches the contender's intentions.
    /// </summary>
    public class BattleTests
    {
        [Fact]
        public void UnitTargeting_CrossesTheWireAndIsKeptPerUnit()
        {
            GameEntityGUID unit = new GameEntityGUID(11ul);
            OrderChangeUnitTargeting onUnit = new OrderChangeUnitTargeting(new GameEntityGUID(1ul), new GameEntityGUID(2ul), unit, new GameEntityGUID(12ul), new WorldPosition(3, 4));
            OrderChangeUnitTargeting onTile = new OrderChangeUnitTargeting(new GameEntityGUID(1ul), new GameEntityGUID(2ul), new GameEntityGUID(13ul), new WorldPosition(5, 6));
            MemoryStream stream = new MemoryStream();
            onUnit.Pack(new Cyrotor.Unity.Messaging.BinaryWriter(stream));
            onTile.Pack(new Cyrotor.Unity.Messaging.BinaryWriter(stream));
            stream.Position = 0;

            // The receiver makes the orders without a constructor, as the post-order messages do.
            Cyrotor.Unity.Messaging.BinaryReader reader = new Cyrotor.Unity.Messaging.BinaryReader(stream);
            OrderChangeUnitTargeting received = (OrderChangeUnitTargeting)FormatterServices.GetUninitializedObject(typeof(OrderChangeUnitTargeting));
            received.Unpack(reader);
            OrderChangeUnitTargeting receivedTile = (OrderChangeUnitTargeting)FormatterServices.GetUninitializedObject(typeof(OrderChangeUnitTargeting));
            receivedTile.Unpack(reader);
            Assert.Equal(stream.Length, stream.Position);
            Assert.True(received.TargetingIntention.TargetingOnUnit);
            Assert.Equal(12ul, (ulong)received.TargetingIntention.TargetUnitGUID);
            Assert.False(receivedTile.TargetingIntention.TargetingOnUnit);
            Assert.Equal(new WorldPosition(5, 6), receivedTile.TargetingIntention.TargetPosition);

            ContenderTargetingIntentions intentions = new ContenderTargetingIntentions();
            intentions.SetTargetingIntentionForUnit(unit, received.TargetingIntention);
            intentions.SetTargetingIntentionForUnit(receivedTile.UnitGUID, receivedTile.TargetingIntention);
            Assert.Same(received.TargetingIntention, intentions.GetTargetingIntentionByUnit(unit));
            Assert.Equal(new WorldPosition(5, 6), intentions.GetTargetingIntentionByUnit(new GameEntityGUID(13ul)).TargetPosition);
        }

        /// <summary>
        /// B3: a unit's round report crosses the wire unchanged: a move with no final orientation, a targeting intention
        /// change (its unit named) and an effect with its realization data.
        /// </summary>
        [Fact]
        public void RoundUnitReport_CrossesTheWireUnchanged()
        {
            GameEntityGUID unit = new GameEntityGUID(11ul);
            RoundUnitReport report = new RoundUnitReport(unit, 2);
            report.ReportInstruction(new UnitActionMoveInstruction(unit) { FinalOrientation = WorldOrientation.Undefined, Path = new[] { new WorldPosition(1, 2) } });
            report.ReportInstruction(new UnitTargetingIntentionChangedInstruction(unit, null));
            report.ReportInstruction(new BattleEffectUpdateInstruction(unit) { BattleEffectName = "Effect", RealizationApplicationData = "Effect", Damage = 5f });
            MemoryStream stream = new MemoryStream();
            report.Pack(new Cyrotor.Unity.Messaging.BinaryWriter(stream));
            stream.Position = 0;

            RoundUnitReport received = new RoundUnitReport(GameEntityGUID.Zero, 0);
            received.Unpack(new Cyrotor.Unity.Messaging.BinaryReader(stream));
            Assert.Equal(stream.Length, stream.Position);
            Assert.Equal(WorldOrientation.Undefined, ((UnitActionMoveInstruction)received.Instructions[0]).FinalOrientation);
            Assert.Equal(new WorldPosition(1, 2), ((UnitActionMoveInstruction)received.Instructions[0]).Path[0]);
            Assert.Equal(unit, received.Instructions[1].UnitGUID);
            Assert.Equal(5f, ((BattleEffectUpdateInstruction)received.Instructions[2]).Damage);
            Assert.Equal("Effect", ((BattleEffectUpdateInstruction)received.Instructions[2]).RealizationApplicationData);
        }
    }

    /// <summary>
    /// Battle pawns: the animation events of a state are handed to the emitter when the state's time reaches them, once a loop.
    /// </summary>
    [Collection("Engine")]
    public class AnimationEventTests
    {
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
                data.Data = new MecanimEventData.MecanimEventDataEntry[] { new MecanimEventData.MecanimEventDataEntry() };
                data.Data[0].AnimatorController = controller;
                data.Data[0].Events = new MecanimEvent[] { hit };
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
                    raised = (due.Count > 0) ? due[0] : raised;
                    due.Clear();
                }

                Assert.Equal(new int[] { 0, 1, 0, 1 }, counts);
                MecanimEvent.SetCurrentContext(raised);
                Assert.Equal(controller.GetInstanceID(), MecanimEvent.Context.ControllerId);
                Assert.Same(raised, MecanimEvent.Context.Current);
            }
            finally
            {
                UnityEngine.EngineLoop.Reset();
            }
        }
    }
}
