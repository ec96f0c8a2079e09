/*
 * Holds the game entity that an AI data record is bound to, plus a numeric tag. Initialize binds
 * the entity and Release clears it. WriteXml needs the entity bound because it writes the entity's
 * GUID.
 */
using Cyrotor.Xml;
using System;

public class AIData_GameEntity
{
	public AIData_GameEntity()
	{
	}

	public IGameEntity GameEntity { get; private set; }

	public uint Tag { get; set; }

	public virtual void Initialize(IGameEntity gameEntity)
	{
		this.GameEntity = gameEntity;
	}

	public virtual void Release()
	{
		this.GameEntity = null;
	}

	public virtual void ReadXml(XmlReader reader)
	{
		reader.ReadStartElement();
	}

	public virtual void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<ulong>("Guid", this.GameEntity.GUID);
	}

	public enum AIDataTags : uint
	{
		None = 0U,
		AssignedToCommander = 1U,
		Garrison = 1U,
		Reserved = 2U,
		Regrouping = 3U,
		Regrouped = 4U
	}
}
