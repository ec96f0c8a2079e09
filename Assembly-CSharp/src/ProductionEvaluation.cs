/*
 * A single production evaluation: costs, scores, layer tag, turn, duration, state and city,
 * starting with TurnOfEvaluation at -1 and state None. Only TurnOfEvaluation is written to XML,
 * next to the runtime type's assembly-qualified name, so a subclass such as
 * ProductionEvaluation_Unit records its own type.
 */
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class ProductionEvaluation : IXmlSerializable
{
	public enum EvaluationState
	{
		None,
		Evaluate,
		Validated,
		Purchased,
		Cancelled
	}

	public ProductionEvaluation()
	{
		this.TurnOfEvaluation = -1;
		this.State = EvaluationState.None;
	}

	public float AccountCost
	{
		get;
		set;
	}

	public float AccountScore
	{
		get;
		set;
	}

	public float LayerScore
	{
		get;
		set;
	}

	public StaticString LayerTag
	{
		get;
		set;
	}

	public int TurnOfEvaluation
	{
		get;
		set;
	}

	public int ProductionDurationInTurn
	{
		get;
		set;
	}

	public EvaluationState State
	{
		get;
		set;
	}

	public GameEntityGUID CityGuid
	{
		get;
		set;
	}

	public float ProductionCost
	{
		get;
		set;
	}

	public virtual void ReadXml(XmlReader reader)
	{
		this.TurnOfEvaluation = reader.GetAttribute<int>("TurnOfEvaluation");
		// Subclasses read their attributes before calling this, since ReadStartElement moves past
		// the start tag that holds them.
		reader.ReadStartElement();
	}

	public virtual void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString("AssemblyQualifiedName", base.GetType().AssemblyQualifiedName);
		writer.WriteAttributeString<int>("TurnOfEvaluation", this.TurnOfEvaluation);
	}
}
