/*
 * Groups the vault items that share one BoosterDefinition into a single GUI entry. It exposes the
 * definition's category, its effects filtered for the active player's empire, and an icon, colour
 * and localized title read from the GUI element named after the definition. The count is the
 * number of vault items added. Items are handed out from the front of the list.
 */
#region

using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Endless.Fantasy;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

#endregion
public class GuiStackedBooster : ICategoryProvider, IDescriptorEffectProvider
{
    private List<VaultItem> vaultBoosters;

    /// <summary>
    /// A definition name containing "Food" or "Industry" uses ClassCity; every other name uses
    /// ClassEmpire. For example, a name containing "Industry" gets ClassCity.
    /// </summary>
    private StaticString defaultClass;

    /// <summary>
    /// Reused by GetDescriptors and cleared on every call.
    /// </summary>
    private List<SimulationDescriptor> descriptors;

    private GuiElement boosterGuiElement;

    private IGuiPanelHelper guiPanelHelper;

    public GuiStackedBooster(BoosterDefinition boosterDefinition)
    {
        this.guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;

        this.BoosterDefinition = boosterDefinition;
        this.vaultBoosters = new List<VaultItem>();

        // If the element is not found, boosterGuiElement stays null. IconColor then falls back to
        // white, because the as-cast yields null.
        if (this.guiPanelHelper.TryGetGuiElement(this.BoosterDefinition.Name, out this.boosterGuiElement) == false)
        {
        }

        string name = this.BoosterDefinition.Name.ToString();
        if (name.Contains("Food") || name.Contains("Industry"))
        {
            this.defaultClass = "ClassCity";
        }
        else
        {
            this.defaultClass = "ClassEmpire";
        }

        this.descriptors = new List<SimulationDescriptor>();
    }

    Cyrotor.StaticString ICategoryProvider.Category
    {
        get
        {
            var toto = (string)((ICategoryProvider)BoosterDefinition).Category;
            return ((ICategoryProvider)BoosterDefinition).Category;
        }
    }

    Cyrotor.StaticString ICategoryProvider.SubCategory
    {
        get
        {
            var toto = (string)((ICategoryProvider)BoosterDefinition).SubCategory;
            return ((ICategoryProvider)BoosterDefinition).SubCategory;
        }
    }

    StaticString IDescriptorEffectProvider.DefaultClass
    {
        get
        {
            return this.defaultClass;
        }
    }

    IEnumerable<SimulationDescriptor> IDescriptorEffectProvider.GetDescriptors()
    {
        IGameService gameService = Services.GetService<IGameService>();
        IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
        // Prerequisites are checked against the active local player's empire, not against the
        // owner of the vault items.
        Empire playerController = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;

        // The same list instance is cleared and returned on each call, so a list a caller kept
        // from an earlier call changes when GetDescriptors is called again.
        this.descriptors.Clear();

        for (int i = 0; i < this.BoosterDefinition.Effects.Length; i++)
        {
            BoosterEffect boosterEffect = this.BoosterDefinition.Effects[i];
            // An effect contributes all of its simulation descriptors only when its prerequisites
            // pass; otherwise it contributes none.
            if (Booster.CheckPrerequisites(boosterEffect, playerController))
            {
                this.descriptors.AddRange(boosterEffect.SimulationDescriptors);
            }
        }

        return this.descriptors;
    }

    #region Properties

    /// <summary>
    /// Engine data.
    /// </summary>
    public BoosterDefinition BoosterDefinition { get; private set; }

    /// <summary>
    /// Counts added vault items; nothing shown here removes them.
    /// </summary>
    public int Quantity { get { return this.vaultBoosters.Count; } }

    /// <summary>
    /// Icon texture according to the Gui Element Booster Definition name
    /// </summary>
    public Texture2D IconTexture
    {
        get
        {
            Texture2D boosterIcon;
            if (this.guiPanelHelper.TryGetTextureFromIcon(boosterGuiElement, GuiPanel.IconSize.Small, out boosterIcon))
            {
                return (Texture2D)boosterIcon;
            }

            return null;
        }
    }

    /// <summary>
    /// Icon color, defaulting to white if there is no icon color parameter
    /// (which is standard since icon colors are optional).
    /// </summary>
    public Color IconColor
    {
        get
        {
            ExtendedGuiElement extendedGuiElement = this.boosterGuiElement as ExtendedGuiElement;
            if (extendedGuiElement != null)
            {
                return (Color)extendedGuiElement.Color;
            }

            return Color.white;
        }
    }

    public string LocalizedName
    {
        get
        {
            if (this.boosterGuiElement == null)
            {
                return this.BoosterDefinition.Name.ToString();
            }

            return AgeLocalizer.Instance.LocalizeString(this.boosterGuiElement.Title);
        }
    }

    #endregion

    public void AddVaultBooster(VaultItem vaultBooster)
    {
        this.vaultBoosters.Add(vaultBooster);
    }

    public VaultItem GetFirstAvailableVaultBooster()
    {
        // Returns the earliest added item, or null when none have been added.
        if (this.vaultBoosters.Count > 0)
        {
            return this.vaultBoosters[0];
        }

        return null;
    }

    public List<GameEntityGUID> GetFirstAvailableVaultBoostersGuids(int quantity)
    {
        if (this.vaultBoosters.Count > 0)
        {
            // quantity must be between 0 and Quantity; List.GetRange throws for a larger or
            // negative count. The GUIDs are returned in the order the items were added.
            return this.vaultBoosters.GetRange(0, quantity).ConvertAll(vaultItem => vaultItem.GUID);
        }

        // With no items, the result is null rather than an empty list.
        return null;
    }
}
