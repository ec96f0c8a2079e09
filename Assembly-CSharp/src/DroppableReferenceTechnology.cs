/*
 * Rewards an empire by unlocking the technology named by the reference, and reports the drop as
 * unavailable when that technology is already in progress or researched. The science constructible
 * element is looked up by name on first use and cached. The tooltip shows the technology name with
 * constructible data built from that element.
 */
using System;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

public class DroppableReferenceTechnology : DroppableReference<TechnologyDefinition>, IDroppableWithConstraint, IDroppableWithRewardAllocation
{
	protected DepartmentOfScience.ConstructibleElement constructibleElement;

	[XmlAttribute("Constrained")]
	public bool Constrained
	{
		get;
		protected set;
	}

	[XmlIgnore]
	public DepartmentOfScience.ConstructibleElement ConstructibleElement
	{
		get
		{
			// A failed lookup leaves the field null, so the lookup repeats on later reads.
			if (this.constructibleElement == null && !string.IsNullOrEmpty(this.Name))
			{
				IDatabase<DepartmentOfScience.ConstructibleElement> database = Databases.GetDatabase<DepartmentOfScience.ConstructibleElement>(false);
				database.TryGetValue(this.Name, out this.constructibleElement);
			}
			return this.constructibleElement;
		}
		set
		{
			this.constructibleElement = value;
		}
	}

	public DroppableReferenceTechnology()
	{
		// Constrained defaults to true for every new instance.
		this.Constrained = true;
		this.TooltipClass = "TechnologyConstructible";
	}

	void IDroppableWithRewardAllocation.AllocateRewardTo(Empire empire, params object[] parameters)
	{
		if (empire == null)
		{
			throw new ArgumentNullException("empire");
		}

		DepartmentOfScience agency = empire.GetAgency<DepartmentOfScience>();
		// Without a science agency the unlock is skipped silently.
		if (agency != null)
		{
			agency.UnlockTechnology(this.ConstructibleElement);
		}
	}

	bool IDroppableWithConstraint.CheckAvailability(Empire empire, params object[] parameters)
	{
		if (empire == null)
		{
			throw new ArgumentNullException("empire");
		}

		DepartmentOfScience agency = empire.GetAgency<DepartmentOfScience>();
		if (agency != null)
		{
			DepartmentOfScience.ConstructibleElement.State technologyState = agency.GetTechnologyState(this.ConstructibleElement);
			// A technology in progress or already researched makes the drop unavailable. Any other
			// state, or a missing science agency, leaves it available.
			switch(technologyState)
            {
			case DepartmentOfScience.ConstructibleElement.State.InProgress:
			case DepartmentOfScience.ConstructibleElement.State.Researched:
				return false;
			}
		}
		return true;
	}

    public override void ComputeDroppableTooltipContent(AgeTooltip tooltip, Empire empire)
    {
        tooltip.Class = this.TooltipClass;
        tooltip.Content = this.Name;
        tooltip.ClientData = new ConstructibleTooltipData(empire, null, this.ConstructibleElement);
    }

    public override string ToString()
    {
        return string.Format("Droppable Technology (Name: {0})", this.Name);
    }
}
