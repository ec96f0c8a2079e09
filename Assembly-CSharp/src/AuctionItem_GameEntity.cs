/// <summary>
/// Auction item for one game entity that a sale gets rid of as a whole (a city, an improvement, a hero, a unit, a
/// booster of the vault): its GUID, its ranking score, and the names the bailiff report gives it and its parent.
/// </summary>
public class AuctionItem_GameEntity : IAuctionItem
{
	public AuctionItem_GameEntity(GameEntityGUID guid, float score, string name, string parentName)
	{
		this.GUID = guid;
		this.Score = score;
		this.Name = name;
		this.ParentName = parentName;
	}

	public GameEntityGUID GUID { get; private set; }

	public string Name { get; private set; }

	public string ParentName { get; private set; }

	public bool NeedToBeRemoved
	{
		get
		{
			return true;
		}
	}

	public float Score { get; private set; }

	public int CompareTo(IAuctionItem item)
	{
		return this.Score.CompareTo(item.Score);
	}

	/// <summary>
	/// Counts the sale in the report line of this item (one line per item name, parent and kind).
	/// </summary>
	public void AddInstruction(ref System.Collections.Generic.List<AuctionInstruction> instructions, AuctionInstruction.AuctionType type, AuctionInstruction.AuctionAction action)
	{
		AuctionInstruction instruction = instructions.Find((AuctionInstruction match) => match.Priority == type && match.ItemName == this.Name && match.Parent == this.ParentName);
		if (instruction == null)
		{
			instruction = new AuctionInstruction(type, action, this.Name, 0, this.ParentName);
			instructions.Add(instruction);
		}
		instruction.Quantity++;
	}
}
