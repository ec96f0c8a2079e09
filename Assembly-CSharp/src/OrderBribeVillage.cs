/*
 * Order that asks, on behalf of an empire, to bribe the village at a given world position, with a
 * cost field carried alongside for transmission.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

    public class OrderBribeVillage : Order
    {
        public OrderBribeVillage(int empireIndex, WorldPosition villagePosition)
            : base(empireIndex)
        {
            this.VillageWorldPosition = villagePosition;
        }

        public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderBribeVillage";

        public override StaticString Path
        {
            get
            {
                return OrderBribeVillage.AuthenticationPath;
            }
        }

        public WorldPosition VillageWorldPosition { get; set; }
        public float BribeCost { get; set; }

        /// <summary>
        /// Writes the column, then the row, then the cost; Unpack must read the same fields in this
        /// order.
        /// </summary>
        public override void Pack(System.IO.BinaryWriter writer)
        {
            base.Pack(writer);
            writer.Write(VillageWorldPosition.Column);
            writer.Write(VillageWorldPosition.Row);
            writer.Write(BribeCost);
        }

        public override void Unpack(System.IO.BinaryReader reader)
        {
            base.Unpack(reader);
            short x = reader.ReadInt16();
            short y = reader.ReadInt16();
            // The first value read is the column, and it is passed as the second constructor
            // argument.
            this.VillageWorldPosition = new WorldPosition(y, x);
            this.BribeCost = reader.ReadSingle();
        }
    }
