/*
 * Tells the game server that a contender in an encounter uses a battle action, identified by the
 * action user's name and the body name of the initiating unit. The constructor rejects invalid
 * GUIDs and null arguments and keeps only the names. Pack and Unpack exchange the encounter GUID,
 * the contender GUID, the action user name and the body name, in that order, after the base order
 * data.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderPlayBattleAction : Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderPlayBattleAction";

	[Order.Flow(Order.Control.Editable)]
	public StaticString BattleActionUserName
	{
		get;
		private set;
	}

	[Order.Flow(Order.Control.Editable)]
	public GameEntityGUID ContenderGUID
	{
		get;
		private set;
	}

	[Order.Flow(Order.Control.Editable)]
	public GameEntityGUID EncounterGUID
	{
		get;
		set;
	}

	[Order.Flow(Order.Control.Editable)]
	public StaticString InitiatorsBodyName
	{
		get;
		private set;
	}

	public override StaticString Path
	{
		get { return AuthenticationPath; }
	}

	public OrderPlayBattleAction(GameEntityGUID encounterGuid, GameEntityGUID contenderGuid, BattleActionUser battleActionUser, UnitBodyDefinition initiatorsBody)
	{
		if (!encounterGuid.IsValid)
		{
			throw new ArgumentException("Game entity guid is not valid.", "encounterGuid");
		}

		if (!contenderGuid.IsValid)
		{
			throw new ArgumentException("Game entity guid is not valid.", "contenderGuid");
		}

		if(battleActionUser == null)
		{
			throw new ArgumentNullException("battleActionUser");
		}
		if(initiatorsBody == null)
		{
			throw new ArgumentNullException("initiatorsBody");
		}

		// Only the names are kept, so the packed order carries plain identifiers rather than the
		// objects.
		this.BattleActionUserName = battleActionUser.Name;
		this.ContenderGUID = contenderGuid;
		this.EncounterGUID = encounterGuid;
		this.InitiatorsBodyName = initiatorsBody.Name;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);

		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}

		writer.Write(this.EncounterGUID);
		writer.Write(this.ContenderGUID);
		writer.Write(this.BattleActionUserName.ToString());
		writer.Write(this.InitiatorsBodyName.ToString());
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);

		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}

		// Must follow Pack's order exactly; the GUIDs come back as 8-byte unsigned integers.
		this.EncounterGUID = reader.ReadUInt64();
		this.ContenderGUID = reader.ReadUInt64();
		this.BattleActionUserName = reader.ReadString();
		this.InitiatorsBodyName = reader.ReadString();
	}

	public override string ToString()
	{
		// The contender GUID and the initiator's body name are left out of this text.
		return base.ToString() + string.Format(", encounter guid: {0:X8} battle action user name: {1}.", this.EncounterGUID, this.BattleActionUserName);
	}
}
