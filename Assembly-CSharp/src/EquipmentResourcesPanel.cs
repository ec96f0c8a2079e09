/*
 * Displays the active player's stock of empire money together with a list of strategic resources,
 * and keeps both current while the panel is visible. When a game loads, it waits for an active
 * player controller, restricts the enumerator to strategic resources and binds to that player's
 * empire. Binding subscribes to the treasury's resource change event, which refreshes the panel
 * only while it is shown. Unbinding runs on game unload and before any rebind, and releases both
 * the handler and the enumerator.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System;
using System.Collections;
using UnityEngine;

public class EquipmentResourcesPanel : GuiPanel
{
    private DepartmentOfTheTreasury departmentOfTheTreasury;

    public AgePrimitiveLabel DustValue;

    public ResourceEnumerator ResourceEnumerator;

    public PlayerController PlayerController
    {
        get;
        private set;
    }

    public Empire Empire
    {
        get;
        private set;
    }

    /// <summary>
    /// The setter moves the change handler from the old treasury to the new one, so at most one
    /// treasury is subscribed at a time, and assigning null detaches it.
    /// </summary>
    private DepartmentOfTheTreasury DepartmentOfTheTreasury
    {
        get
        {
            return this.departmentOfTheTreasury;
        }
        set
        {
            if (this.departmentOfTheTreasury != null)
            {
                this.departmentOfTheTreasury.ResourcePropertyChange -= this.DepartmentOfTheTreasury_ResourcePropertyChange;
            }
            this.departmentOfTheTreasury = value;
            if (this.departmentOfTheTreasury != null)
            {
                this.departmentOfTheTreasury.ResourcePropertyChange += this.DepartmentOfTheTreasury_ResourcePropertyChange;
            }
        }
    }

    /// <summary>
    /// Rebinding unbinds the previous empire first, so its treasury handler is removed before the
    /// new one is attached.
    /// </summary>
    public void Bind(Empire empire)
    {
        if (this.Empire != null)
        {
            this.Unbind();
        }
        this.Empire = empire;
        this.DepartmentOfTheTreasury = this.Empire.GetAgency<DepartmentOfTheTreasury>();
        this.ResourceEnumerator.Bind(this.Empire);
    }

    public void Unbind()
    {
        if (this.Empire != null)
        {
            this.ResourceEnumerator.Unbind();
            this.DepartmentOfTheTreasury = null;
            this.Empire = null;
        }
    }

    public override void RefreshContent()
    {
        // The treasury is fetched again here rather than taken from the stored field; if the
        // empire has none, the money shown stays at 0.
        DepartmentOfTheTreasury agency = this.Empire.GetAgency<DepartmentOfTheTreasury>();
        float moneyStock = 0f;
        if (agency != null)
        {
            agency.TryGetResourceStockValue(this.Empire.SimulationObject, global::DepartmentOfTheTreasury.Resources.EmpireMoney, out moneyStock, false);
        }
        this.DustValue.Text = GuiFormater.FormatStock(moneyStock, global::DepartmentOfTheTreasury.Resources.EmpireMoney, 1);
        this.ResourceEnumerator.RefreshContent();
        base.RefreshContent();
    }

    protected override IEnumerator OnHide(bool instant)
    {
        this.ResourceEnumerator.Hide(false);
        yield return base.OnHide(instant);
        yield break;
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        this.ResourceEnumerator.Load();
        // The enumerator is hidden right after loading so that OnShow can show it together with
        // the panel.
        if (this.ResourceEnumerator.IsVisible)
        {
            this.ResourceEnumerator.Hide(true);
        }
        yield break;
    }

    protected override void OnUnload()
    {
        this.ResourceEnumerator.Unload();
        base.OnUnload();
    }

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
        IGameService gameService = Services.GetService<IGameService>();
        IPlayerControllerRepositoryService playerControllerRepository = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
        // Yields on each pass until the repository has an active controller, because binding needs
        // that controller's empire.
        while (playerControllerRepository.ActivePlayerController == null)
        {
            yield return null;
        }
        this.PlayerController = playerControllerRepository.ActivePlayerController;
        this.ResourceEnumerator.ResourceType = ResourceDefinition.Type.Strategic;
        this.Bind((Empire)this.PlayerController.Empire);
        yield break;
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        // The child list is shown before the content refresh, so both the money text and the list
        // are filled when the panel appears.
        this.ResourceEnumerator.Show(new object[0]);
        this.RefreshContent();
        yield break;
    }

    protected override void OnUnloadGame(IGame game)
    {
        this.Unbind();
        if (this.PlayerController != null)
        {
            this.PlayerController = null;
        }
        base.OnUnloadGame(game);
    }

    /// <summary>
    /// The money text and the strategic list are both refreshed here through RefreshContent.
    /// </summary>
    private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
    {
        // Treasury events that arrive while the panel is hidden are ignored; OnShow refreshes the
        // content when the panel reappears.
        if (base.IsVisible)
        {
            this.RefreshContent();
        }
    }
}
