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
    }
}
