/*
 * Base blackboard message that carries a score, an account tag, a state, a target element
 * identifier and a list of production evaluations, with ChosenEvaluation starting at -1.
 * Subclasses write their own attributes and then call ReadXml and WriteXml here. These two methods
 * handle only the scalar fields, as attributes. ProductionEvaluations is not written to the XML.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Xml;

public class EvaluableMessage : BlackboardMessage
{
	public enum EvaluableMessageState
	{
		None,
		Pending,
		Validate,
		Producing,
		Produced,
		Reset,
		Cancel
	}

	public EvaluableMessage(BlackboardLayerID layerId) : base(layerId)
	{
		this.ProductionEvaluations = new List<ProductionEvaluation>();
		// -1 lies outside every index of ProductionEvaluations, so no entry counts as chosen yet.
		this.ChosenEvaluation = -1;
	}

	public short MessageScore
	{
		get;
		set;
	}

	public StaticString AccountTag
	{
		get;
		set;
	}

	public EvaluableMessageState EvaluationState
	{
		get;
		set;
	}

	public List<ProductionEvaluation> ProductionEvaluations
	{
		get;
		set;
	}

	public GameEntityGUID ElementGuid
	{
		get;
		set;
	}

	public int ChosenEvaluation
	{
		get;
		set;
	}

	public override void ReadXml(XmlReader reader)
	{
		this.MessageScore = reader.GetAttribute<short>("MessageScore");
		this.EvaluationState = reader.GetAttribute<EvaluableMessageState>("EvaluationState");
		this.AccountTag = (StaticString)reader.GetAttribute<string>("AccountTag");
		this.ElementGuid = (GameEntityGUID)reader.GetAttribute<ulong>("ElementGuid");
		this.ChosenEvaluation = reader.GetAttribute<int>("ChosenEvaluation");
		base.ReadXml(reader);
	}

	public override bool Release()
	{
		// Empties the evaluation list before the base release, so the message holds no evaluations
		// afterwards. The list object itself is kept.
		this.ProductionEvaluations.Clear();
		return base.Release();
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<short>("MessageScore", this.MessageScore);
		writer.WriteAttributeString<EvaluableMessageState>("EvaluationState", this.EvaluationState);
		writer.WriteAttributeString<string>("AccountTag", (string)this.AccountTag);
		writer.WriteAttributeString<ulong>("ElementGuid", (ulong)this.ElementGuid);
		writer.WriteAttributeString<int>("ChosenEvaluation", this.ChosenEvaluation);
		base.WriteXml(writer);
	}
}
