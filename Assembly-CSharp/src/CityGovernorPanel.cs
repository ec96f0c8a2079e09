/*
 * Binds a leader panel to a garrison that is a city, shows the automation group only when the city
 * is not another empire's, and forwards bind, refresh and unbind to an optional AI drop list. A
 * chosen hero is sent as an assignment order through the active player controller.
 */
using UnityEngine;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;

public class CityGovernorPanel : LeaderBasePanel
{
	public AgeTransform AutomateGroup;

	public AIDropList AIDropList;

	public City City { get; private set; }

	public CityGovernorPanel()
	{}

	public override void Bind(IGarrison garrison)
	{
		base.Bind(garrison);
		// City becomes null when the garrison is not a City, and that null is still handed to the
		// drop list.
		this.City = garrison as City;
		AutomateGroup.Visible = !IsOtherEmpire;

		if (AIDropList != null)
		{
		    AIDropList.Bind(City, this.gameObject);
		}
	}

	public override void RefreshContent()
	{
		base.RefreshContent();

		if (this.AIDropList != null)
		{
			this.AIDropList.RefreshContent();
		}
	}

	public override void Unbind()
	{
		if (this.AIDropList != null)
		{
			this.AIDropList.Unbind();
		}

		if (this.City != null)
		{
			this.City = null;
		}

		base.Unbind();
	}

	/// <summary>
	/// Any non-null unit is accepted as a leader here.
	/// </summary>
	protected override bool CheckLeaderAbility(Unit unit)
	{
		return unit != null;
	}

	private void OnAIGovernorUpdated()
	{
		this.RefreshContent();
	}

	private void ValidateHeroChoice(Unit hero)
	{
		OrderChangeHeroAssignment order = new OrderChangeHeroAssignment(this.City.Empire.Index, hero.GUID, this.City.GUID);
		IPlayerControllerRepositoryService service = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
		service.ActivePlayerController.PostOrder(order);
	}
}
