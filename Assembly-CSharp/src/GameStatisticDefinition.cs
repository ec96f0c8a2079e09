/*
 * Base for game statistics defined in a datatable; subclasses compute a value for a game and a
 * simulation object through TryGetValue.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

public abstract class GameStatisticDefinition : DatatableElement
{
	public GameStatisticDefinition()
	{
		Tags = new Tags();
	}

	[XmlIgnore]
	public Tags Tags
	{
		get;
		private set;
	}

	/// <summary>
	/// Carries Tags through XML as a string, converting in both directions.
	/// </summary>
	[XmlAttribute("Tags")]
	public string XmlSerializableTags
	{
		get
		{
			return Tags.ToString();
		}
		set
		{
			Tags = (Tags)value;
		}
	}

	public abstract bool TryGetValue(IGame game, SimulationObject context, out float value);
}
