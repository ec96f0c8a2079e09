using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// An auction of an empire's items of one kind: gathered, sorted by score (descending when asked), then sold one sale
/// at a time while the sales stay under the maximum count and the items' scores under the maximum score. An item
/// leaves the auction once a sale leaves it with nothing more to sell.
/// </summary>
public abstract class Auction<T> : IAuction where T : IAuctionItem
{
	private int saleCount;

	protected Auction()
	{
		this.AuctionItems = new List<T>();
		this.MaximumNumberOfSale = float.MaxValue;
		this.MaximumScoreToSale = float.MaxValue;
	}

	[XmlAttribute]
	public bool DescendantSort { get; set; }

	[XmlAttribute]
	public float MaximumNumberOfSale { get; set; }

	[XmlAttribute]
	public float MaximumScoreToSale { get; set; }

	[XmlAttribute]
	public int Priority { get; set; }

	public int SalableItemCount
	{
		get
		{
			return this.AuctionItems.Count;
		}
	}

	[XmlIgnore]
	protected List<T> AuctionItems { get; private set; }

	public virtual void GatherAuctionItems(Empire empire)
	{
		this.AuctionItems.Clear();
		this.saleCount = 0;
	}

	public Order SellNext(Empire empire, ref List<AuctionInstruction> instructions)
	{
		if (this.AuctionItems.Count == 0 || this.saleCount >= this.MaximumNumberOfSale || this.AuctionItems[0].Score > this.MaximumScoreToSale)
		{
			return null;
		}
		T item = this.AuctionItems[0];
		this.saleCount++;
		Order order = this.SellOne(empire, item, ref instructions);
		if (item.NeedToBeRemoved)
		{
			this.AuctionItems.RemoveAt(0);
		}
		return order;
	}

	public void SortAuctionItems()
	{
		this.AuctionItems.Sort((left, right) => left.CompareTo(right));
		if (this.DescendantSort)
		{
			this.AuctionItems.Reverse();
		}
	}

	protected abstract Order SellOne(Empire empire, T item, ref List<AuctionInstruction> instructions);
}
