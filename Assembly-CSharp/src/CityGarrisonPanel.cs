/*
 * Lists the units stationed in a city, titles the list with the unit count and the slot limit, and
 * lets the owning player turn the selected units into a new army. CanCreateAndExplain decides
 * whether the create button is enabled and sets its tooltip. OnCreateCB collects the selected unit
 * GUIDs, picks the nearest valid district as the spawn point and posts an
 * OrderTransferGarrisonToNewArmy. When that order is processed, OnCreateResponse looks up the new
 * army and, one frame later, selects it and centres the view on it. Both services are fetched in
 * OnLoadGame and cleared in OnUnloadGame, so creating an army requires a loaded game.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CityGarrisonPanel : UnitListPanel
{
    public AgeTransform CreateButton;

    private IWorldPositionningService worldPositionningService;
    private IPlayerControllerRepositoryService playerControllerRepositoryService;

    public City City { get; private set; }

    /// <summary>
    /// IsOtherEmpire is read only after base.Bind has received the city; the create button is
    /// hidden when it is true.
    /// </summary>
    public void Bind(City city)
    {
        base.Bind(city);
        this.City = city;
        this.CreateButton.Visible = !this.IsOtherEmpire;
    }

    public override void RefreshContent()
    {
        base.RefreshContent();

        // For the player's own city outside an encounter, every refresh selects all units, which
        // replaces any partial selection.
        if (!this.IsOtherEmpire && !this.Garrison.IsInEncounter)
        {
            this.SelectAll();
        }

        int numberOfUnits = this.City.StandardUnits.Count;
        int maxUnits = this.City.MaximumUnitSlot;
        // Counts of 0 and 1 use the single format. For example, 3 units with 4 slots use the
        // plural format with $Number 3 and $Max 4.
        if (numberOfUnits > 1)
        {
            this.Title.Text = AgeLocalizer.Instance.LocalizeString("%GarrisonUnitsFormatPlural").Replace("$Number", numberOfUnits.ToString()).Replace("$Max", maxUnits.ToString());
        }
        else
        {
            this.Title.Text = AgeLocalizer.Instance.LocalizeString("%GarrisonUnitsFormatSingle").Replace("$Number", numberOfUnits.ToString()).Replace("$Max", maxUnits.ToString());
        }
    }

    public override void Unbind()
    {
        base.Unbind();
        if (this.City != null)
        {
            this.City = null;
        }
    }

    /// <summary>
    /// Any non-null unit passes this check.
    /// </summary>
    protected override bool CheckLeaderAbility(Unit unit)
    {
        return unit != null;
    }

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();

        this.worldPositionningService = this.Game.Services.GetService<IWorldPositionningService>();
        this.playerControllerRepositoryService = this.Game.Services.GetService<IPlayerControllerRepositoryService>();
    }

    protected override void OnUnloadGame(IGame game)
    {
        this.worldPositionningService = null;
        this.playerControllerRepositoryService = null;
        base.OnUnloadGame(game);
    }

    protected override void RefreshButtons()
    {
        base.RefreshButtons();

        if (this.CreateButton != null)
        {
            this.CreateButton.Enable = this.CanCreateAndExplain();
        }
    }

    /// <summary>
    /// The base response handling runs first. An army is selected only when the order was
    /// processed, is a garrison-to-army transfer, carries a valid army GUID and resolves to an
    /// Army.
    /// </summary>
    protected void OnCreateResponse(object sender, TicketRaisedEventArgs args)
    {
        this.OnOrderResponse(sender, args);
        if (args.Result == PostOrderResponse.Processed)
        {
            var order = args.Order as OrderTransferGarrisonToNewArmy;
            if (order != null)
            {
                if (order.ArmyGuid.IsValid)
                {
                    var gameEntityRepository = this.Game.Services.GetService<IGameEntityRepositoryService>();
                    IGameEntity gameEntity;
                    if (gameEntityRepository != null && gameEntityRepository.TryGetValue(order.ArmyGuid, out gameEntity))
                    {
                        var army = gameEntity as Army;
                        if (army != null)
                        {
                            // The coroutine is started by its name, so renaming DeferredCreateArmy
                            // breaks this call.
                            this.StartCoroutine("DeferredCreateArmy", army);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Checks run in order: another empire, then an encounter, then an empty selection. The first
    /// one that matches sets the tooltip key and the result.
    /// </summary>
    private bool CanCreateAndExplain()
    {
        if (this.IsOtherEmpire)
        {
            this.CreateButton.AgeTooltip.Content = "%CreateTabEnemyUnitsDescription";
            return false;
        }

        if (this.Garrison.IsInEncounter)
        {
            this.CreateButton.AgeTooltip.Content = "%CityLockedInBattleDescription";
            return false;
        }

        if (this.selectedUnits.Count > 0)
        {
            this.CreateButton.AgeTooltip.Content = "%CreateTabOKDescription";
            return true;
        }
        else
        {
            this.CreateButton.AgeTooltip.Content = "%ArmyEmptySelectionDescription";
            return false;
        }
    }

    private void OnCreateCB(GameObject obj)
    {
        // Copies the GUIDs before UnselectAll clears selectedUnits further down.
        GameEntityGUID[] unitsGUIDs = new GameEntityGUID[this.selectedUnits.Count];
        for (int i = 0; i < this.selectedUnits.Count; i++)
        {
            unitsGUIDs[i] = this.selectedUnits[i].GUID;
        }

        List<WorldPosition> possibleLocation = new List<WorldPosition>();
        for (int i = 0; i < this.City.Districts.Count; i++)
        {
            District district = this.City.Districts[i];
            // While the city is besieged, exploitation districts are never used as spawn points.
            if (this.City.BesiegingEmpire != null && district.Type == DistrictType.Exploitation)
            {
                continue;
            }

            if (DepartmentOfDefense.CheckWhetherTargetPositionIsValidForUseAsArmySpawnLocation(district.WorldPosition, PathfindingMovementCapacity.Ground))
            {
                possibleLocation.Add(district.WorldPosition);
            }
        }

        if (possibleLocation.Count == 0)
        {
            QuickWarningPanel.Show("%NoPositionAvailableToCreateNewArmy");
            return;
        }

        // Sorts candidates by distance from the city's own position, nearest first, and spawns at
        // index 0. For example, districts at distances 2, 1 and 3 give the one at distance 1.
        possibleLocation.Sort((left, right) => this.worldPositionningService.GetDistance(this.City.WorldPosition, left).CompareTo(this.worldPositionningService.GetDistance(this.City.WorldPosition, right)));
        OrderTransferGarrisonToNewArmy orderTransferGarrisonToNewArmy = new OrderTransferGarrisonToNewArmy(this.City.Empire.Index, this.City.GUID, unitsGUIDs, possibleLocation[0], StaticString.Empty, false);
        Ticket ticket;
        this.playerControllerRepositoryService.ActivePlayerController.PostOrder(orderTransferGarrisonToNewArmy, out ticket, this.OnCreateResponse);

        // The panel is disabled right after the order is posted, and the selection is cleared.
        this.AgeTransform.Enable = false;
    
        this.UnselectAll();
    }

    /// <summary>
    /// Waits one frame before selecting and centring on the new army.
    /// </summary>
    private IEnumerator DeferredCreateArmy(Army army)
    {
        yield return null;

        if (army != null)
        {
            var viewService = Services.GetService<IViewService>();
            if (viewService != null)
            {
                viewService.SelectAndCenter(army, true);
            }
        }
    }
}
