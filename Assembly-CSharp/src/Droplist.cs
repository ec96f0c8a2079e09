/*
 * Defines a loot list read from XML, holding weighted droppable rewards, a selector mode, an
 * optional category and the name of a fallback list. Pick chooses one entry, either at random by
 * weight or by the empire's current technology era. It follows a nested list reference by picking
 * from that list recursively. It then discards a constrained entry that is not available. If
 * nothing remains, it picks from the fallback list found in the Droplist database.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class Droplist : DatatableElement, IDatatableElementWithCategory
{
	/// <summary>
	/// Starts as an empty array, so the getter returns an array even before XML assigns one.
	/// </summary>
	private IDroppable[] droppables = new IDroppable[0];

	public Droplist()
	{
		this.Picks = 1;
		this.DroplistSelector = DroplistSelector.Default;
	}

	[XmlIgnore]
	public StaticString Category { get; protected set; }

	[XmlElement(ElementName = "ArmyDefinition", Type = typeof(DroppableArmyDefinition))]
	[XmlElement(ElementName = "Blueprint", Type = typeof(DroppableBlueprint))]
	[XmlElement(ElementName = "Dust", Type = typeof(DroppableDust))]
	[XmlElement(ElementName = "Hero", Type = typeof(DroppableReferenceHero))]
	[XmlElement(ElementName = "Integer", Type = typeof(DroppableInteger))]
	[XmlElement(ElementName = "List", Type = typeof(DroppableReferenceList))]
	[XmlElement(ElementName = "Resource", Type = typeof(DroppableResource))]
	[XmlElement(ElementName = "String", Type = typeof(DroppableString))]
	[XmlElement(ElementName = "Technology", Type = typeof(DroppableReferenceTechnology))]
	public IDroppable[] Droppables
	{
		get
		{
			return this.droppables;
		}
		set
		{
			this.droppables = value;
			// Recomputes the total weight each time the array is replaced, so Pick draws against
			// the current entries; weights 1, 3 and 6 give 10.
			this.DroppablesWeight = 0;
			if (this.droppables != null)
			{
				for (int i = 0; i < this.droppables.Length; i++)
				{
					this.DroppablesWeight += this.droppables[i].Weight;
				}
			}
		}
	}

	[XmlIgnore]
	public int DroppablesWeight { get; private set; }

	[XmlIgnore]
	public StaticString Fallback { get; protected set; }

	[XmlAttribute(AttributeName = "Picks")]
	public int Picks { get; set; }

	[XmlAttribute(AttributeName = "Selector")]
	public DroplistSelector DroplistSelector { get; set; }

	[XmlIgnore]
	public StaticString TooltipClass { get; protected set; }

	[XmlAttribute(AttributeName = "Category")]
	public string XmlSerializableCategory
	{
		get
		{
			return this.Category;
		}
		set
		{
			this.Category = value;
		}
	}

	[XmlAttribute(AttributeName = "Fallback")]
	public string XmlSerializableFallback
	{
		get
		{
			return this.Fallback;
		}
		set
		{
			this.Fallback = value;
		}
	}

	public IDroppable Pick(Empire empire, params object[] parameters)
	{
		IDroppable droppable = null;
		// Both selector modes run only when the total weight is above zero, even though the era
		// mode ignores weights.
		if (this.DroppablesWeight > 0)
		{
			switch (this.DroplistSelector)
			{
			case DroplistSelector.TechnologyEraNumber:
				if (empire != null)
				{
					DepartmentOfScience agency = empire.GetAgency<DepartmentOfScience>();
					if (agency != null)
					{
						// Eras count from one, so era 1 picks the first entry; a missing agency or
						// an era past the end leaves no pick.
						int eraIndex = agency.CurrentTechnologyEraNumber - 1;
						if (0 <= eraIndex && eraIndex < this.droppables.Length)
						{
							droppable = this.droppables[eraIndex];
						}
					}
				}
				break;
			case DroplistSelector.Default:
			default:
			{
				// Draws from 0 up to total weight minus one and subtracts each weight until the
				// draw falls inside an entry. With weights 1, 3, 6 and a draw of 5, the first
				// entry fails (left 4), the second fails (left 1) and the third is chosen.
				int draw = UnityEngine.Random.Range(0, this.DroppablesWeight);
				for (int i = 0; i < this.droppables.Length; i++)
				{
					if (draw < this.droppables[i].Weight)
					{
						droppable = this.droppables[i];
						break;
					}
					draw -= this.droppables[i].Weight;
				}
				break;
			}
			}
			if (droppable != null && droppable is DroppableReferenceList)
			{
				// A nested list reference is replaced by a pick from that list; if the reference
				// cannot be resolved, nothing is picked here.
				Droplist droplist = ((DroppableReferenceList)droppable).FindReference();
				droppable = null;
				if (droplist != null)
				{
					droppable = droplist.Pick(empire, parameters);
				}
			}
		}
		// Runs on whatever this list or a nested list produced, so an unavailable constrained
		// entry is dropped and the fallback can take over.
		if (droppable is IDroppableWithConstraint && (droppable as IDroppableWithConstraint).Constrained)
		{
			bool isAvailable = (droppable as IDroppableWithConstraint).CheckAvailability(empire, parameters);
			if (!isAvailable)
			{
				droppable = null;
			}
		}
		// The fallback is also used when the total weight is zero or the draw found nothing.
		if (droppable == null && !StaticString.IsNullOrEmpty(this.Fallback))
		{
			IDatabase<Droplist> database = Databases.GetDatabase<Droplist>(false);
			Droplist fallbackDroplist;
			if (database != null && database.TryGetValue(this.Fallback, out fallbackDroplist))
			{
				droppable = fallbackDroplist.Pick(empire, parameters);
			}
		}
		return droppable;
	}
}
