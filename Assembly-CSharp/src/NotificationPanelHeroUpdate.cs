/*
 * Notification panel shared by the hero notifications (available, injured, recovered, level up).
 * On show it sets the header, fills the description from the notification's localized long
 * description, and binds the hero card to the unit that the notification's hero GUID resolves to.
 * A GUID that no longer resolves to a Unit leaves the card unbound. On hide the card is unbound.
 */
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;

public class NotificationPanelHeroUpdate : NotificationPanelBase
{
	public AgeControlScrollView DescriptionSW;

	public AgePrimitiveLabel Description;

	public HeroCard HeroCard;

	private IGameEntityRepositoryService gameEntityRepositoryService;

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		this.gameEntityRepositoryService = base.Game.Services.GetService<IGameEntityRepositoryService>();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		if (this.guiNotification != null && this.notificationItem != null)
		{
			this.SetHeader();
			GuiNotificationHeroBase guiNotificationHero = this.guiNotification as GuiNotificationHeroBase;
			if (guiNotificationHero != null)
			{
				string baseFormat = AgeLocalizer.Instance.LocalizeString("%" + guiNotificationHero.GetGuiElementName() + "LongDescription");
				this.Description.Text = guiNotificationHero.FormatDescription(baseFormat, base.GuiService);
				this.DescriptionSW.ResetUp();
				Unit hero;
				if (this.gameEntityRepositoryService.TryGetValue<Unit>(guiNotificationHero.HeroGuid, out hero))
				{
					this.HeroCard.Bind(hero, base.gameObject);
					this.HeroCard.RefreshContent();
				}
			}
		}
	}

	protected override IEnumerator OnHide(bool instant)
	{
		this.HeroCard.Unbind();
		yield return base.OnHide(instant);
	}

	protected override void OnUnloadGame(IGame game)
	{
		this.gameEntityRepositoryService = null;
		base.OnUnloadGame(game);
	}
}
