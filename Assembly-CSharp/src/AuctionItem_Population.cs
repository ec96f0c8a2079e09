using Cyrotor;

/// <summary>
/// The population of one kind (a population property) of a city that an auction moves to dust, one unit a sale, scored
/// by the city's dust.
/// </summary>
public class AuctionItem_Population : IAuctionItem
{
	public AuctionItem_Population(City city, float score, StaticString sourcePropertyName, int availablePopulation)
	{
		this.GameEntity = city;
		this.Score = score;
		this.SourcePropertyName = sourcePropertyName;
		this.AvailablePopulation = availablePopulation;
	}

	public int AvailablePopulation { get; set; }

	public IGameEntity GameEntity { get; private set; }

	public GameEntityGUID ItemGuid
	{
		get
		{
			return this.GameEntity.GUID;
		}
	}

	public bool NeedToBeRemoved
	{
		get
		{
			return this.AvailablePopulation <= 0;
		}
	}

	public float Score { get; private set; }

	public StaticString SourcePropertyName { get; private set; }

	public int CompareTo(IAuctionItem item)
	{
		return this.Score.CompareTo(item.Score);
	}
}
