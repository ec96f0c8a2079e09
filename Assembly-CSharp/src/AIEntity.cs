using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Utilities;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// The base of the AI entities: one AI actor of an AI player (an empire, a city, the empire's AMAS...) that holds
/// layers. Initialize registers the layers (RegisterLayers, AddLayer) and initializes them in order; each layer
/// registers its work on the entity's passes (RegisterPass). RunAI runs the passes CreateLocalNeeds, EvaluateNeeds
/// and ExecuteNeeds in that order while the entity is active, each pass's works in the order of their dependencies,
/// then of their registration.
/// </summary>
public abstract class AIEntity : IXmlSerializable
{
	private readonly List<AILayer> layers = new List<AILayer>();

	private readonly Dictionary<string, List<AIEntity.PassWork>> passWorks = new Dictionary<string, List<AIEntity.PassWork>>();

	protected AIEntity(Empire empire)
	{
		this.Empire = empire;
		this.Active = true;
	}

	/// <summary>
	/// A work registered on a pass: called with the pass's name and the name the work was registered under.
	/// </summary>
	public delegate void AIAction(StaticString context, StaticString pass);

	public enum Passes
	{
		CreateLocalNeeds,
		EvaluateNeeds,
		ExecuteNeeds
	}

	public AIPlayer AIPlayer { get; set; }

	public Empire Empire { get; set; }

	/// <summary>
	/// Gets or sets whether RunAI runs the passes.
	/// </summary>
	public bool Active { get; set; }

	public virtual IEnumerator Initialize()
	{
		this.RegisterLayers();
		for (int index = 0; index < this.layers.Count; index++)
		{
			yield return this.layers[index].Initialize(this);
		}
	}

	public virtual IEnumerator Load()
	{
		for (int index = 0; index < this.layers.Count; index++)
		{
			yield return this.layers[index].Load();
		}
	}

	public virtual void Release()
	{
		for (int index = this.layers.Count - 1; index >= 0; index--)
		{
			this.layers[index].Release();
		}
		this.layers.Clear();
		this.passWorks.Clear();
		this.AIPlayer = null;
	}

	/// <summary>
	/// Gets the first layer of type T, or null when the entity holds none.
	/// </summary>
	public T GetLayer<T>() where T : AILayer
	{
		for (int index = 0; index < this.layers.Count; index++)
		{
			T layer = this.layers[index] as T;
			if (layer != null)
			{
				return layer;
			}
		}
		return null;
	}

	/// <summary>
	/// Registers a work on a pass under a name; the works named in dependencies run before it in that pass. A work
	/// registered again under the same name in the same pass replaces the first.
	/// </summary>
	public void RegisterPass(StaticString pass, StaticString name, AIEntity.AIAction action, params StaticString[] dependencies)
	{
		if (action == null)
		{
			throw new ArgumentNullException("action");
		}
		List<AIEntity.PassWork> works;
		if (!this.passWorks.TryGetValue(pass, out works))
		{
			works = new List<AIEntity.PassWork>();
			this.passWorks.Add(pass, works);
		}
		AIEntity.PassWork work = new AIEntity.PassWork(name, action, dependencies ?? new StaticString[0]);
		int existing = works.FindIndex((AIEntity.PassWork match) => match.Name == name);
		if (existing >= 0)
		{
			works[existing] = work;
		}
		else
		{
			works.Add(work);
		}
	}

	/// <summary>
	/// Runs the passes of an active entity.
	/// </summary>
	public void RunAI()
	{
		foreach (AIEntity.Passes pass in Enum.GetValues(typeof(AIEntity.Passes)))
		{
			this.RunPass(pass);
		}
	}

	/// <summary>
	/// Runs one pass of an active entity (the player runs each pass on all its entities before the next pass).
	/// </summary>
	public void RunPass(AIEntity.Passes pass)
	{
		List<AIEntity.PassWork> works;
		if (!this.Active || !this.passWorks.TryGetValue(pass.ToString(), out works))
		{
			return;
		}
		StaticString context = pass.ToString();
		List<AIEntity.PassWork> ordered = AIEntity.OrderByDependencies(works);
		for (int index = 0; index < ordered.Count; index++)
		{
			ordered[index].Action(context, ordered[index].Name);
		}
	}

	/// <summary>
	/// Reads the saved layers by their type names; a layer that saves nothing or is no longer held is skipped.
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
		while (reader.IsStartElement("Layer"))
		{
			string name = reader.GetAttribute("Name");
			IXmlSerializable layer = this.layers.Find((AILayer match) => match.GetType().Name == name) as IXmlSerializable;
			if (layer == null)
			{
				reader.Skip();
				continue;
			}
			reader.ReadElementSerializable<IXmlSerializable>("Layer", ref layer);
		}
	}

	/// <summary>
	/// Writes the layers that save themselves (those that are IXmlSerializable), each under its type name.
	/// </summary>
	public virtual void WriteXml(XmlWriter writer)
	{
		writer.WriteVersionAttribute(1);
		for (int index = 0; index < this.layers.Count; index++)
		{
			IXmlSerializable layer = this.layers[index] as IXmlSerializable;
			if (layer != null)
			{
				writer.WriteStartElement("Layer");
				writer.WriteAttributeString("Name", this.layers[index].GetType().Name);
				layer.WriteXml(writer);
				writer.WriteEndElement();
			}
		}
	}

	protected void AddLayer(AILayer layer)
	{
		if (layer == null)
		{
			throw new ArgumentNullException("layer");
		}
		this.layers.Add(layer);
	}

	/// <summary>
	/// Adds the entity's layers; a subclass calls the base first, then adds its own.
	/// </summary>
	protected virtual void RegisterLayers()
	{
		this.layers.Clear();
		this.passWorks.Clear();
	}

	private static List<AIEntity.PassWork> OrderByDependencies(List<AIEntity.PassWork> works)
	{
		TopologicalSorter sorter = new TopologicalSorter(works.Count);
		for (int index = 0; index < works.Count; index++)
		{
			sorter.AddVertex(index);
		}
		for (int index = 0; index < works.Count; index++)
		{
			foreach (StaticString dependency in works[index].Dependencies)
			{
				int before = works.FindIndex((AIEntity.PassWork match) => match.Name == dependency);
				if (before >= 0)
				{
					sorter.AddEdge(before, index);
				}
			}
		}
		return new List<int>(sorter.Sort()).ConvertAll((int index) => works[index]);
	}

	private class PassWork
	{
		public PassWork(StaticString name, AIEntity.AIAction action, StaticString[] dependencies)
		{
			this.Name = name;
			this.Action = action;
			this.Dependencies = dependencies;
		}

		public StaticString Name { get; private set; }

		public AIEntity.AIAction Action { get; private set; }

		public StaticString[] Dependencies { get; private set; }
	}
}
