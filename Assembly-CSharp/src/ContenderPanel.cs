/*
 * Shows one side of a battle encounter: a hero card or a no-hero label, the army title, the
 * faction icon and a list of battle units. BindContenders stores the contender list and treats its
 * first entry as the main contender. It looks for a unit ranked "UnitRankHero" in that contender's
 * last snapshot and pairs it with the same rank from the first snapshot. RefreshContent reads the
 * main contender's garrison and empire, so it needs a prior BindContenders call; UnbindContenders
 * clears the list again. The unit list is loaded and unloaded together with this panel.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ContenderPanel : GuiPanel
{
    public Transform UnitPrefab;

    public AgePrimitiveLabel ArmyTitle;

    public AgePrimitiveImage FactionIconBackground;

    public AgePrimitiveImage FactionIcon;

    public HeroCard HeroCard;

    public BattleUnitsListPanel BattleUnitsListPanel;

    public AgeTransform NoHeroLabel;

    private GuiHero guiHero;

    private List<Contender> Contenders
    {
        get;
        set;
    }

    /// <summary>
    /// The first entry of Contenders; this throws on a null or empty list, so it is only usable
    /// after BindContenders with at least one contender.
    /// </summary>
    private Contender MainContender
    {
        get
        {
            return this.Contenders[0];
        }
    }

    public void BindContenders(List<Contender> contenders)
    {
        this.Contenders = contenders;
        // The last snapshot supplies the hero that is shown and the first one is handed to GuiHero
        // as the growth snapshot; with a single snapshot both are the same object, and an empty
        // snapshot list throws here.
        ContenderSnapShot contenderSnapShot = this.MainContender.ContenderSnapShots[this.MainContender.ContenderSnapShots.Count - 1];
        ContenderSnapShot contenderSnapShot2 = this.MainContender.ContenderSnapShots[0];
        // Find returns null when no unit has this rank, which selects the no-hero branch below; if
        // several units match, only the first is used.
        UnitSnapShot unitSnapShot = contenderSnapShot.UnitSnapShots.Find((UnitSnapShot snapshot) => snapshot.RankName == "UnitRankHero");
        UnitSnapShot growthSnapshot = contenderSnapShot2.UnitSnapShots.Find((UnitSnapShot snapshot) => snapshot.RankName == "UnitRankHero");
        if (unitSnapShot != null)
        {
            if (unitSnapShot != null)
            {
                this.guiHero = new GuiHero(unitSnapShot, growthSnapshot);
                this.HeroCard.Bind(this.guiHero, null);
                this.HeroCard.AgeTransform.Visible = true;
                this.NoHeroLabel.Visible = false;
                // The tooltip class, content and client data are set together here, and the else
                // branch clears all three so no stale hero stays attached to the card.
                this.HeroCard.AgeTransform.AgeTooltip.Class = "Unit";
                this.HeroCard.AgeTransform.AgeTooltip.Content = this.guiHero.Title;
                this.HeroCard.AgeTransform.AgeTooltip.ClientData = this.guiHero;
            }
        }
        else
        {
            this.guiHero = null;
            this.HeroCard.AgeTransform.Visible = false;
            this.NoHeroLabel.Visible = true;
            this.HeroCard.AgeTransform.AgeTooltip.Class = string.Empty;
            this.HeroCard.AgeTransform.AgeTooltip.Content = string.Empty;
            this.HeroCard.AgeTransform.AgeTooltip.ClientData = null;
        }
        // Runs in both branches; all contenders are passed along with the hero snapshot, which may
        // be null.
        this.BattleUnitsListPanel.Bind(this.Contenders, unitSnapShot);
    }

    public void UnbindContenders()
    {
        this.BattleUnitsListPanel.Unbind();
        this.HeroCard.Unbind();
        this.guiHero = null;
        this.Contenders = null;
    }

    public override void RefreshContent()
    {
        // Without a garrison on the main contender, the refresh stops before the title, icons or
        // unit list are touched, and the previous content stays on screen.
        if (this.MainContender.Garrison == null)
        {
            return;
        }
        if (this.guiHero != null)
        {
            this.HeroCard.RefreshContent();
        }
        IPlayerControllerRepositoryService service = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
        // With no active player or empire, the title is the bare empire name; otherwise the empire
        // name fills the placeholder of either the "your army" or the "enemy army" localized
        // template, depending on ownership.
        if (service != null && service.ActivePlayerController != null && service.ActivePlayerController.Empire != null)
        {
            if (service.ActivePlayerController.Empire == this.MainContender.Empire)
            {
                this.ArmyTitle.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%NotificationEncounterYourArmyTitle"), this.MainContender.Empire.LocalizedName);
            }
            else
            {
                this.ArmyTitle.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%NotificationEncounterEnemyArmyTitle"), this.MainContender.Empire.LocalizedName);
            }
        }
        else
        {
            this.ArmyTitle.Text = this.MainContender.Empire.LocalizedName;
        }
        this.RefreshEmpireIcon();
        this.FactionIconBackground.TintColor = this.MainContender.Empire.Color;
        // The unit list is shown on refresh if it is hidden, so its content refresh always runs on
        // a visible list.
        if (!this.BattleUnitsListPanel.IsVisible)
        {
            this.BattleUnitsListPanel.Show(new object[0]);
        }
        this.BattleUnitsListPanel.RefreshContent();
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        this.BattleUnitsListPanel.Load();
        yield break;
    }

    protected override void OnUnload()
    {
        this.BattleUnitsListPanel.Unload();
        base.OnUnload();
    }

    private void RefreshEmpireIcon()
    {
        // Major empires get the large logo of their faction's affinity, and every other empire
        // gets the shared minor faction texture; if the affinity lookup fails, the current image
        // is left unchanged.
        if (this.MainContender.Empire is MajorEmpire)
        {
            GuiElement guiElement;
            Texture2D image;
            if (base.GuiService.GuiPanelHelper.TryGetGuiElement(this.MainContender.Empire.Faction.Affinity.Name, out guiElement) && base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.LogoLarge, out image))
            {
                this.FactionIcon.Image = image;
                return;
            }
        }
        else
        {
            this.FactionIcon.Image = AgeManager.Instance.FindDynamicTexture("MinorFactionLogoSmall", false);
        }
    }
}
