using Cyrotor;
using Cyrotor.Xml;

/// <summary>
/// A village of a minor empire: the garrison that stands on a point of interest of type "Village" in the minor
/// empire's region, until an empire pacifies it (bribe, parley) or it is destroyed.
/// </summary>
public class Village : MinorEmpireGarrison, IWorldPositionable
{
	public static readonly StaticString PacifiedVillageTag = "PacifiedVillage";

	private WorldPosition savedWorldPosition = WorldPosition.Invalid;

	public Village(GameEntityGUID guid)
		: base("Village#" + guid, guid)
	{
	}

	public bool HasBeenPacified { get; set; }

	public PointOfInterest PointOfInterest { get; set; }

	public WorldPosition WorldPosition
	{
		get
		{
			return (this.PointOfInterest == null) ? this.savedWorldPosition : this.PointOfInterest.WorldPosition;
		}
	}

	public override void ReadXml(XmlReader reader)
	{
		this.HasBeenPacified = reader.GetAttribute<bool>("HasBeenPacified");
		this.savedWorldPosition = new WorldPosition(reader.GetAttribute<short>("Row"), reader.GetAttribute<short>("Column"));
		base.ReadXml(reader);
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<bool>("HasBeenPacified", this.HasBeenPacified);
		writer.WriteAttributeString<short>("Row", this.WorldPosition.Row);
		writer.WriteAttributeString<short>("Column", this.WorldPosition.Column);
		base.WriteXml(writer);
	}
}
