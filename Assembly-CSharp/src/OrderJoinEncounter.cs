/*
 * Asks the game server to add one or more contenders to an encounter. Each contender carries its
 * GUID, a group byte, a reinforcement flag and a Deployment. The single-contender constructors
 * create a fresh, empty Deployment. Pack and Unpack must keep the same field order: encounter
 * GUID, count, then GUID, group, flag and deployment for each contender.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor.Extensions;
using Cyrotor.Unity.Game.Orders;

public class OrderJoinEncounter : Order
{
    public OrderJoinEncounter(GameEntityGUID encounterGuid, List<OrderJoinEncounter.ContenderInfo> contenderInfo)
    {
        this.EncounterGUID = encounterGuid;
        // The list is stored by reference, not copied, so later changes made by the caller show up
        // in the order.
        if (contenderInfo == null)
        {
            throw new ArgumentNullException("contender");
        }
        this.ContenderInfos = contenderInfo;
    }

    public OrderJoinEncounter(GameEntityGUID encounterGuid, byte group, Army contender, bool isReinforcement = false)
    {
        this.EncounterGUID = encounterGuid;
        if (contender == null)
        {
            throw new ArgumentNullException("contender");
        }

        this.ContenderInfos = new List<OrderJoinEncounter.ContenderInfo>();

        // Declared without new; all four fields are assigned before Add, which the compiler
        // requires for a local struct.
        OrderJoinEncounter.ContenderInfo contenderInfo;
        contenderInfo.Group = group;
        contenderInfo.IsReinforcement = isReinforcement;
        contenderInfo.Deployment = new Deployment();
        contenderInfo.ContenderGUID = contender.GUID;
        this.ContenderInfos.Add(contenderInfo);
    }

    /// <summary>
    /// Takes a bare GUID, so there is no contender object to check for null.
    /// </summary>
    public OrderJoinEncounter(GameEntityGUID encounterGuid, byte group, GameEntityGUID contenderGuid, bool isReinforcement = false)
    {
        this.EncounterGUID = encounterGuid;

        this.ContenderInfos = new List<OrderJoinEncounter.ContenderInfo>();

        OrderJoinEncounter.ContenderInfo contenderInfo;
        contenderInfo.Group = group;
        contenderInfo.IsReinforcement = isReinforcement;
        contenderInfo.Deployment = new Deployment();
        contenderInfo.ContenderGUID = contenderGuid;
        this.ContenderInfos.Add(contenderInfo);
    }

    [ObjectExtension.DumpableStruct]
    public struct ContenderInfo
    {
        public Deployment Deployment;
        public GameEntityGUID ContenderGUID;
        public byte Group;
        public bool IsReinforcement;
    }

    /// <summary>
    /// Static and shared by every instance; Path returns it to identify this order type.
    /// </summary>
    public static Cyrotor.StaticString AuthenticationPath = new Cyrotor.StaticString("GameServer/OrderJoinEncounter");

    [Order.Flow(Order.Control.Relayed)]
    public List<OrderJoinEncounter.ContenderInfo> ContenderInfos { get; set; }

    [Order.Flow(Order.Control.Relayed)]
    public GameEntityGUID EncounterGUID { get; set; }

    public override Cyrotor.StaticString Path
    {
        get
        {
            return OrderJoinEncounter.AuthenticationPath;
        }
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        // Unpack reads this back with ReadUInt64.
        writer.Write(this.EncounterGUID);
        // The count is written as an Int32, and Unpack reads it with ReadInt32 before looping.
        writer.Write(this.ContenderInfos.Count);
        for (int i = 0; i < this.ContenderInfos.Count; i++)
        {
            OrderJoinEncounter.ContenderInfo contenderInfo = this.ContenderInfos[i];
            writer.Write(contenderInfo.ContenderGUID);
            writer.Write(contenderInfo.Group);
            writer.Write(contenderInfo.IsReinforcement);
            // Each Deployment writes its own data, so its Pack and Unpack must agree with each
            // other for the stream to stay aligned.
            contenderInfo.Deployment.Pack(writer);
        }
    }

    public override string ToString()
    {
        return base.ToString() + string.Format(", encounter guid: {0}, contender(s) count: {1}", this.EncounterGUID, this.ContenderInfos.Count);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.EncounterGUID = reader.ReadUInt64();
        int contenderCount = reader.ReadInt32();
        // Replaces any existing list, so unpacking an order never appends to stale contenders.
        this.ContenderInfos = new List<OrderJoinEncounter.ContenderInfo>();
        for (int i = 0; i < contenderCount; i++)
        {
            OrderJoinEncounter.ContenderInfo contenderInfo = new OrderJoinEncounter.ContenderInfo();
            contenderInfo.ContenderGUID = reader.ReadUInt64();
            contenderInfo.Group = reader.ReadByte();
            contenderInfo.IsReinforcement = reader.ReadBoolean();
            // A fresh Deployment is created for each entry and then filled from the stream.
            contenderInfo.Deployment = new Deployment();
            contenderInfo.Deployment.Unpack(reader);
            this.ContenderInfos.Add(contenderInfo);
        }
    }
}
