/*
 * Carries a season schedule change to all players as an order. The constructor copies each
 * Season's definition name and four turn values into plain PackedSeason structs. Pack and Unpack
 * then write and read these after the base order data. The receiver gets the new and old season
 * names plus the full schedule, in the sender's array order.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using System.Collections.Generic;
using System.IO;

public class OrderChangeSeason : Order
{
	/// <summary>
	/// Wire data for one season; its fields are declared in a different order from the one Pack and
	/// Unpack use on the wire.
	/// </summary>
	[ObjectExtension.DumpableStruct]
	public struct PackedSeason
	{
		public string Name;
		public int StartTurn;
		public int CurrentDuration;
		public int EndTurn;
		public int EstimatedStartTurn;
	}

	[Order.Flow(Order.Control.AllPlayers)]
	public string NewSeasonName
	{
		get;
		private set;
	}

	[Order.Flow(Order.Control.AllPlayers)]
	public string OldSeasonName
	{
		get;
		private set;
	}

	[Order.Flow(Order.Control.AllPlayers)]
	public PackedSeason[] Seasons
	{
		get;
		private set;
	}

	public override StaticString Path
	{
		get
		{
			return OrderChangeSeason.AuthenticationPath;
		}
	}

	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderChangeSeason");

	public OrderChangeSeason(Season[] seasons, string newSeasonName, string oldSeasonName)
	{
		this.NewSeasonName = newSeasonName;
		this.OldSeasonName = oldSeasonName;
		this.Seasons = new PackedSeason[seasons.Length];
		for (int i = 0; i < this.Seasons.Length; i++)
		{
			// Name is taken from the definition's XmlSerializableName.
			this.Seasons[i].Name = seasons[i].SeasonDefinition.XmlSerializableName;
			this.Seasons[i].StartTurn = seasons[i].StartTurn;
			this.Seasons[i].EstimatedStartTurn = seasons[i].EstimatedStartTurn;
			this.Seasons[i].CurrentDuration = seasons[i].CurrentDuration;
			this.Seasons[i].EndTurn = seasons[i].EndTurn;;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// The order here must mirror Unpack exactly: new name, old name, count, then per season
		// StartTurn, EstimatedStartTurn, CurrentDuration, EndTurn. BinaryWriter.Write(string)
		// throws on null, so both names need a value; a first broadcast passes an empty old name.
		writer.Write(this.NewSeasonName);
		writer.Write(this.OldSeasonName);
		writer.Write(this.Seasons.Length);
		for (int i = 0; i < this.Seasons.Length; i++)
		{
			writer.Write(this.Seasons[i].Name);
			writer.Write(this.Seasons[i].StartTurn);
			writer.Write(this.Seasons[i].EstimatedStartTurn);
			writer.Write(this.Seasons[i].CurrentDuration);
			writer.Write(this.Seasons[i].EndTurn);
		}
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", new season = {0}", this.NewSeasonName);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.NewSeasonName = reader.ReadString();
		this.OldSeasonName = reader.ReadString();
		// A count of zero yields an empty array rather than null.
		int seasonsCount = reader.ReadInt32();
		List<PackedSeason> seasons = new List<PackedSeason>();
		for (int i = 0; i < seasonsCount; i++)
		{
			PackedSeason packedSeason = default(PackedSeason);
			packedSeason.Name = reader.ReadString();
			packedSeason.StartTurn = reader.ReadInt32();
			packedSeason.EstimatedStartTurn = reader.ReadInt32();
			packedSeason.CurrentDuration = reader.ReadInt32();
			packedSeason.EndTurn = reader.ReadInt32();
			seasons.Add(packedSeason);
		}
		this.Seasons = seasons.ToArray();
	}
}
