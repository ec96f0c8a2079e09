using System;
using System.Collections.Generic;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// The order processors that the agencies of the order's empire declare on their class; the game client and server
/// look there for an order that they do not process themselves. An order that names its empires in its own fields (the
/// diplomatic orders) keeps the first empire's index, and the processors of that empire's agency read those fields.
/// </summary>
public class AgencyOrderProcessors
{
	private readonly Dictionary<Agency, Dictionary<Type, OrderProcessorInfo>> orderProcessorInfoByAgency = new Dictionary<Agency, Dictionary<Type, OrderProcessorInfo>>();

	public bool TryGetValue(Game game, Order order, out OrderProcessorInfo orderProcessorInfo)
	{
		orderProcessorInfo = null;
		if (game == null || order.EmpireIndex < 0 || order.EmpireIndex >= game.Empires.Length)
		{
			return false;
		}
		foreach (Agency agency in game.Empires[order.EmpireIndex].Agencies)
		{
			Dictionary<Type, OrderProcessorInfo> agencyOrderProcessorInfoByType;
			if (!this.orderProcessorInfoByAgency.TryGetValue(agency, out agencyOrderProcessorInfoByType))
			{
				agencyOrderProcessorInfoByType = new Dictionary<Type, OrderProcessorInfo>();
				foreach (OrderProcessorAttribute customAttribute in agency.GetType().GetCustomAttributes(typeof(OrderProcessorAttribute), true))
				{
					OrderProcessorInfo agencyOrderProcessorInfo = new OrderProcessorInfo();
					agencyOrderProcessorInfo.Initialize(agency, customAttribute);
					agencyOrderProcessorInfoByType[customAttribute.OrderType] = agencyOrderProcessorInfo;
				}
				this.orderProcessorInfoByAgency.Add(agency, agencyOrderProcessorInfoByType);
			}
			if (agencyOrderProcessorInfoByType.TryGetValue(order.GetType(), out orderProcessorInfo))
			{
				return true;
			}
		}
		return false;
	}
}
