/*
 * Works out how many turns each entry of a city's production queue still needs, and draws one
 * queue row from that result: name and icon, cumulative turn count, progress gauge, cancel and
 * buyout buttons, and tooltip. The caller refreshes the rows in queue order through RefreshContent
 * and passes the same surplus list and the same running turn total to every row.
 * GetConstructionTurnInfos reads and updates the surplus list for each resource, so later entries
 * start from what earlier entries leave over rather than from the city's full stock.
 * RefreshRemainingTurnContent adds each entry's turns to the running total before RefreshBuyout
 * reads it. Button clicks go to named methods on the client object.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using System;
using System.Collections.Generic;
using UnityEngine;

public class QueueGuiItem : MonoBehaviour
{
	public const int MinimalNumberOfTurn = 0;

	/// <summary>
	/// FormatNumberOfTurns uses the same bound of 1000 as a literal, and any count above it shows
	/// as infinite.
	/// </summary>
	public const int MaximalNumberOfTurn = 1000;

	public AgeTransform AgeTransform;

	public AgePrimitiveImage ItemImage;

	public AgePrimitiveLabel ItemName;

	public AgePrimitiveLabel TurnValue;

	public AgeTransform ConstructionGauge;

	public AgeControlButton CancelButton;

	public AgeTransform BuyoutIcon;

	public AgeControlButton BuyoutButton;

	/// <summary>
	/// Queue position passed in by RefreshContent; it is only stored here.
	/// </summary>
	public int Rank;

	public GameEntityGUID ConstructionGUID;

	/// <summary>
	/// Receives the truncated name from AgeUtils.TruncateString before it is copied into ItemName.
	/// </summary>
	private string truncatedText = string.Empty;

	/// <summary>
	/// Finds the cost resource that takes longest to gather and returns its turn count, together
	/// with that resource's accumulated stock and total cost. It returns -1 turns when the city has
	/// no empire. It returns int.MaxValue when prerequisites fail, when a resource has no positive
	/// net income, or when an on-completion cost cannot be paid. previousConstructionSurplus may be
	/// null; when it is given, it carries leftover stock per resource from one queue entry to the
	/// next and is changed in place.
	/// </summary>
	public static void GetConstructionTurnInfos(City city, Construction construction, List<ConstructionResourceStock> previousConstructionSurplus, out int worstNumberOfTurn, out float worstStock, out float worstCost, out bool checkPrerequisistes)
	{
		worstNumberOfTurn = -1;
		worstStock = -1f;
		worstCost = -1f;
		if (city.Empire == null)
		{
			checkPrerequisistes = false;
		}
		else
		{
			checkPrerequisistes = DepartmentOfTheTreasury.CheckConstructiblePrerequisites(city, construction.ConstructibleElement, new string[0]);
			if (!checkPrerequisistes)
			{
				worstNumberOfTurn = int.MaxValue;
			}
			else if (construction.ConstructibleElement.Costs != null)
			{
				DepartmentOfTheTreasury agency = city.Empire.GetAgency<DepartmentOfTheTreasury>();
				for (int i = 0; i < construction.ConstructibleElement.Costs.Length; i++)
				{
					if (construction.ConstructibleElement.Costs[i].Instant || construction.ConstructibleElement.Costs[i].InstantOnCompletion)
					{
						continue;
					}
					IConstructionCost constructionCost = construction.ConstructibleElement.Costs[i];
					// Costs of the same resource are summed at their first occurrence, so a later
					// duplicate is skipped here; for example, two costs of one resource at indices
					// 0 and 2 are handled once, at index 0.
					if (i > 0)
					{
						bool isDuplicate = false;
						for (int previousIndex = i - 1; previousIndex >= 0; previousIndex--)
						{
							if (!construction.ConstructibleElement.Costs[previousIndex].Instant && !construction.ConstructibleElement.Costs[previousIndex].InstantOnCompletion && construction.ConstructibleElement.Costs[previousIndex].ResourceName == constructionCost.ResourceName)
							{
								isDuplicate = true;
								break;
							}
						}
						if (isDuplicate)
						{
							continue;
						}
					}
					float totalCost = DepartmentOfTheTreasury.GetProductionCostWithBonus(city.SimulationObject, construction.ConstructibleElement, constructionCost);
					float totalStock = construction.CurrentConstructionStock[i].Stock;
					for (int j = i + 1; j < construction.ConstructibleElement.Costs.Length; j++)
					{
						if (!construction.ConstructibleElement.Costs[j].Instant && !construction.ConstructibleElement.Costs[j].InstantOnCompletion && construction.ConstructibleElement.Costs[j].ResourceName == constructionCost.ResourceName)
						{
							totalCost += DepartmentOfTheTreasury.GetProductionCostWithBonus(city.SimulationObject, construction.ConstructibleElement, construction.ConstructibleElement.Costs[j]);
							totalStock += construction.CurrentConstructionStock[j].Stock;
						}
					}
					float resourceValue = 0f;
					ConstructionResourceStock constructionResourceStock = null;
					// A resource seen for the first time reads the city's current stock and gets a
					// new surplus entry; a resource already seen uses what the earlier entries
					// left in its entry instead.
					if (previousConstructionSurplus != null)
					{
						constructionResourceStock = previousConstructionSurplus.Find((ConstructionResourceStock match) => match.PropertyName == construction.ConstructibleElement.Costs[i].ResourceName);
						if (constructionResourceStock != null)
						{
							resourceValue = constructionResourceStock.Stock;
						}
						else
						{
							agency.TryGetResourceStockValue(city.SimulationObject, construction.ConstructibleElement.Costs[i].ResourceName, out resourceValue, false);
							constructionResourceStock = new ConstructionResourceStock(constructionCost.ResourceName);
							previousConstructionSurplus.Add(constructionResourceStock);
						}
					}
					int turnCount = 0;
					// Amount still missing after the construction's own stock and the available
					// stock; zero or less means the cost is already covered.
					float missingAmount = totalCost - totalStock - resourceValue;
					if (missingAmount <= 0f)
					{
						turnCount = 0;
						if (constructionResourceStock != null)
						{
							// missingAmount is zero or negative here, so its negation is the excess left
							// after this cost, which becomes the surplus entry's stock.
							constructionResourceStock.Stock = -missingAmount;
						}
					}
					else
					{
						float netIncome;
						agency.TryGetNetResourceValue(city.SimulationObject, construction.ConstructibleElement.Costs[i].ResourceName, out netIncome, false);
						// With no positive net income the missing amount is never gathered, so the
						// turn count becomes int.MaxValue and nothing is left over.
						if (netIncome <= 0f)
						{
							turnCount = int.MaxValue;
							if (constructionResourceStock != null)
							{
								constructionResourceStock.Stock = 0f;
							}
						}
						else
						{
							// Example: a missing amount of 25 with a net income of 10 per turn
							// gives CeilToInt(2.5) = 3 turns, and 3 × 10 − 25 = 5 is left over for
							// the next entry.
							turnCount = Mathf.CeilToInt(missingAmount / netIncome);
							if (constructionResourceStock != null)
							{
								float gatheredAmount = turnCount * netIncome;
								int leftover = (int)Math.Floor(gatheredAmount - missingAmount);
								constructionResourceStock.Stock = Mathf.Max(0, leftover);
							}
						}
					}
					// The strict comparison keeps the first resource on a tie; that resource's
					// stock and cost feed the progress gauge.
					if (worstNumberOfTurn < turnCount)
					{
						worstNumberOfTurn = turnCount;
						worstStock = totalStock;
						worstCost = totalCost;
					}
				}
				// This check runs only when every gathered cost is already covered. Each
				// InstantOnCompletion cost is passed as a negative transfer, and if the city
				// cannot pay it the entry counts as blocked (int.MaxValue).
				if (worstNumberOfTurn <= 0)
				{
					for (int k = 0; k < construction.ConstructibleElement.Costs.Length; k++)
					{
						IConstructionCost cost = construction.ConstructibleElement.Costs[k];
						if (cost.InstantOnCompletion)
						{
							float transferAmount = -DepartmentOfTheTreasury.GetProductionCostWithBonus(city.SimulationObject, construction.ConstructibleElement, cost);
							if (!agency.IsTransferOfResourcePossible(city, cost.ResourceName, ref transferAmount))
							{
								worstNumberOfTurn = int.MaxValue;
								break;
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Counts above 1000, including int.MaxValue, show the infinite symbol; zero or negative counts
	/// show a dash.
	/// </summary>
	public static string FormatNumberOfTurns(int numberOfTurn)
	{
		if (numberOfTurn > 1000)
		{
			return GuiFormater.Infinite.ToString();
		}
		if (numberOfTurn <= 0)
		{
			return "-";
		}
		return GuiFormater.FormatGui(numberOfTurn);
	}

	/// <summary>
	/// Must be called in queue order, because each entry reads and advances alreadyPassedTurns and
	/// shares previousConstructionSurplus with the other rows.
	/// </summary>
	public void RefreshContent(City city, Construction construction, List<ConstructionResourceStock> previousConstructionSurplus, ref int alreadyPassedTurns, int rank, IGuiService guiService, GameObject client)
	{
		this.ConstructionGUID = construction.GUID;
		UnitDesign unitDesign = construction.ConstructibleElement as UnitDesign;
		// Unit designs take their own truncated title and the icon of their body definition; other
		// constructibles take both from the GUI element named after them.
		if (unitDesign != null)
		{
			this.ItemName.Text = GuiUnitDesign.GetTruncatedTitle(unitDesign, this.ItemName);
			this.ItemImage.Image = null;
			GuiElement guiElement;
			Texture2D image;
			if (guiService.GuiPanelHelper.TryGetGuiElement(unitDesign.UnitBodyDefinitionReference, out guiElement) && guiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out image))
			{
				this.ItemImage.Image = image;
			}
		}
		else
		{
			this.ItemName.Text = string.Empty;
			this.ItemImage.Image = null;
			GuiElement guiElement;
			if (guiService.GuiPanelHelper.TryGetGuiElement(construction.ConstructibleElement.Name, out guiElement))
			{
				AgeUtils.TruncateString(AgeLocalizer.Instance.LocalizeString(guiElement.Title), this.ItemName, out this.truncatedText, '.');
				this.ItemName.Text = this.truncatedText;
				Texture2D image;
				if (guiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out image))
				{
					this.ItemImage.Image = image;
				}
			}
		}
		this.Rank = rank;
		int worstNumberOfTurn;
		bool checkPrerequisites;
		// Runs before RefreshBuyout because it adds this entry's turns to alreadyPassedTurns,
		// which the buyout check then reads.
		this.RefreshRemainingTurnContent(city, construction, previousConstructionSurplus, ref alreadyPassedTurns, out worstNumberOfTurn, out checkPrerequisites);
		this.RefreshBuyout(city, construction, alreadyPassedTurns, guiService, worstNumberOfTurn, checkPrerequisites);
		// Clicks call these named methods on client, with the construction as the data object.
		this.CancelButton.OnActivateMethod = "OnCancelQueueItem";
		this.CancelButton.OnActivateObject = client;
		this.CancelButton.OnActivateDataObject = construction;
		this.BuyoutButton.OnActivateMethod = "OnBuyoutQueueItem";
		this.BuyoutButton.OnActivateObject = client;
		this.BuyoutButton.OnActivateDataObject = construction;
		if (this.AgeTransform.AgeTooltip != null)
		{
			this.AgeTransform.AgeTooltip.Anchor = client.GetComponent<AgeTransform>();
			this.AgeTransform.AgeTooltip.Class = construction.ConstructibleElement.TooltipClass;
			this.AgeTransform.AgeTooltip.Content = construction.ConstructibleElement.Name;
			this.AgeTransform.AgeTooltip.ClientData = new ConstructibleTooltipData(city.Empire, city, construction);
		}
	}

	/// <summary>
	/// Drops the references to client, construction and tooltip data so the destroyed row holds
	/// none of them.
	/// </summary>
	protected virtual void OnDestroy()
	{
		this.CancelButton.OnActivateObject = null;
		this.CancelButton.OnActivateDataObject = null;
		this.BuyoutButton.OnActivateObject = null;
		this.BuyoutButton.OnActivateDataObject = null;
		if (this.AgeTransform.AgeTooltip != null)
		{
			this.AgeTransform.AgeTooltip.ClientData = null;
		}
	}

	private void RefreshRemainingTurnContent(City city, Construction construction, List<ConstructionResourceStock> previousConstructionSurplus, ref int alreadyPassedTurns, out int worstNumberOfTurn, out bool checkPrerequisites)
	{
		worstNumberOfTurn = -1;
		checkPrerequisites = false;
		float worstStock = -1f;
		float worstCost = -1f;
		QueueGuiItem.GetConstructionTurnInfos(city, construction, previousConstructionSurplus, out worstNumberOfTurn, out worstStock, out worstCost, out checkPrerequisites);
		// Blocked (int.MaxValue) and unknown (-1) counts are not added, so they do not push back
		// the entries after them.
		if (worstNumberOfTurn >= 0 && worstNumberOfTurn != int.MaxValue)
		{
			alreadyPassedTurns += worstNumberOfTurn;
		}
		if (worstNumberOfTurn == int.MaxValue)
		{
			this.TurnValue.Text = QueueGuiItem.FormatNumberOfTurns(worstNumberOfTurn);
		}
		else
		{
			// The shown value is the cumulative total, never less than 1: entries taking 3 and
			// then 2 turns show 3 and 5, and an entry that is already covered shows 1.
			int numberOfTurn = Mathf.Max(1, alreadyPassedTurns);
			this.TurnValue.Text = QueueGuiItem.FormatNumberOfTurns(numberOfTurn);
		}
		// Rows whose prerequisites are unmet are drawn at two-thirds opacity.
		this.AgeTransform.Alpha = ((!checkPrerequisites) ? 0.666f : 1f);
		// A zero cost is replaced by 1 to avoid dividing by zero; when no cost was evaluated, both
		// values stay -1 and the ratio is 1.
		if (worstCost == 0f)
		{
			worstCost = 1f;
		}
		float progressRatio = worstStock / worstCost;
		// A ratio of zero hides the gauge; otherwise the gauge fills to the stock-to-cost
		// percentage, so a stock of 30 against a cost of 120 gives 25.
		if (progressRatio == 0f)
		{
			this.ConstructionGauge.Alpha = 0f;
		}
		else
		{
			this.ConstructionGauge.Alpha = 1f;
			this.ConstructionGauge.PercentRight = 100f * progressRatio;
		}
	}

	/// <summary>
	/// Sets the buyout button's state and tooltip from the running turn total, not from this
	/// entry's own count.
	/// </summary>
	private void RefreshBuyout(City city, Construction construction, int alreadyPassedTurns, IGuiService guiService, int worstNumberOfTurn, bool checkPrerequisites)
	{
		// Constructibles tagged as not buyable are always disabled and dimmed.
		if (construction.ConstructibleElement.Tags.Contains(ConstructibleElement.TagNoBuyout))
		{
			this.BuyoutButton.AgeTransform.Enable = false;
			this.BuyoutIcon.Alpha = 0.5f;
			this.BuyoutButton.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%CityQueueNoBuyout");
		}
		else
		{
			// Starts from the prerequisite result; the branches below can override it.
			this.BuyoutButton.AgeTransform.Enable = checkPrerequisites;
			if (worstNumberOfTurn == int.MaxValue)
			{
				this.BuyoutButton.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%CityQueueBuyoutPrerequisistes");
			}
			else if (alreadyPassedTurns > 1)
			{
				DepartmentOfTheTreasury agency = city.Empire.GetAgency<DepartmentOfTheTreasury>();
				// The cost is negated for the transfer check, which treats it as money leaving the
				// empire, and negated back for display.
				float transferAmount = -DepartmentOfTheTreasury.GetBuyoutCostWithBonus(city, construction);
				string costText = GuiFormater.FormatInstantCost(city.Empire, -transferAmount, SimulationProperties.EmpireMoney, true, 0);
				if (!agency.IsTransferOfResourcePossible(city.Empire, DepartmentOfTheTreasury.Resources.EmpireMoney, ref transferAmount))
				{
					this.BuyoutButton.AgeTransform.Enable = false;
					this.BuyoutIcon.Alpha = 0.5f;
					this.BuyoutButton.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%CityQueueBuyoutUnavailableFormat").Replace("$Cost", costText);
				}
				else
				{
					this.BuyoutButton.AgeTransform.Enable = true;
					this.BuyoutIcon.Alpha = 1f;
					this.BuyoutButton.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%CityQueueBuyoutAvailableFormat").Replace("$Cost", costText);
				}
			}
			else
			{
				this.BuyoutButton.AgeTransform.Enable = false;
				this.BuyoutIcon.Alpha = 0.5f;
				this.BuyoutButton.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%CityQueueBuyoutNextTurnDescription");
			}
		}
	}
}
