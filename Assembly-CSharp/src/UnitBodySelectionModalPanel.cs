/*
 * Modal dialog that lists the unit bodies the active player's empire can use and reports the
 * chosen one back to the caller. OnShow takes an optional client GameObject and an optional
 * preselected body, binds to the active empire's defense department and fills the table with every
 * available body not tagged "Hidden". Toggling a row makes it the only checked row and the current
 * body, and enables the select button. Selecting hides the panel and sends
 * "ValidateUnitBodyChoice" with that body to the client. The row refresh delegate exists only
 * between game load and game unload.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public class UnitBodySelectionModalPanel : GuiModalPanel
{
    private GameObject selectionValidatedClient;

    private DepartmentOfDefense departmentOfDefense;

    public AgeTransform UnitBodiesTable;

    public AgeTransform SelectButton;

    public AgeTransform CancelButton;

    public Transform UnitBodyItemPrefab;

    private AgeTransform.RefreshTableItem<UnitBodyDefinition> unitBodyItemRefreshDelegate;

    public Empire Empire
    {
        get;
        private set;
    }

    public UnitBodyDefinition CurrentUnitBody
    {
        get;
        private set;
    }

    public void Bind(Empire empire)
    {
        this.Unbind();
        this.Empire = empire;
        this.departmentOfDefense = this.Empire.GetAgency<DepartmentOfDefense>();
    }

    public override void RefreshContent()
    {
        base.RefreshContent();
        // Bodies tagged "Hidden" are filtered out; for example, five available bodies with one
        // hidden give four rows. ReserveChildren sizes the table to that count before each row is
        // filled through the cached delegate.
        ReadOnlyCollection<UnitBodyDefinition> availableUnitBodyDefinitions = this.departmentOfDefense.AvailableUnitBodyDefinitions;
        List<UnitBodyDefinition> shownUnitBodies = new List<UnitBodyDefinition>();
        for (int i = 0; i < availableUnitBodyDefinitions.Count; i++)
        {
            if (!availableUnitBodyDefinitions[i].Tags.Contains("Hidden"))
            {
                shownUnitBodies.Add(availableUnitBodyDefinitions[i]);
            }
        }
        this.UnitBodiesTable.ReserveChildren(shownUnitBodies.Count, this.UnitBodyItemPrefab, "Item");
        this.UnitBodiesTable.RefreshChildrenIList<UnitBodyDefinition>(shownUnitBodies, this.unitBodyItemRefreshDelegate, true, false);
    }

    public void Unbind()
    {
        if (this.Empire != null)
        {
            this.departmentOfDefense = null;
            this.Empire = null;
        }
    }

    protected override IEnumerator OnHide(bool instant)
    {
        this.Unbind();
        yield return base.OnHide(instant);
        yield break;
    }

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
        // Created once per loaded game and cached, so every table refresh reuses the same
        // delegate.
        this.unitBodyItemRefreshDelegate = new AgeTransform.RefreshTableItem<UnitBodyDefinition>(this.UnitBodyItemRefresh);
        yield break;
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        // parameters[0] is the object notified when a body is selected; if it is absent, the
        // previous client is kept, and if it is not a GameObject, the client becomes null.
        if (parameters.Length > 0)
        {
            this.selectionValidatedClient = (parameters[0] as GameObject);
        }
        IGameService gameService = Services.GetService<IGameService>();
        IPlayerControllerRepositoryService playerControllerRepository = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
        // The selection is cleared and the select button disabled before the table is rebuilt, so
        // nothing can be confirmed until a row is toggled or preselected.
        this.CurrentUnitBody = null;
        this.SelectButton.Enable = false;
        this.Bind(playerControllerRepository.ActivePlayerController.Empire as Empire);
        this.RefreshContent();
        // A UnitBodyDefinition in parameters[1] is preselected only after RefreshContent has built
        // the rows it searches; any other value is ignored.
        if (parameters.Length > 1)
        {
            UnitBodyDefinition unitBodyDefinition = parameters[1] as UnitBodyDefinition;
            if (unitBodyDefinition != null)
            {
                this.SelectUnitBody(unitBodyDefinition);
            }
        }
        yield break;
    }

    protected override void OnUnloadGame(IGame game)
    {
        this.unitBodyItemRefreshDelegate = null;
        this.UnitBodiesTable.DestroyAllChildren();
        base.OnUnloadGame(game);
    }

    private void OnDoubleClickCB(GameObject obj)
    {
        this.OnSelectCB(obj);
    }

    private void OnSelectCB(GameObject obj)
    {
        // Hiding unbinds the empire first, then CurrentUnitBody is delivered to the client through
        // Unity's SendMessage.
        this.Hide(true);
        this.selectionValidatedClient.SendMessage("ValidateUnitBodyChoice", this.CurrentUnitBody);
    }

    /// <summary>
    /// Works like a radio group: the row whose toggle belongs to obj is checked and becomes
    /// CurrentUnitBody, and every other row is unchecked.
    /// </summary>
    private void OnUnitBodyToggle(GameObject obj)
    {
        this.SelectButton.Enable = true;
        for (int i = 0; i < this.UnitBodiesTable.GetChildren().Count; i++)
        {
            UnitGuiItem unitGuiItem = this.UnitBodiesTable.GetChildren()[i].GetComponent<UnitGuiItem>();
            if (unitGuiItem.UnitToggle == obj.GetComponent<AgeControlToggle>())
            {
                unitGuiItem.UnitToggle.State = true;
                this.CurrentUnitBody = unitGuiItem.UnitBody;
            }
            else
            {
                unitGuiItem.UnitToggle.State = false;
            }
        }
    }

    private void OnCancelCB(GameObject obj)
    {
        this.Hide(false);
    }

    /// <summary>
    /// Matches rows by reference to the definition and skips children that have no UnitGuiItem; a
    /// match goes through the same toggle path as a click.
    /// </summary>
    private void SelectUnitBody(UnitBodyDefinition unitBody)
    {
        for (int i = 0; i < this.UnitBodiesTable.GetChildren().Count; i++)
        {
            UnitGuiItem unitGuiItem = this.UnitBodiesTable.GetChildren()[i].GetComponent<UnitGuiItem>();
            if (!(unitGuiItem == null) && unitGuiItem.UnitBody == unitBody)
            {
                this.OnUnitBodyToggle(unitGuiItem.UnitToggle.gameObject);
            }
        }
    }

    private void UnitBodyItemRefresh(AgeTransform tableitem, UnitBodyDefinition design, int index)
    {
        UnitGuiItem unitGuiItem = tableitem.GetComponent<UnitGuiItem>();
        // Each row is filled from the bound empire and its body definition, with this panel's
        // GameObject handed to the item.
        unitGuiItem.RefreshContent(this.Empire, design, base.gameObject, null);
    }
}
