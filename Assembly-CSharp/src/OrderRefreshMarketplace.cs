/*
 * Carries an opaque byte payload in a Spontaneous-flow Order under
 * "GameServer/OrderRefreshMarketplace". Pack writes the payload's length followed by the bytes,
 * and Unpack reads them back the same way.
 */
using System.IO;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderRefreshMarketplace : Order
{
    public OrderRefreshMarketplace()
    {
    }

    public static global::Cyrotor.StaticString AuthenticationPath = new global::Cyrotor.StaticString("GameServer/OrderRefreshMarketplace");

    [Order.Flow(Order.Control.Spontaneous)]
    public byte[] Bytes { get; set; }

    public override global::Cyrotor.StaticString Path
    {
        get
        {
            return OrderRefreshMarketplace.AuthenticationPath;
        }
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.Bytes.Length);
        writer.Write(this.Bytes);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        int byteCount = reader.ReadInt32();
        // A zero or negative length produces an empty array, so Unpack never leaves Bytes null.
        if (byteCount > 0)
        {
            Stream stream = reader.BaseStream;
            if (stream.CanSeek)
            {
                long remaining = stream.Length - stream.Position;
                if (byteCount > remaining)
                {
                    // On a seekable stream the count is clamped to the bytes left, so a length of
                    // 500 with 120 bytes remaining reads 120. ReadBytes can also return fewer
                    // bytes at the end of a stream.
                    byteCount = (int)System.Math.Max(0L, remaining);
                }
            }
            this.Bytes = reader.ReadBytes(byteCount);
            return;
        }
        this.Bytes = new byte[0];
    }
}
