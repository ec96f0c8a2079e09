using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// What a quest locks or points at (an empire, a game entity, a region, a world position); the subclasses compare
/// and save what identifies it.
/// </summary>
public abstract class QuestTarget : IXmlSerializable
{
	public abstract bool Equals(QuestTarget other);

	public override bool Equals(object other)
	{
		return this.Equals(other as QuestTarget);
	}

	public override int GetHashCode()
	{
		return this.GetType().GetHashCode();
	}

	public virtual void ReadXml(XmlReader reader)
	{
	}

	public virtual void WriteXml(XmlWriter writer)
	{
	}
}
