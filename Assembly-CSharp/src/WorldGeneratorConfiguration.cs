/*
 * Write-only XML configuration for the world generator. WriteXml emits the output and settings
 * paths, the free-form Properties and one Empire per faction slot found in the session's lobby
 * data. It also writes every point-of-interest template from the database, serialized with the
 * service's XmlSerializer. ReadXml throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Serialization;
using Cyrotor.Unity.Session;

public class WorldGeneratorConfiguration : IXmlSerializable
{
	#region Private Variables

	private Dictionary<StaticString, string> properties = new Dictionary<StaticString, string>();

	#endregion

	/// <summary>
	/// Defaults put the output under the application's temporary directory and read settings from
	/// the working directory.
	/// </summary>
	public WorldGeneratorConfiguration()
	{
		this.OutputDirectory = Application.TempDirectory;
		this.OutputPath = System.IO.Path.Combine(Application.TempDirectory, "WorldGeneratorOutput.zip");
		this.SettingsPath = "./WorldGeneratorSettings.xml";
	}

	public string OutputDirectory { get; set; }

	public string OutputPath { get; set; }

	[XmlIgnore]
	public Dictionary<StaticString, string> Properties
	{
		get { return this.properties; }
	}

	public string SettingsPath { get; set; }

	public XmlSchema GetSchema()
	{
		return null;
	}

	public void ReadXml(XmlReader reader)
	{
		throw new NotSupportedException();
	}

	/// <summary>
	/// Wraps WriteXml in an element named elementName, or WorldGeneratorConfiguration when none is
	/// given.
	/// </summary>
	public virtual void WriteOuterXml(XmlWriter writer, string elementName = null)
	{
		writer.WriteStartElement(string.IsNullOrEmpty(elementName) ? "WorldGeneratorConfiguration" : elementName);
		this.WriteXml(writer);
		writer.WriteEndElement();
	}

	public void WriteXml(XmlWriter writer)
	{
		writer.WriteElementString("OutputDirectory", this.OutputDirectory);
		writer.WriteElementString("OutputPath", this.OutputPath);
		writer.WriteElementString("SettingsPath", this.SettingsPath);

		writer.WriteStartElement("Properties");
		foreach (var property in this.Properties)
		{
			// Each key becomes an element name, so it must be a valid XML name.
			writer.WriteElementString(property.Key, property.Value);
		}
		writer.WriteEndElement(); // Properties

		List<string> allFactionNames = new List<string>();
		var sessionService = Services.GetService<ISessionService>();
		if (sessionService != null && sessionService.Session != null)
		{
			// Reads Faction0, Faction1 and so on until a slot has empty lobby data; the loop ends
			// only through that break. Example: Faction0 and Faction1 set and Faction2 empty give
			// two names, and a slot that fails to decode yields Undefined.
			int slotIndex = 0;
			string key;
			do
			{
				key = string.Format("Faction{0}", slotIndex);
				string lobbyData = sessionService.Session.GetLobbyData<string>(key);
				if (string.IsNullOrEmpty(lobbyData))
				{
					break;
				}

				Faction faction = Faction.Decode(lobbyData);
				if (faction != null)
				{
					allFactionNames.Add(faction.Affinity.Name);
				}
				else
				{
					allFactionNames.Add("Undefined");
				}
				slotIndex++;

			} while (key != null);
		}

		// Written even without a session, and then left empty.
		writer.WriteStartElement("Empires");
		foreach (string factionName in allFactionNames)
		{
			writer.WriteStartElement("Empire");
			writer.WriteAttributeString("Name", factionName);
			writer.WriteEndElement();
		}
		writer.WriteEndElement();

		#region Poi Templates

		// Always written; filled only when the template database, the serialization service and
		// the serializer are all available.
		writer.WriteStartElement("PointOfInterestTemplates");
		var pointOfInterestTemplateDatabase = Databases.GetDatabase<PointOfInterestTemplate>(false);
		if (pointOfInterestTemplateDatabase != null)
		{
			var serializationService = Services.GetService<ISerializationService>();
			if (serializationService != null)
			{
				var xmlSerializer = serializationService.GetXmlSerializer<PointOfInterestTemplate>();
				if (xmlSerializer != null)
				{
					XmlSerializerNamespaces xmlNamespace = new XmlSerializerNamespaces();
					// Mapping the empty prefix to the empty namespace keeps XmlSerializer from
					// adding xmlns attributes to each template.
					xmlNamespace.Add(string.Empty, string.Empty);

					foreach (var pointOfInterestTemplate in pointOfInterestTemplateDatabase)
					{
						xmlSerializer.Serialize(writer, pointOfInterestTemplate, xmlNamespace);
					}
				}
			}
		}
		writer.WriteEndElement(); // PointOfInterestTemplates

		#endregion
	}
}
