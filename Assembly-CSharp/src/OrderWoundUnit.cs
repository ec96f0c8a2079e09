/*
 * Carries a request to remove health from one unit of an empire, and writes it to and reads it
 * from a binary stream.
 */
using System.IO;

using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderWoundUnit : Order
{
	public OrderWoundUnit(int empireIndex, GameEntityGUID unitGuid, float healthToRemove)
		: base(empireIndex)
	{
		this.Damage = healthToRemove;
		this.UnitGUID = unitGuid;
	}

	#region Static

	/// <summary>
	/// The Order's path.
	/// </summary>
	public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderWoundUnit";

	#endregion

	#region Properties

	[Flow(Control.Mandatory)]
	public float Damage { get; set; }

	[Flow(Control.Mandatory)]
	public GameEntityGUID UnitGUID { get; set; }

	public override StaticString Path
	{
		// Every instance returns the same shared static path.
		get { return AuthenticationPath; }
	}

	#endregion

	#region IOrder methods

	public override void Pack(BinaryWriter writer)
	{
		// Pack and Unpack must keep one field order: base fields, then the float damage, then the
		// GUID as a 64-bit unsigned value. If one changes without the other, every later byte is
		// misread.
		base.Pack(writer);
		writer.Write(this.Damage);
		writer.Write((ulong)this.UnitGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.Damage = reader.ReadSingle();
		this.UnitGUID = (GameEntityGUID)reader.ReadUInt64();
	}

	#endregion
}
