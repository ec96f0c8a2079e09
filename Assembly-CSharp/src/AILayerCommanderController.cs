using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Xml;

/// <summary>
/// The base of the layers that run commanders. On its CreateLocalNeeds pass the layer drops the commanders whose
/// work is over and lets the subclass add new ones (GenerateNewCommander), then has every commander refresh its
/// objective; on its ExecuteNeeds pass every commander refreshes its missions. The commanders are saved with the
/// layer, each under its type name.
/// </summary>
public abstract class AILayerCommanderController : AILayer
{
	protected List<AICommander> aiCommanders = new List<AICommander>();

	/// <summary>
	/// Gets the commanders of the layer, in the order they were added.
	/// </summary>
	public List<AICommander> AICommanders
	{
		get
		{
			return this.aiCommanders;
		}
	}

	public override IEnumerator Load()
	{
		yield return base.Load();
		for (int index = 0; index < this.aiCommanders.Count; index++)
		{
			this.aiCommanders[index].Load();
		}
	}

	public override void Release()
	{
		for (int index = 0; index < this.aiCommanders.Count; index++)
		{
			this.aiCommanders[index].Release();
		}
		this.aiCommanders.Clear();
		base.Release();
	}

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		if (!reader.IsStartElement("Commanders"))
		{
			return;
		}
		if (reader.IsEmptyElement())
		{
			reader.Skip();
			return;
		}
		reader.ReadStartElement("Commanders");
		while (reader.IsStartElement("Commander"))
		{
			Type type = Type.GetType(reader.GetAttribute("Type"));
			if (type == null || !typeof(AICommander).IsAssignableFrom(type))
			{
				reader.Skip();
				continue;
			}
			AICommander commander = (AICommander)Activator.CreateInstance(type);
			commander.AIPlayer = this.AIEntity.AIPlayer;
			commander.Empire = this.AIEntity.Empire;
			commander.Initialize();
			reader.ReadElementSerializable<AICommander>("Commander", ref commander);
			this.aiCommanders.Add(commander);
		}
		reader.ReadEndElement("Commanders");
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteStartElement("Commanders");
		writer.WriteAttributeString<int>("Count", this.aiCommanders.Count);
		for (int index = 0; index < this.aiCommanders.Count; index++)
		{
			writer.WriteStartElement("Commander");
			writer.WriteAttributeString("Type", this.aiCommanders[index].GetType().Name);
			this.aiCommanders[index].WriteXml(writer);
			writer.WriteEndElement();
		}
		writer.WriteEndElement();
	}

	/// <summary>
	/// Adds a commander to the layer: it is initialized, loaded and given its objective; with refreshNow (a commander
	/// added outside the passes) it also refreshes its objective and missions at once.
	/// </summary>
	protected void AddCommander(AICommander commander, bool refreshNow)
	{
		if (commander == null)
		{
			throw new ArgumentNullException("commander");
		}
		commander.Initialize();
		commander.Load();
		this.aiCommanders.Add(commander);
		commander.CreateObjective();
		if (refreshNow)
		{
			commander.RefreshObjective();
			commander.RefreshMission();
		}
	}

	protected override void CreateLocalNeeds(StaticString context, StaticString pass)
	{
		base.CreateLocalNeeds(context, pass);
		this.GenerateNewCommander();
		for (int index = 0; index < this.aiCommanders.Count; index++)
		{
			this.aiCommanders[index].RefreshObjective();
		}
	}

	protected override void ExecuteNeeds(StaticString context, StaticString pass)
	{
		base.ExecuteNeeds(context, pass);
		for (int index = 0; index < this.aiCommanders.Count; index++)
		{
			this.aiCommanders[index].RefreshMission();
		}
	}

	/// <summary>
	/// Releases and drops the commanders whose work is over; a subclass then adds the commanders it needs.
	/// </summary>
	protected virtual void GenerateNewCommander()
	{
		for (int index = this.aiCommanders.Count - 1; index >= 0; index--)
		{
			if (this.aiCommanders[index].IsMissionFinished(false))
			{
				this.aiCommanders[index].Release();
				this.aiCommanders.RemoveAt(index);
			}
		}
	}
}
