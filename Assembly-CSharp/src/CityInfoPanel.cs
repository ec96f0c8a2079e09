using Cyrotor;

/// <summary>
/// Header of the city panel: the city's name and population, and the food, industry, science,
/// dust and city points it makes, each with a gauge scaled to MaxFIDSvalue.
/// </summary>
public class CityInfoPanel : GuiPanel
{
	public AgePrimitiveLabel CityName;

	public AgePrimitiveLabel PopulationValue;

	/// <summary>
	/// Food, industry, science, dust and city points, in that order (as the gauges).
	/// </summary>
	public AgePrimitiveLabel[] FidsValues;

	public AgeTransform[] FidsGauges;

	private static readonly StaticString[] FidsProperties = new StaticString[]
	{
		SimulationProperties.CityFood,
		SimulationProperties.CityIndustry,
		SimulationProperties.CityScience,
		SimulationProperties.CityDust,
		SimulationProperties.CityCityPoint
	};

	public City City { get; private set; }

	/// <summary>
	/// The largest of the five values, set by the owner before each refresh; a gauge is full at it.
	/// </summary>
	public float MaxFIDSvalue { get; set; }

	public void Bind(City city)
	{
		this.City = city;
	}

	public void Unbind()
	{
		this.City = null;
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		if (this.City == null)
		{
			return;
		}
		this.CityName.Text = this.City.LocalizedName;
		this.PopulationValue.Text = GuiFormater.FormatGui(this.City.GetPropertyValue(SimulationProperties.Population), false, false, false, 1);
		for (int index = 0; index < FidsProperties.Length && index < this.FidsValues.Length; index++)
		{
			float value = this.City.GetPropertyValue(FidsProperties[index]);
			this.FidsValues[index].Text = GuiFormater.FormatGui(value, false, false, false, 1);
			// With a maximum of 30, a value of 12 fills 40 percent of its gauge.
			this.FidsGauges[index].PercentRight = (this.MaxFIDSvalue > 0f) ? (100f * UnityEngine.Mathf.Max(0f, value) / this.MaxFIDSvalue) : 0f;
		}
	}
}
