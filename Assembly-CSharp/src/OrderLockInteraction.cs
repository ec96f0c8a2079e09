/*
 * Carries a lock flag, an interaction name and a set of target GUIDs for one empire, as a
 * Planning-flow Order under "GameServer/OrderLockInteraction". Pack writes the empire index, a
 * count-prefixed list of 64-bit GUIDs, the flag and the name. Unpack reads them back in that
 * order, and ReadCount checks the count before the array is allocated.
 */
using System.IO;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderLockInteraction : Order
{
    public OrderLockInteraction(int empireIndex, ulong[] targetsGUID, bool shouldLock, string interactionName)
    {
        this.EmpireIndex = empireIndex;
        this.TargetsGUID = targetsGUID;
        this.ShouldLock = shouldLock;
        this.InteractionName = interactionName;
    }

    public static global::Cyrotor.StaticString AuthenticationPath = new global::Cyrotor.StaticString("GameServer/OrderLockInteraction");

    public override global::Cyrotor.StaticString Path
    {
        get
        {
            return OrderLockInteraction.AuthenticationPath;
        }
    }

    [Order.Flow(Order.Control.Planning)]
    public int EmpireIndex { get; private set; }

    [Order.Flow(Order.Control.Planning)]
    public ulong[] TargetsGUID { get; private set; }

    [Order.Flow(Order.Control.Planning)]
    public bool ShouldLock { get; private set; }

    [Order.Flow(Order.Control.Planning)]
    public string InteractionName { get; private set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.EmpireIndex);
        // The length prefix is what lets Unpack size the array, so it must come before the
        // elements.
        writer.Write(TargetsGUID.Length);
        for (int i = 0; i < TargetsGUID.Length; i++)
        {
            writer.Write(TargetsGUID[i]);
        }
        writer.Write(this.ShouldLock);
        writer.Write(this.InteractionName);
    }

    public override string ToString()
    {
        return base.ToString() + string.Format(", empire index: {0}, lock: {1}", this.EmpireIndex, this.ShouldLock);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.EmpireIndex = reader.ReadInt32();
        // Each target is one 8-byte ulong, so 8 is the number of bytes per element used to bound
        // the count against the remaining stream.
        int targetCount = OrderLockInteraction.ReadCount(reader, 8);
        this.TargetsGUID = new ulong[targetCount];
        for (int i = 0; i < this.TargetsGUID.Length; i++)
        {
            this.TargetsGUID[i] = reader.ReadUInt64();
        }
        this.ShouldLock = reader.ReadBoolean();
        this.InteractionName = reader.ReadString();
    }

    /// <summary>
    /// Reads a 32-bit count and rejects a negative one. On a seekable stream it also rejects a
    /// count that the remaining bytes cannot hold: with 80 bytes left and elementSize 8 the limit
    /// is 10, so a count of 11 throws EndOfStreamException. Non-seekable streams get only the sign
    /// check.
    /// </summary>
    private static int ReadCount(BinaryReader reader, int elementSize)
    {
        int count = reader.ReadInt32();
        if (count < 0)
        {
            throw new InvalidDataException("Invalid element count.");
        }
        Stream stream = reader.BaseStream;
        if (stream.CanSeek && count > (stream.Length - stream.Position) / elementSize)
        {
            throw new EndOfStreamException();
        }
        return count;
    }
}
