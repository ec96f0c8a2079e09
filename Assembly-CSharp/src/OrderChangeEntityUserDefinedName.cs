using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Order that renames one game entity for the given empire; the entity is identified by its GUID.
/// </summary>
public class OrderChangeEntityUserDefinedName : Order
{
    #region Order authentication path
    public static StaticString AuthenticationPath = new StaticString("DepartmentOfTheInterior/OrderChangeEntityUserDefinedName");
    #endregion

    /// <summary>
    /// No null check on the name; BinaryWriter.Write(string) throws on null, so Pack fails for a
    /// null name.
    /// </summary>
    public OrderChangeEntityUserDefinedName(int empireIndex, GameEntityGUID gameEntityGUID, string userDefinedName) : 
        base(empireIndex)    
    {
        this.GameEntityGUID = gameEntityGUID;
        this.UserDefinedName = userDefinedName;
    }

    #region properties
    [Flow(Control.Process)]
    public GameEntityGUID GameEntityGUID { get; private set; }

    /// <summary>
    /// Gets the authentication path of this order.
    /// </summary>
    public override StaticString Path
    {
        get 
        {
            return OrderChangeEntityUserDefinedName.AuthenticationPath;
        }
    }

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

        // The GUID travels as a 64-bit unsigned value; Unpack reads it back with ReadUInt64 and
        // casts, so both sides must keep this width.
        writer.Write((ulong)this.GameEntityGUID);
        // Length-prefixed string; the order of GUID then name must match Unpack.
        writer.Write(this.UserDefinedName);
    }

    /// <summary>
    /// Returns a string that represents the current object.
    /// </summary>
    public override string ToString()
    {
        return base.ToString() + string.Format(", empire: {0}, game entity guid: {1} user defined name: {2}", this.EmpireIndex, this.GameEntityGUID, this.UserDefinedName);
    }

    /// <summary>
    /// Reads the content of the instance of a binary reader.
    /// </summary>
    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        this.GameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
        this.UserDefinedName = reader.ReadString();
    }
    #endregion
}
