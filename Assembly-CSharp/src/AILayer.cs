using System.Collections;
using Cyrotor;
using Cyrotor.Xml;

/// <summary>
/// The base of the AI layers: one part of an AI entity's reasoning. The entity initializes its layers in the order it
/// added them; a layer then registers its needs methods on the entity's passes. A layer that saves data also
/// implements IXmlSerializable, and the entity saves it under its type name.
/// </summary>
public abstract class AILayer
{
	/// <summary>
	/// Gets the entity that holds the layer; null before Initialize and after Release.
	/// </summary>
	public AIEntity AIEntity { get; private set; }

	public virtual IEnumerator Initialize(AIEntity aiEntity)
	{
		this.AIEntity = aiEntity;
		yield break;
	}

	/// <summary>
	/// Runs after every layer of every entity of the player is initialized (and, for a saved game, read).
	/// </summary>
	public virtual IEnumerator Load()
	{
		yield break;
	}

	public virtual void Release()
	{
		this.AIEntity = null;
	}

	/// <summary>
	/// Steps into the layer's element; a subclass reads its attributes before and its content after.
	/// </summary>
	public virtual void ReadXml(XmlReader reader)
	{
		reader.ReadStartElement();
	}

	public virtual void WriteXml(XmlWriter writer)
	{
		writer.WriteVersionAttribute(1);
	}

	/// <summary>
	/// The layer's work of the CreateLocalNeeds pass, once it registered it; the base layer has none of its own.
	/// </summary>
	protected virtual void CreateLocalNeeds(StaticString context, StaticString pass)
	{
	}

	/// <summary>
	/// The layer's work of the EvaluateNeeds pass, once it registered it; the base layer has none of its own.
	/// </summary>
	protected virtual void EvaluateNeeds(StaticString context, StaticString pass)
	{
	}

	/// <summary>
	/// The layer's work of the ExecuteNeeds pass, once it registered it; the base layer has none of its own.
	/// </summary>
	protected virtual void ExecuteNeeds(StaticString context, StaticString pass)
	{
	}
}
