using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Removes the specified bits from all the point-of-interest interaction bits owns.
/// </summary>
public class OrderResetPointOfInterestInteractionBits : Order
{
    #region Order authentication path
    /// <summary>
    /// Routing key for this order; Path returns it, so renaming the string breaks the match with
    /// whatever handles orders on that path.
    /// </summary>
    public static StaticString AuthenticationPath = new StaticString("GameServer/OrderResetPointOfInterestInteractionBits");
    #endregion

    #region constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="OrderResetPointOfInterestInteractionBits"/> class.
    /// </summary>
    /// <param name="bitsToRemove">The bits can be removed from all the point-of-interest interaction bits owned by the empires. This is a masking value.</param>
    public OrderResetPointOfInterestInteractionBits(int bitsToRemove)
    {
        this.BitsToRemove = bitsToRemove;
    }
    #endregion

    #region properties
    /// <summary>
    /// Mask of bits to clear: each bit set here is cleared from the interaction bits, so zero
    /// leaves them unchanged and -1 clears every bit.
    /// </summary>
    [Flow(Control.Process)]
    public int BitsToRemove
    {
        get; 
        set;
    }

    /// <summary>
    /// Gets the authentication path of this order.
    /// </summary>
    public override StaticString Path
    {
        get
        {
            return OrderResetPointOfInterestInteractionBits.AuthenticationPath;
        }
    }
    #endregion

    #region methods
    /// <summary>
    /// Writes the content of the instance to a binary writer.
    /// </summary>
    public override void Pack(BinaryWriter writer)
    {
        // Base fields go first; Unpack must read in exactly the same order or every following
        // field is misaligned.
        base.Pack(writer);

        writer.Write(this.BitsToRemove);
    }

    /// <summary>
    /// Reads the content of the instance of a binary reader.
    /// </summary>
    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        // Four bytes, matching the int written by Pack.
        this.BitsToRemove = reader.ReadInt32();
    }
    #endregion
}
