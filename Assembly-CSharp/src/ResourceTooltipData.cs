/*
 * Tooltip data for a resource. The constructor picks a tooltip class and a category from the
 * resource type, and any type other than Strategic is treated as luxury. The empire serves as the
 * context, and BoosterDefinitionName comes from Constructible, staying empty while none is set.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation;

public class ResourceTooltipData : ICategoryProvider, ICostFeatureProvider
{
	public ResourceTooltipData(ResourceDefinition resourceDefinition, Empire empire)
	{
		if (resourceDefinition.ResourceType == ResourceDefinition.Type.Strategic)
		{
			TooltipClass = "StrategicResource";
			Category = "ResourceDeposit_Strategic";
		}
		else
		{
			TooltipClass = "LuxuryResource";
			Category = "ResourceDeposit_Luxury";
		}
		Empire = empire;
	}

	public StaticString Category { get; private set; }

	public StaticString SubCategory
	{
		get { return StaticString.Empty; }
	}

	public StaticString TooltipClass { get; private set; }

	public StaticString BoosterDefinitionName
	{
		get
		{
            if (Constructible == null)
            {
                return StaticString.Empty;
            }
            return Constructible.Name;
		}
	}

	public Empire Empire { get; set; }

	public SimulationObjectWrapper Context
	{
		get { return Empire; }
	}

	public ConstructibleElement Constructible { get; set; }
}
