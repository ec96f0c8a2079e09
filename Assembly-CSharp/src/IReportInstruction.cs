/*
 * Instruction written with Pack to a BinaryWriter and restored with Unpack from a BinaryReader.
 */
using System.IO;

public interface IReportInstruction
{
    void Pack(BinaryWriter writer);

    void Unpack(BinaryReader reader);
}
