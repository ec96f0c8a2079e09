/*
 * Computes a diplomatic cost from a text formula, charged only to the empire holding the
 * Responsible role in a term. Setting the formula text parses it into tokens. GetValueFor finds
 * the relation to the term's other empire and, for the responsible empire, GetValue runs the
 * tokens with that relation's score.
 */
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;

public class DiplomaticCustomCost : IBinarySerializable, IDiplomaticCost
{
	#region Fields

	/// <summary>
	/// Parsed formula, rebuilt whenever the formula text is set, including during XML loading,
	/// Deserialize and Clone.
	/// </summary>
	private object[] interpreterTokens;

	private string initialValue = string.Empty;

	private InterpreterContext interpreterContext = new InterpreterContext(null);

	#endregion

	#region Constructors

	public DiplomaticCustomCost()
	{
	}

	private DiplomaticCustomCost(DiplomaticCostResponsible responsible, StaticString resourceName, string xmlSerializableInterperterValue)
	{
		this.Responsible = responsible;
		this.ResourceName = resourceName;
		this.XmlSerializableInterperterValue = xmlSerializableInterperterValue;
	}

	#endregion

	#region Properties

	[XmlIgnore]
	public StaticString ResourceName { get; private set; }

	[XmlAttribute("Responsible")]
	public DiplomaticCostResponsible Responsible { get; set; }

	[XmlText]
	public string XmlSerializableInterperterValue
	{
		get
		{
			return this.initialValue;
		}
		set
		{
			this.initialValue = value;
			this.interpreterTokens = Interpreter.InfixTransform(value);
		}
	}

	[XmlAttribute("ResourceName")]
	public string XmlSerializableResourceName
	{
		get
		{
			return this.ResourceName;
		}
		set
		{
			this.ResourceName = value;
		}
	}

	#endregion

	#region Methods

	public IDiplomaticCost Clone()
	{
		// The constructor reassigns the text, so the clone parses its own tokens and gets its own
		// interpreter context.
		DiplomaticCustomCost clone = new DiplomaticCustomCost(this.Responsible, this.ResourceName, this.XmlSerializableInterperterValue);
		return clone;
	}

	public void Deserialize(BinaryReader reader)
	{
		this.Responsible = (DiplomaticCostResponsible)reader.ReadByte();
		this.XmlSerializableResourceName = reader.ReadString();
		this.XmlSerializableInterperterValue = reader.ReadString();
	}

	public virtual float GetValue(DiplomaticRelation diplomaticRelation)
	{
		// With no relation the formula sees a score of 0.
		this.interpreterContext.Register("RelationScore", diplomaticRelation != null ? diplomaticRelation.Score : 0f);

		object value = Interpreter.Execute(this.interpreterTokens, this.interpreterContext);
		float amount;

		// A string result is parsed with the invariant culture, so "2.5" gives 2.5 on any locale;
		// any result that is still not a float, null included, gives 0.
		if (value is string && float.TryParse((string)value, NumberStyles.Any, CultureInfo.InvariantCulture, out amount))
			value = amount;

		if (value == null || value is float == false)
			return 0f;

		return (float)value;
	}

	public float GetValueFor(Empire referenceEmpire, DiplomaticTerm diplomaticTerm)
	{
		if (referenceEmpire == null)
			throw new ArgumentNullException("referenceEmpire");

		if (diplomaticTerm == null)
			throw new ArgumentNullException("diplomaticTerm");

		// The counterpart is the receiver when the reference empire provides, otherwise the
		// provider.
		Empire counterpart = referenceEmpire.Index == diplomaticTerm.EmpireWhichProvides.Index ? diplomaticTerm.EmpireWhichReceives : diplomaticTerm.EmpireWhichProvides;
		var departmentOfForeignAffairs = referenceEmpire.GetAgency<DepartmentOfForeignAffairs>();
		var diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(counterpart);

		// For example, with Responsible set to EmpireWhichReceives, the provider gets 0 and the
		// receiver gets the formula evaluated with its score toward the provider.
		if (this.Responsible == DiplomaticCostResponsible.EmpireWhichProposes && referenceEmpire.Index == diplomaticTerm.EmpireWhichProposes.Index)
			return this.GetValue(diplomaticRelation);
		else if (this.Responsible == DiplomaticCostResponsible.EmpireWhichProvides && referenceEmpire.Index == diplomaticTerm.EmpireWhichProvides.Index)
			return this.GetValue(diplomaticRelation);
		else if (this.Responsible == DiplomaticCostResponsible.EmpireWhichReceives && referenceEmpire.Index == diplomaticTerm.EmpireWhichReceives.Index)
			return this.GetValue(diplomaticRelation);
		else
			return 0f;
	}

	public void Serialize(BinaryWriter writer)
	{
		// Must match Deserialize: role as one byte, then resource name, then formula text.
		writer.Write((byte)this.Responsible);
		writer.Write(this.XmlSerializableResourceName);
		writer.Write(this.XmlSerializableInterperterValue);
	}

	#endregion
}
