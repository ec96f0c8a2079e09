/*
 * Client-to-server order asking to unlock a given level of a named skill on one unit. Pack writes
 * the unit identifier, the skill name and the level in that order, and Unpack must read them back
 * in exactly the same sequence.
 */
using System.IO;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderUnlockUnitSkillLevel : Order
{
    public OrderUnlockUnitSkillLevel(int empireIndex, GameEntityGUID unitGuid, StaticString unitSkillName, int unitSkillLevel) : base(empireIndex)
    {
        this.UnitGuid = unitGuid;
        this.UnitSkillName = unitSkillName;
        this.UnitSkillLevel = unitSkillLevel;
    }

    public static StaticString AuthenticationPath = new StaticString("DepartmentOfEducation/OrderUnlockUnitSkillLevel");

    [Order.Flow(Order.Control.ClientToServer)]
    public GameEntityGUID UnitGuid { get; set; }

    [Order.Flow(Order.Control.ClientToServer)]
    public StaticString UnitSkillName { get; set; }

    [Order.Flow(Order.Control.ClientToServer)]
    public int UnitSkillLevel { get; set; }

    public override StaticString Path
    {
        get { return AuthenticationPath; }
    }

    #region IPackable Members

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write((ulong)this.UnitGuid);
        // The StaticString is sent as its text, which BinaryWriter stores with a length prefix,
        // and Unpack rebuilds the StaticString from that text.
        writer.Write(this.UnitSkillName.ToString());
        writer.Write(this.UnitSkillLevel);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.UnitGuid = (GameEntityGUID)reader.ReadUInt64();
        this.UnitSkillName = (StaticString)reader.ReadString();
        // A four-byte signed integer, matching the int written by Pack.
        this.UnitSkillLevel = reader.ReadInt32();
    }

    #endregion
}
