/*
 * An order to cancel an empire's research, named by the GUID of a construction entity. After the
 * base order fields, it packs that GUID as a 64-bit value and reads it back from the same place.
 */
using System.IO;

namespace Cyrotor.Unity.Game.Orders
{
	public class OrderCancelResearch : Order
	{
		public static StaticString AuthenticationPath = new StaticString("DepartmentOfScience/OrderCancelResearch");

		public OrderCancelResearch(int empireIndex, GameEntityGUID constructionGUID) : base(empireIndex)
		{
			this.ConstructionGameEntityGUID = constructionGUID;
		}

		public GameEntityGUID ConstructionGameEntityGUID { get; private set; }

		public override StaticString Path
		{
			get
			{
				return OrderCancelResearch.AuthenticationPath;
			}
		}

		public override void Pack(BinaryWriter writer)
		{
			base.Pack(writer);
			writer.Write((ulong)this.ConstructionGameEntityGUID);
		}

		public override string ToString()
		{
			// X8 prints the GUID with at least eight hex digits.
			return base.ToString() + string.Format(", research guid: {0:X8}", this.ConstructionGameEntityGUID);
		}

		public override void Unpack(BinaryReader reader)
		{
			base.Unpack(reader);
			this.ConstructionGameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
		}
	}
}
