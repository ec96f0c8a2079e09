/*
 * Order carrying an encounter GUID, a contender GUID, a reset, forward or backward action and a
 * Deployment. Pack writes, after the base fields, the two GUIDs as 64-bit values, the action as an
 * int and then the deployment's own data. Unpack reads these back in that exact order. Path
 * returns the fixed AuthenticationPath string.
 */
#region Using Directives
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System;
using System.IO;
using System.Xml.Serialization;
#endregion

/// <summary>
/// Represents an order which changes the deployment of a contender in an encounter.
/// </summary>
public class OrderChangeDeployment : Order {
    /// <summary>
    /// Cast to int when packed, so reordering these members changes the meaning of values already
    /// in a stream.
    /// </summary>
    public enum ChangeAction {
        Reset,
        Forward,
        Backward
    }

    #region Attributes
    [Order.Flow(Control.Read)]
    public ChangeAction Action { get; set; }
    [Order.Flow(Control.Read)]
    public GameEntityGUID ContenderGUID { get; set; }
    [Order.Flow(Control.Read)]
    public GameEntityGUID EncounterGUID { get; set; }
    /// <summary>
    /// Deployment is the only property flagged for write as well as read.
    /// </summary>
    [Order.Flow(Control.Read | Control.Write)]
    public Deployment Deployment { get; set; }
    #endregion

    #region Fields
    public static StaticString AuthenticationPath = "GameServer/OrderChangeDeployment";
    #endregion

    #region Properties
    public override StaticString Path {
        get {
            return OrderChangeDeployment.AuthenticationPath;
        }
    }
    #endregion

    #region Constructors
    public OrderChangeDeployment(GameEntityGUID encounterGuid, GameEntityGUID contenderGuid, ChangeAction action) {
        this.EncounterGUID = encounterGuid;
        this.ContenderGUID = contenderGuid;
        this.Action = action;
        // The order starts with an empty Deployment so Pack always has one to write.
        this.Deployment = new Deployment();
    }
    #endregion

    #region Methods
    public override void Pack(BinaryWriter writer) {
        base.Pack(writer);

        // GUIDs are cast to 64-bit integers for writing, and Unpack casts them back in the same
        // order.
        writer.Write((UInt64)this.EncounterGUID);
        writer.Write((UInt64)this.ContenderGUID);
        writer.Write((int)this.Action);
        this.Deployment.Pack(writer);
    }

    /// <summary>
    /// Returns a string that represents the current object.
    /// </summary>
    /// <returns>A string that represents the current object.</returns>
    public override string ToString() {
        // For a Forward action, this appends ", Action: Forward" to the base text.
        return base.ToString() + string.Format(", Action: {0}", this.Action.ToString());
    }

    /// <summary>
    /// Unpacks the specified reader.
    /// </summary>
    public override void Unpack(BinaryReader reader) {
        base.Unpack(reader);

        this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
        this.ContenderGUID = (GameEntityGUID)reader.ReadUInt64();
        this.Action = (ChangeAction)reader.ReadInt32();
        // A new Deployment is created here because an order built without a constructor, as the
        // post order messages do, has none to fill.
        this.Deployment = new Deployment();
        this.Deployment.Unpack(reader);
    }
    #endregion
}
