using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Order that renames a region, addressed by its index rather than by an entity GUID.
/// </summary>
public class OrderChangeRegionUserDefinedName : Order
{
    #region Order authentication path
    public static StaticString AuthenticationPath = new StaticString("DepartmentOfTheInterior/OrderChangeRegionUserDefinedName");
    #endregion

    public OrderChangeRegionUserDefinedName(int empireIndex, int regionIndex, string userDefinedName) : 
        base(empireIndex)
    {
        this.RegionIndex = regionIndex;
        this.UserDefinedName = userDefinedName;
    }

    #region properties
    /// <summary>
    /// Gets the authentication path of this order.
    /// </summary>
    public override StaticString Path
    {
        get 
        {
            return OrderChangeRegionUserDefinedName.AuthenticationPath;
        }
    }

    [Flow(Control.Process)]
    public int RegionIndex { get; private set; }

    [Flow(Control.Process)]
    public string UserDefinedName { get; private set; }
    #endregion

    #region methods
    /// <summary>
    /// Writes the content of the instance to a binary writer.
    /// </summary>
    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        // Written as a 32-bit int, before the name; Unpack reads the two in the same order.
        writer.Write(this.RegionIndex);
        writer.Write(this.UserDefinedName);
    }

    /// <summary>
    /// Returns a string that represents the current object.
    /// </summary>
    public override string ToString()
    {
        // The label reads "game entity guid" but the value printed is the region index.
        return base.ToString() + string.Format(", empire: {0}, game entity guid: {1} user defined name: {2}", this.EmpireIndex, this.RegionIndex, this.UserDefinedName);
    }

    /// <summary>
    /// Reads the content of the instance of a binary reader.
    /// </summary>
    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        this.RegionIndex = reader.ReadInt32();
        this.UserDefinedName = reader.ReadString();
    }
    #endregion
}
