/*
 * A point of interest is a simulation object whose descriptors come from at most one improvement.
 * Swapping or removing the improvement takes the old descriptors off, adds any new ones, and
 * refreshes. Its position comes from its definition, and its vision range and height are rounded
 * simulation properties. Saving writes the GUID, the improvement's name and the interaction bits
 * as attributes, then the base content, then a PointOfInterestDefinition element with the template
 * name and position. Loading reads them in that same order and looks up the template and
 * improvement in their databases.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;

/// <summary>
/// A point of interest of a region (a resource deposit, a village, a ruin...): a simulation object that joins the city
/// of its region as a child once improved, with at most one improvement whose descriptors it holds.
/// </summary>
public class PointOfInterest : SimulationObjectWrapper, IXmlSerializable, IGameEntity, IGameEntityWithWorldPosition, ILineOfSightEntity, IWorldPositionable
{
	public static readonly StaticString ClassPointOfInterest = "ClassPointOfInterest";

	/// <summary>
	/// Starts with an empty definition and the zero GUID; ReadXml later sets both.
	/// </summary>
	public PointOfInterest()
		: this(new PointOfInterestDefinition(), GameEntityGUID.Zero)
	{
	}

	public PointOfInterest(PointOfInterestDefinition pointOfInterestDefinition, GameEntityGUID guid)
		: base("PointOfInterest#" + guid)
	{
		this.GUID = guid;
		this.PointOfInterestDefinition = pointOfInterestDefinition;
		this.Interaction = new PointOfInterestInteraction();
		this.LineOfSightDirty = true;
	}

	public Empire Empire { get; set; }

	public GameEntityGUID GUID { get; private set; }

	public PointOfInterestInteraction Interaction { get; private set; }

	public PointOfInterestDefinition PointOfInterestDefinition { get; private set; }

	/// <summary>
	/// The improvement built on the point, or null.
	/// </summary>
	public PointOfInterestImprovementDefinition PointOfInterestImprovement { get; private set; }

	public Region Region { get; set; }

	/// <summary>
	/// The "Type" property of the point's definition (e.g. "Village", "ResourceDeposit").
	/// </summary>
	public StaticString Type
	{
		get
		{
			string type;
			// A definition without a "Type" value gives StaticString.Empty.
			return this.PointOfInterestDefinition.TryGetValue("Type", out type) ? (StaticString)type : StaticString.Empty;
		}
	}

	public WorldPosition WorldPosition
	{
		get
		{
			return this.PointOfInterestDefinition.WorldPosition;
		}
	}

	public LineOfSightData LineOfSightData { get; set; }

	public bool LineOfSightActive { get; set; }

	public bool LineOfSightDirty { get; set; }

	public int LineOfSightVisionRange
	{
		get
		{
			// Mathf.RoundToInt rounds halves to even: 2.5 gives 2, and 3.5 gives 4.
			return Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.VisionRange));
		}
	}

	public int LineOfSightVisionHeight
	{
		get
		{
			return Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.VisionHeight));
		}
	}

	/// <summary>
	/// Puts the improvement in place of the current one: the old one's descriptors go, the new one's come.
	/// </summary>
	public void SwapPointOfInterestImprovement(ConstructibleElement constructibleElement)
	{
		// Removing first keeps the old descriptors from staying beside the new ones. A
		// constructible that is not an improvement definition leaves the point with no
		// improvement.
		this.RemovePointOfInterestImprovement();
		this.PointOfInterestImprovement = constructibleElement as PointOfInterestImprovementDefinition;
		if (this.PointOfInterestImprovement != null && this.PointOfInterestImprovement.Descriptors != null)
		{
			for (int index = 0; index < this.PointOfInterestImprovement.Descriptors.Length; index++)
			{
				base.AddDescriptor(this.PointOfInterestImprovement.Descriptors[index], true);
			}
		}

		base.Refresh(false);
	}

	public void RemovePointOfInterestImprovement()
	{
		// Without an improvement there is nothing to take off, and no refresh happens.
		if (this.PointOfInterestImprovement == null)
		{
			return;
		}

		if (this.PointOfInterestImprovement.Descriptors != null)
		{
			for (int index = 0; index < this.PointOfInterestImprovement.Descriptors.Length; index++)
			{
				base.RemoveDescriptor(this.PointOfInterestImprovement.Descriptors[index], true);
			}
		}

		// The field is cleared only after the loop, because the loop reads the descriptors through
		// it.
		this.PointOfInterestImprovement = null;
		base.Refresh(false);
	}

	public override void ReadXml(XmlReader reader)
	{
		// These attributes are read first, matching WriteXml, which writes them before
		// base.WriteXml.
		this.GUID = (GameEntityGUID)reader.GetAttribute<ulong>("GUID");
		string improvementName = reader.GetAttribute("PointOfInterestImprovement");
		int interactionBits = reader.GetAttribute<int>("InteractionBits");
		base.ReadXml(reader);
		// These attributes belong to the definition element that follows the base content. They
		// are read before ReadStartElement enters that element.
		string templateName = reader.GetAttribute("TemplateName");
		WorldPosition worldPosition = new WorldPosition(reader.GetAttribute<short>("Row"), reader.GetAttribute<short>("Column"));
		reader.ReadStartElement("PointOfInterestDefinition");
		PointOfInterestDefinition definition = new PointOfInterestDefinition
		{
			PointOfInterestTemplateName = templateName,
			WorldPosition = worldPosition
		};
		IDatabase<PointOfInterestTemplate> templates = Databases.GetDatabase<PointOfInterestTemplate>(false);
		if (templates != null)
		{
			// Without a template database, the definition keeps only its template name and
			// position.
			definition.PointOfInterestTemplate = templates.GetValue(templateName);
		}

		reader.ReadEndElement("PointOfInterestDefinition");
		this.PointOfInterestDefinition = definition;
		this.Interaction.Bits = interactionBits;
		IDatabase<ConstructibleElement> constructibleElements = Databases.GetDatabase<ConstructibleElement>(false);
		ConstructibleElement improvement;
		// An empty name (WriteXml writes one when there is no improvement) or an unknown name
		// leaves the improvement unset. A found improvement is assigned directly, so its
		// descriptors are not added here, unlike in SwapPointOfInterestImprovement.
		if (!string.IsNullOrEmpty(improvementName) && constructibleElements != null && constructibleElements.TryGetValue(improvementName, out improvement))
		{
			this.PointOfInterestImprovement = improvement as PointOfInterestImprovementDefinition;
		}
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<ulong>("GUID", this.GUID);
		// An empty name stands for no improvement, and ReadXml reads it that way.
		writer.WriteAttributeString("PointOfInterestImprovement", (this.PointOfInterestImprovement == null) ? string.Empty : this.PointOfInterestImprovement.Name.ToString());
		writer.WriteAttributeString<int>("InteractionBits", this.Interaction.Bits);
		base.WriteXml(writer);
		writer.WriteStartElement("PointOfInterestDefinition");
		writer.WriteAttributeString("TemplateName", this.PointOfInterestDefinition.PointOfInterestTemplateName.ToString());
		// Row and column come from the definition's position and are written as shorts.
		writer.WriteAttributeString<short>("Row", this.WorldPosition.Row);
		writer.WriteAttributeString<short>("Column", this.WorldPosition.Column);
		writer.WriteEndElement();
	}
}
