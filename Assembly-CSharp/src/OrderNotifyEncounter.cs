/*
 * Announces an encounter along with when its setup stage ends and how long that stage lasts. The
 * values are fixed once the order is built and change only through Unpack. Pack writes the base
 * data, the GUID as a 64-bit integer, and then the setup end time and setup duration as doubles.
 * Unpack must read them in this same order.
 */
using System.IO;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderNotifyEncounter : Order
{
	public OrderNotifyEncounter(GameEntityGUID encounterGuid, double setupEndTime, double setupDuration)
	{
		this.EncounterGUID = encounterGuid;
		this.SetupEndTime = setupEndTime;
		this.SetupDuration = setupDuration;
	}

	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderNotifyEncounter");

	[Order.Flow(Order.Control.NeedResource)]
	public GameEntityGUID EncounterGUID { get; private set; }

	[Order.Flow(Order.Control.NeedResource)]
	public double SetupEndTime { get; private set; }

	[Order.Flow(Order.Control.NeedResource)]
	public double SetupDuration { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderNotifyEncounter.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);

		writer.Write((ulong)this.EncounterGUID);
		writer.Write(this.SetupEndTime);
		writer.Write(this.SetupDuration);
	}

	public override string ToString()
	{
		// The end time is shown with three decimals, so 7.25 appears as 7.250; the duration is
		// left out.
		return base.ToString() + string.Format(", encounter guid: {0}, setup end time: {1:0.000}.", this.EncounterGUID, this.SetupEndTime);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);

		this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
		this.SetupEndTime = reader.ReadDouble();
		this.SetupDuration = reader.ReadDouble();
	}
}
