/*
 * Extends the base attack order with the defender garrison's GUID. The GUID is appended to the
 * wire data after the base fields, and the order reuses the base attack authentication path.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderAttackCity : OrderAttack
{
	public OrderAttackCity(int empireIndex, GameEntityGUID attackerGuid, GameEntityGUID districtGuid) : base(empireIndex, attackerGuid, districtGuid)
	{
	}

	[Order.Flow(Order.Control.Golem)]
	public GameEntityGUID DefenderGarrisonGuid
	{
		get;
		set;
	}

	public override StaticString Path
	{
		get
		{
			return OrderAttack.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(DefenderGarrisonGuid);
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", defender garrison guid: {0:X8}", DefenderGarrisonGuid);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		// This is read after base.Unpack as 8 bytes, so Pack must keep writing this field last,
		// after base.Pack.
		this.DefenderGarrisonGuid = reader.ReadUInt64();
	}
}
