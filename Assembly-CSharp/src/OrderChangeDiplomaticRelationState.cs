/*
 * An order that asks for the diplomatic relation between two empires to move to a named state.
 * Both constructors keep only the two empire indices and the state's name. Pack writes the base
 * data, the initiator index, the target index and then the name as a string. Unpack must read
 * these back in exactly that order. Path links the order to its GameServer authentication path.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System;
using System.IO;

public class OrderChangeDiplomaticRelationState : Order
{
    /// <summary>
    /// The string converts implicitly to a StaticString.
    /// </summary>
    public static StaticString AuthenticationPath = "GameServer/OrderChangeDiplomaticRelationState";

    public OrderChangeDiplomaticRelationState(int initiatorEmpireIndex, int targetEmpireIndex, DiplomaticRelationState newDiplomaticRelationState)
    {
        // Only the state's name is stored, so this check is the only use of the object itself.
        if (newDiplomaticRelationState == null)
        {
            throw new ArgumentNullException("newDiplomaticRelationState");
        }

        this.InitiatorEmpireIndex = initiatorEmpireIndex;
        this.TargetEmpireIndex = targetEmpireIndex;
        this.NewDiplomaticRelationStateName = newDiplomaticRelationState.Name;
    }

    public OrderChangeDiplomaticRelationState(int initiatorEmpireIndex, int targetEmpireIndex, StaticString newDiplomaticRelationStateName)
    {
        // A null name and an empty name are both rejected with ArgumentNullException.
        if (StaticString.IsNullOrEmpty(newDiplomaticRelationStateName))
        {
            throw new ArgumentNullException("newDiplomaticRelationStateName");
        }

        this.InitiatorEmpireIndex = initiatorEmpireIndex;
        this.TargetEmpireIndex = targetEmpireIndex;
        this.NewDiplomaticRelationStateName = newDiplomaticRelationStateName;
    }

    [Order.Flow(Order.Control.Parameter)]
    public int InitiatorEmpireIndex { get; private set; }

    [Order.Flow(Order.Control.Parameter)]
    public int TargetEmpireIndex { get; private set; }

    [Order.Flow(Order.Control.Parameter)]
    public StaticString NewDiplomaticRelationStateName { get; private set; }

    public override StaticString Path
    {
        get
        {
            return OrderChangeDiplomaticRelationState.AuthenticationPath;
        }
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.InitiatorEmpireIndex);
        writer.Write(this.TargetEmpireIndex);
        // The name is written as a length-prefixed string so that ReadString in Unpack can read it
        // back.
        writer.Write(this.NewDiplomaticRelationStateName.ToString());
    }

    public override string ToString()
    {
        return base.ToString() + string.Format(", initiator empire index: {0}, target empire index: {1}, new diplomatic relation: {2}", this.InitiatorEmpireIndex, this.TargetEmpireIndex, this.NewDiplomaticRelationStateName);
    }

    public override void Unpack(BinaryReader reader)
    {
        // Base data comes first on both sides, and the fields follow in the same order they were
        // packed.
        base.Unpack(reader);
        this.InitiatorEmpireIndex = reader.ReadInt32();
        this.TargetEmpireIndex = reader.ReadInt32();
        // The string read here becomes a StaticString through implicit conversion.
        this.NewDiplomaticRelationStateName = reader.ReadString();
    }
}
