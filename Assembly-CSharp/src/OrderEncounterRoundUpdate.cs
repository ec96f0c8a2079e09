/*
 * Carries a round report for one encounter together with the time the round ends, and turns them
 * into bytes and back. Pack writes the base order data, then the encounter GUID as a 64-bit
 * integer, the end time as a double and the report. Unpack must read them in exactly that order,
 * and it builds a fresh RoundReport to fill.
 */
using System.IO;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderEncounterRoundUpdate : Order
{
	public OrderEncounterRoundUpdate(GameEntityGUID encounterGUID, RoundReport report, double endRoundDateTime)
	{
		this.EncounterGUID = encounterGUID;
		this.EndRoundDateTime = endRoundDateTime;
		this.Report = report;
	}

	public static readonly StaticString AuthenticationPath = new StaticString("GameServer/OrderRoundUpdate");

	[Order.Flow(Order.Control.ConsumeResource | Order.Control.NeedResource)]
	public GameEntityGUID EncounterGUID { get; set; }

	[Order.Flow(Order.Control.ConsumeResource | Order.Control.NeedResource)]
	public double EndRoundDateTime { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderEncounterRoundUpdate.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.ConsumeResource | Order.Control.NeedResource)]
	public RoundReport Report { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.EncounterGUID);
		writer.Write(this.EndRoundDateTime);
		// Report must be set before packing, because a null report fails here.
		this.Report.Pack(writer);
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", encounter guid: {0:X8}", this.EncounterGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
		this.EndRoundDateTime = reader.ReadDouble();
		this.Report = new RoundReport();
		this.Report.Unpack(reader);
	}
}
