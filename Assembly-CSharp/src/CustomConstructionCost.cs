using System;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

/// <summary>
/// A construction cost whose amount is a formula over the properties of the constructing object (the "CustomCost"
/// element of a constructible): e.g. <c>&lt;CustomCost ResourceName="Production"&gt;$(Population) * 10&lt;/CustomCost&gt;</c>.
/// </summary>
public class CustomConstructionCost : IBinarySerializable, IConstructionCost
{
	private string formula;

	private object[] tokens;

	[XmlAttribute]
	public bool Instant { get; set; }

	[XmlAttribute]
	public bool InstantOnCompletion { get; set; }

	[XmlIgnore]
	public StaticString ResourceName { get; private set; }

	[XmlAttribute("ResourceName")]
	public string XmlSerializableResourceName
	{
		get
		{
			return (string)this.ResourceName;
		}
		set
		{
			this.ResourceName = value;
		}
	}

	[XmlText]
	public string Formula
	{
		get
		{
			return this.formula;
		}
		set
		{
			this.formula = value;
			this.tokens = string.IsNullOrEmpty(value) ? null : Interpreter.InfixTransform(value);
		}
	}

	public IConstructionCost Clone()
	{
		return new CustomConstructionCost
		{
			Instant = this.Instant,
			InstantOnCompletion = this.InstantOnCompletion,
			ResourceName = this.ResourceName,
			Formula = this.Formula
		};
	}

	/// <summary>
	/// Without a context the formula can read no property: the cost is unknown, so nothing is charged.
	/// </summary>
	public float GetValue()
	{
		return 0f;
	}

	public float GetValue(SimulationObject context)
	{
		if (this.tokens == null)
		{
			return 0f;
		}

		return Convert.ToSingle(Interpreter.Execute(this.tokens, new InterpreterContext(context)), CultureInfo.InvariantCulture);
	}

	public void Deserialize(BinaryReader reader)
	{
		this.ResourceName = reader.ReadString();
		this.Instant = reader.ReadBoolean();
		this.InstantOnCompletion = reader.ReadBoolean();
		this.Formula = reader.ReadString();
	}

	public void Serialize(BinaryWriter writer)
	{
		writer.Write((string)this.ResourceName);
		writer.Write(this.Instant);
		writer.Write(this.InstantOnCompletion);
		writer.Write(this.formula ?? string.Empty);
	}
}
