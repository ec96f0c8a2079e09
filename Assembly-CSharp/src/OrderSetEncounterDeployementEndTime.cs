/*
 * Sends the time at which an encounter's deployment ends and how long it lasts. All three values
 * are set only by the constructor or by Unpack. The byte form is the base order data, the
 * encounter GUID as a 64-bit integer, and then the end time and duration as doubles, in the same
 * order on both sides.
 */
using System.IO;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderSetEncounterDeployementEndTime : Order
{
	public OrderSetEncounterDeployementEndTime(GameEntityGUID encounterGuid, double endTime, double duration)
	{
		this.EncounterGUID = encounterGuid;
		this.EndTime = endTime;
		this.Duration = duration;
	}

	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderSetEncounterStateTimer");

	[Order.Flow(Order.Control.NeedResource)]
	public GameEntityGUID EncounterGUID { get; private set; }

	[Order.Flow(Order.Control.NeedResource)]
	public double EndTime { get; private set; }

	[Order.Flow(Order.Control.NeedResource)]
	public double Duration { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderSetEncounterDeployementEndTime.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);

		writer.Write((ulong)this.EncounterGUID);
		writer.Write(this.EndTime);
		writer.Write(this.Duration);
	}

	public override string ToString()
	{
		// Only the GUID and the end time are shown, the time with three decimals, so 12.5 prints
		// as 12.500; the duration is left out.
		return base.ToString() + string.Format(", encounter guid: {0}, end time: {1:0.000}", this.EncounterGUID, this.EndTime);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
		this.EndTime = reader.ReadDouble();
		this.Duration = reader.ReadDouble();
	}
}
