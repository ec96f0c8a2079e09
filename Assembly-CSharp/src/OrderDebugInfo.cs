/*
 * Sends a debug request, made of a type string and a list of string arguments, to the game server.
 * After the base order data it packs the type, then the argument count, then each argument, and
 * Unpack reads them back in that order.
 */
using Cyrotor;
using System.IO;
using Cyrotor.Unity.Game.Orders;
using System;

public class OrderDebugInfo : Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderDebugInfo";

    public string Type { get; private set; }

    public string[] Args { get; private set; }

    public override StaticString Path
    {
        get { return AuthenticationPath; }
    }
    
    public OrderDebugInfo(string type, params string[] args)
    {
        this.Type = type;
        this.Args = args;
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.Type);
        // Args has to be set here. A call to the constructor with only a type gives an empty
        // params array, which is written as a count of zero.
        writer.Write(Args.Length);
        for (int i = 0; i < Args.Length; i++)
        {
            writer.Write(Args[i]);
        }
    }
	
    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.Type = reader.ReadString();
        this.Args = new string[ReadCount(reader, 1)];
        for (int i = 0; i < this.Args.Length; i++)
        {
            this.Args[i] = reader.ReadString();
        }
    }

    /// <summary>
    /// Checks a count before any allocation: each element needs at least minElementSize bytes. With
    /// 5 bytes left and a size of 1, a count of 6 throws. Streams that cannot seek are not checked.
    /// </summary>
    private static int ReadCount(BinaryReader reader, int minElementSize)
    {
        int count = reader.ReadInt32();
        if (count < 0)
        {
            throw new InvalidDataException("Negative element count.");
        }
        Stream stream = reader.BaseStream;
        if (stream.CanSeek && count > (stream.Length - stream.Position) / minElementSize)
        {
            throw new EndOfStreamException();
        }
        return count;
    }
}
