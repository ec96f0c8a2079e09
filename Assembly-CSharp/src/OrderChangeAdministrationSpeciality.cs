/*
 * Carries a request to change a city's administration speciality as an Order sent under the path
 * "GameServer/OrderChangeAdministrationSpeciality". The constructor sets the city GUID and the
 * speciality. Pack writes them after the base fields, and Unpack reads them back in the same
 * order.
 */
using System.IO;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderChangeAdministrationSpeciality : Order
{
    public OrderChangeAdministrationSpeciality(GameEntityGUID cityGuid, global::Cyrotor.StaticString administrationSpeciality)
    {
        this.CityGuid = cityGuid;
        this.AdministrationSpeciality = administrationSpeciality;
    }

    public static global::Cyrotor.StaticString AuthenticationPath = new global::Cyrotor.StaticString("GameServer/OrderChangeAdministrationSpeciality");

    [Order.Flow(Order.Control.Replication)]
    public GameEntityGUID CityGuid { get; set; }

    [Order.Flow(Order.Control.Replication)]
    public global::Cyrotor.StaticString AdministrationSpeciality { get; set; }

    public override global::Cyrotor.StaticString Path
    {
        get
        {
            return OrderChangeAdministrationSpeciality.AuthenticationPath;
        }
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        // The GUID is written as its 64-bit value and the speciality as a length-prefixed string.
        // Unpack must read them in exactly this order after base.Unpack, or every later field is
        // misread.
        writer.Write((ulong)this.CityGuid);
        writer.Write(this.AdministrationSpeciality.ToString());
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.CityGuid = (GameEntityGUID)reader.ReadUInt64();
        this.AdministrationSpeciality = (global::Cyrotor.StaticString)reader.ReadString();
    }
}
