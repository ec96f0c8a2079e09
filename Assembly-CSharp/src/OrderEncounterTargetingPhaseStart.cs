/*
 * Starts the targeting phase of an encounter, carrying when the phase ends, how long it lasts and
 * the round report. After the base order data the fields go to the stream in a fixed order: GUID,
 * end time, duration, report. Unpack mirrors that order, so a new field has to be added at the
 * same place in both methods.
 */
using System.IO;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderEncounterTargetingPhaseStart : Order
{
	public OrderEncounterTargetingPhaseStart(GameEntityGUID encounterGUID, double endPhaseDateTime, double phaseDuration, RoundReport report)
	{
		this.EncounterGUID = encounterGUID;
		this.EndPhaseDateTime = endPhaseDateTime;
		this.PhaseDuration = phaseDuration;
		this.Report = report;
	}

	public static readonly StaticString AuthenticationPath = new StaticString("GameServer/EncounterTargetingPhaseStart");

	[Order.Flow(Order.Control.ConsumeResource | Order.Control.NeedResource)]
	public GameEntityGUID EncounterGUID { get; set; }

	[Order.Flow(Order.Control.ConsumeResource | Order.Control.NeedResource)]
	public double EndPhaseDateTime { get; set; }

	/// <summary>
	/// Unlike the other fields, this one is marked only NeedResource, without ConsumeResource. It
	/// can be set only by the constructor or by Unpack.
	/// </summary>
	[Order.Flow(Order.Control.NeedResource)]
	public double PhaseDuration { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderEncounterTargetingPhaseStart.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.ConsumeResource | Order.Control.NeedResource)]
	public RoundReport Report { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.EncounterGUID);
		writer.Write(this.EndPhaseDateTime);
		writer.Write(this.PhaseDuration);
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
		this.EndPhaseDateTime = reader.ReadDouble();
		this.PhaseDuration = reader.ReadDouble();
		// A new report is created on every unpack, so no earlier instance is reused.
		this.Report = new RoundReport();
		this.Report.Unpack(reader);
	}
}
