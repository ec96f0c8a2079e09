/*
 * Sends an empire's unit deployment for an encounter, with one descriptor per army, each listing
 * unit GUIDs and their grid positions. Pack writes the encounter GUID, the descriptor count and
 * then each descriptor, and Unpack reads the same layout back. ReadCount bounds every count by the
 * bytes left before an array is allocated.
 */
using System.IO;
using System.Runtime.InteropServices;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderDeploy : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTransportation/OrderDeploy";

	public GameEntityGUID EncounterGUID
	{
		get;
		set;
	}

	public DefaultDeploymentDescriptor[] DeploymentDescriptors
	{
		get;
		set;
	}

	public override StaticString Path
	{
		get { return AuthenticationPath; }
	}

	public OrderDeploy(int empireIndex, GameEntityGUID encounterGUID, DefaultDeploymentDescriptor[] deploymentDescriptors) : base(empireIndex)
	{
		this.EncounterGUID = encounterGUID;
		this.DeploymentDescriptors = deploymentDescriptors;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EncounterGUID);
		// Requires DeploymentDescriptors, and each descriptor's DeployedUnits, to be set, because
		// their lengths are written directly.
		writer.Write(this.DeploymentDescriptors.Length);
        for (int i = 0; i < this.DeploymentDescriptors.Length; i++)
        {
            this.WriteDeployedUnits(this.DeploymentDescriptors[i], writer);
        }
	}

	public override void Unpack(System.IO.BinaryReader reader)
	{
		base.Unpack(reader);
        this.EncounterGUID = reader.ReadUInt64();
        // The smallest descriptor is 12 bytes: an 8-byte army GUID plus a 4-byte unit count. With
        // 30 bytes left, at most 2 descriptors pass the check.
        var collectionLength = ReadCount(reader, 12);
        this.DeploymentDescriptors = new DefaultDeploymentDescriptor[collectionLength];
        for (int i = 0; i < collectionLength; i++)
        {
            this.DeploymentDescriptors[i] = this.ReadDeployedUnits(reader);
        }
	}

    private void WriteDeployedUnits(DefaultDeploymentDescriptor deploymentDescriptor, BinaryWriter writer)
    {
        // For each unit, writes the GUID, then Row, then Column. ReadDeployedUnits reads these
        // back as a UInt64 followed by two Int16 values.
        writer.Write(deploymentDescriptor.ArmyGUID);
        writer.Write(deploymentDescriptor.DeployedUnits.Length);
        var deploymentLength = deploymentDescriptor.DeployedUnits.Length;
        for (int i = 0; i < deploymentLength; i++)
        {
            writer.Write(deploymentDescriptor.DeployedUnits[i].UnitGUID);
		    writer.Write(deploymentDescriptor.DeployedUnits[i].WorldPosition.Row);
		    writer.Write(deploymentDescriptor.DeployedUnits[i].WorldPosition.Column);
        }
    }

    private DefaultDeploymentDescriptor ReadDeployedUnits(BinaryReader reader)
    {
        var deploymentDescriptor = new DefaultDeploymentDescriptor();
        deploymentDescriptor.ArmyGUID = reader.ReadUInt64();

        // Each unit takes 12 bytes: an 8-byte GUID and two 2-byte coordinates.
        int deploymentlength = ReadCount(reader, 12);
        deploymentDescriptor.DeployedUnits = new UnitDeployment[deploymentlength];
        for (int i = 0; i < deploymentlength; i++)
        {
            GameEntityGUID unitGUID = reader.ReadUInt64();
            short row = reader.ReadInt16();
            short column = reader.ReadInt16();
            deploymentDescriptor.DeployedUnits[i] = new UnitDeployment(unitGUID, new WorldPosition(row, column));
        }
        return deploymentDescriptor;
    }

    /// <summary>
    /// A negative count is invalid data. On seekable streams, a count whose minimum size exceeds
    /// the remaining bytes means the stream would end early. Integer division rounds down, so with
    /// 25 bytes left and a size of 12 at most 2 elements are allowed.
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

    public override string ToString()
    {
        return base.ToString() + string.Format(", encounter guid: {0:X8}", this.EncounterGUID);
    }

	
	/// <summary>
	/// Groups one army's GUID with the units it deploys and their positions.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct DefaultDeploymentDescriptor
    {
		public GameEntityGUID ArmyGUID { get; set; }
        public UnitDeployment[] DeployedUnits { get; set; }
    }
}
