using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// The base of the AI players: one computer player (a major empire, the minor empires, a lesser empire) that holds
/// its AI entities and the blackboard they talk through. Initialize runs OnInitialize (where the subclass makes
/// its entities) and leaves the player Silent; Load loads every entity; Run has an Active player run its entities'
/// passes (OnRun); Release releases them.
/// </summary>
public abstract class AIPlayer : IXmlSerializable
{
	protected AIPlayer()
	{
		this.AIEntities = new List<AIEntity>();
		this.Blackboard = new Blackboard();
		this.AIState = AIPlayer.PlayerState.NotLoaded;
	}

	public enum PlayerState
	{
		NotLoaded,
		Silent,
		Active,
		Dead
	}

	public List<AIEntity> AIEntities { get; private set; }

	public Blackboard Blackboard { get; private set; }

	public AIPlayer.PlayerState AIState { get; private set; }

	/// <summary>
	/// Changes the state of the player; its entities are active only while the player is Active.
	/// </summary>
	public void ChangeAIState(AIPlayer.PlayerState playerState)
	{
		this.AIState = playerState;
		for (int index = 0; index < this.AIEntities.Count; index++)
		{
			this.AIEntities[index].Active = playerState == AIPlayer.PlayerState.Active;
		}
	}

	/// <summary>
	/// Gets the first entity of type T, or null when the player holds none.
	/// </summary>
	public T GetEntity<T>() where T : AIEntity
	{
		for (int index = 0; index < this.AIEntities.Count; index++)
		{
			T entity = this.AIEntities[index] as T;
			if (entity != null)
			{
				return entity;
			}
		}
		return null;
	}

	public IEnumerator Initialize()
	{
		yield return this.OnInitialize();
		this.ChangeAIState(AIPlayer.PlayerState.Silent);
	}

	public IEnumerator Load()
	{
		for (int index = 0; index < this.AIEntities.Count; index++)
		{
			yield return this.AIEntities[index].Load();
		}
	}

	public void Release()
	{
		this.OnRelease();
	}

	/// <summary>
	/// Runs the player's turn, then its blackboard's (cancelled and timed-out messages leave it). A Silent player (a
	/// human's) runs only its entities that are Active (a governed city), with the empire's AMAS that their layers read;
	/// with none, as a NotLoaded or Dead player, it does nothing.
	/// </summary>
	public void Run()
	{
		AIEntity amas = this.GetEntity<AIEntity_Amas>();
		if (this.AIState == AIPlayer.PlayerState.Silent && amas != null)
		{
			amas.Active = this.AIEntities.Exists((AIEntity entity) => entity.Active && entity != amas);
		}
		if (this.AIState == AIPlayer.PlayerState.Active || (this.AIState == AIPlayer.PlayerState.Silent && amas != null && amas.Active))
		{
			this.OnRun();
			this.Blackboard.Update();
		}
	}

	/// <summary>
	/// Reads the saved blackboard messages in place of those on the board (each keeps its ID), then the saved
	/// entities, in the order the player made them.
	/// </summary>
	public virtual void ReadXml(XmlReader reader)
	{
		reader.ReadVersionAttribute();
		bool empty = reader.IsEmptyElement();
		reader.ReadStartElement();
		if (empty)
		{
			return;
		}
		this.Blackboard.Clear();
		reader.ReadStartElement("Blackboard");
		while (reader.IsStartElement("Message"))
		{
			BlackboardMessage message = (BlackboardMessage)Activator.CreateInstance(Type.GetType(reader.GetAttribute("Type")));
			reader.ReadElementSerializable<BlackboardMessage>("Message", ref message);
			this.Blackboard.AddMessage(message);
		}
		reader.ReadEndElement("Blackboard");
		int index = 0;
		while (reader.IsStartElement("Entity"))
		{
			if (index < this.AIEntities.Count)
			{
				AIEntity entity = this.AIEntities[index];
				reader.ReadElementSerializable<AIEntity>("Entity", ref entity);
			}
			else
			{
				reader.Skip();
			}
			index++;
		}
	}

	public virtual void WriteXml(XmlWriter writer)
	{
		writer.WriteVersionAttribute(1);
		writer.WriteStartElement("Blackboard");
		foreach (BlackboardLayerID layer in Enum.GetValues(typeof(BlackboardLayerID)))
		{
			foreach (BlackboardMessage message in this.Blackboard.GetMessages<BlackboardMessage>(layer))
			{
				writer.WriteStartElement("Message");
				writer.WriteAttributeString("Type", message.GetType().Name);
				message.WriteXml(writer);
				writer.WriteEndElement();
			}
		}
		writer.WriteEndElement();
		for (int index = 0; index < this.AIEntities.Count; index++)
		{
			AIEntity entity = this.AIEntities[index];
			writer.WriteElementSerializable<AIEntity>("Entity", ref entity);
		}
	}

	protected virtual IEnumerator OnInitialize()
	{
		this.AIEntities.Clear();
		this.Blackboard.Clear();
		yield break;
	}

	protected virtual void OnRelease()
	{
		for (int index = 0; index < this.AIEntities.Count; index++)
		{
			this.AIEntities[index].Release();
		}
		this.AIEntities.Clear();
		this.Blackboard.Clear();
		this.AIState = AIPlayer.PlayerState.NotLoaded;
	}

	/// <summary>
	/// Runs each pass (CreateLocalNeeds, EvaluateNeeds, ExecuteNeeds) on every active entity, in the order the player made
	/// them, before the next pass: a city layer evaluates in EvaluateNeeds what the empire layers posted or reset in
	/// CreateLocalNeeds, before they execute.
	/// </summary>
	protected virtual void OnRun()
	{
		foreach (AIEntity.Passes pass in Enum.GetValues(typeof(AIEntity.Passes)))
		{
			for (int index = 0; index < this.AIEntities.Count; index++)
			{
				this.AIEntities[index].RunPass(pass);
			}
		}
	}
}
