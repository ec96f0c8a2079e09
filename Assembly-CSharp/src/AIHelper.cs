using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// The base of the AI's helper services: the scheduler initializes each with its service container (where the
/// helper registers itself) and the game, saves and loads it with the AI, and releases it with the game.
/// </summary>
public abstract class AIHelper : IXmlSerializable
{
	/// <summary>
	/// Gets the game the helper serves; null before Initialize and after Release.
	/// </summary>
	protected Game Game { get; private set; }

	/// <summary>
	/// Gets the AI's service container that the helper is registered in.
	/// </summary>
	protected IServiceContainer ServiceContainer { get; private set; }

	public virtual IEnumerator Initialize(IServiceContainer serviceContainer, Game game)
	{
		this.ServiceContainer = serviceContainer;
		this.Game = game;
		yield break;
	}

	public virtual void Release()
	{
		this.ServiceContainer = null;
		this.Game = null;
	}

	/// <summary>
	/// Steps into the helper's element; a subclass then reads its own content.
	/// </summary>
	public virtual void ReadXml(XmlReader reader)
	{
		reader.ReadStartElement();
	}

	public virtual void WriteXml(XmlWriter writer)
	{
		writer.WriteVersionAttribute(1);
	}
}
