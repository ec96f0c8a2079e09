/*
 * Shows one rival empire's ambassador in the diplomacy screen. RefreshContent sets the portrait,
 * tinted with the rival's color, looks up a contract the rival has proposed to this empire when
 * their relation is known, and fills a table with the relation's diplomatic abilities. The empires
 * and the found contract are kept in fields so the click callbacks can open negotiation with the
 * rival or raise a notification for the pending proposal.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

public class AmbassadorGuiSlot : MonoBehaviour
{
	public Transform DiplomaticAbilityPrefab;
	public AgeTransform AgeTransform;
	public AgePrimitiveImage NormalImage;
	public AgePrimitiveImage Shadow;
	public AgePrimitiveImage Circle;
	public AgePrimitiveImage InvertedImage;
    public AgeTransform ProposedContractImage;
    public AgeTransform DiplomaticAbilitiesTable;
	private Empire empire;
	private Empire otherEmpire;
	private DiplomaticContract existingContract;
	
	public void RefreshContent(Empire empire, Empire otherEmpire, DiplomaticRelation relation, float aspectRatio)
	{
		this.empire = empire;
		this.otherEmpire = otherEmpire;
		this.AgeTransform.UniformScale = aspectRatio;
		// The disk is tinted with the rival's color whatever the relation state.
		this.Circle.Image = AgeManager.Instance.FindDynamicTexture("Gui/DynamicBitmaps/Factions/ambassadorDiskLarge", false);
		this.Circle.TintColor = this.otherEmpire.Color;
		if (relation.State.Name != DiplomaticRelationState.Names.Unknown)
		{
			IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
			GuiElement guiElement;
			// The portrait is looked up by the faction's affinity name, then by the faction name;
			// if both fail no image is set here.
			if (!guiPanelHelper.TryGetGuiElement(this.otherEmpire.Faction.Affinity.Name, out guiElement))
			{
				guiPanelHelper.TryGetGuiElement(this.otherEmpire.Faction.Name, out guiElement);
			}
			Texture2D image;
			if (guiElement != null && guiPanelHelper.TryGetTextureFromIcon(guiElement, "AmbassadorLarge", out image))
			{
				this.NormalImage.Image = image;
				this.InvertedImage.Image = this.NormalImage.Image;
			}

            var gameService = Services.GetService<IGameService>();
			var game = gameService.Game as Game;
			var contractRepositoryService = game.Services.GetService<IDiplomaticContractRepositoryService>();

            // Takes the first contract proposed by the rival to this empire that is still in the
            // Proposed state; null when none exists, which hides the proposal marker.
            this.existingContract = contractRepositoryService
                .FindAll(contract => contract.EmpireWhichProposes == this.otherEmpire && contract.EmpireWhichReceives == this.empire
                    && contract.State == DiplomaticContractState.Proposed)
                .FirstOrDefault();
        }
        else
        {
            this.NormalImage.Image = AgeManager.Instance.FindDynamicTexture("Gui/DynamicBitmaps/Factions/ambassadorUnknownLarge", false);
            this.InvertedImage.Image = this.NormalImage.Image;
            this.existingContract = null;
        }

        this.ProposedContractImage.Visible = this.existingContract != null;

        ReadOnlyCollection<DiplomaticAbility> diplomaticAbilities = relation.DiplomaticAbilities;
		// Makes sure one child exists per ability before the table refreshes each child from its
		// ability.
		this.DiplomaticAbilitiesTable.ReserveChildren(diplomaticAbilities.Count, this.DiplomaticAbilityPrefab, "DiplomaticAbility");
		this.DiplomaticAbilitiesTable.RefreshChildrenIList<DiplomaticAbility>(diplomaticAbilities, new AgeTransform.RefreshTableItem<DiplomaticAbility>(this.RefreshDiplomaticAbility), true, false);
		if (diplomaticAbilities.Count > 0)
		{
			this.DiplomaticAbilitiesTable.Visible = true;
			// Table height is the count times the first row's height; with 3 abilities and 20-unit
			// rows it becomes 60.
			this.DiplomaticAbilitiesTable.Height = diplomaticAbilities.Count * this.DiplomaticAbilitiesTable.GetChildren()[0].Height;
		}
		else
		{
			this.DiplomaticAbilitiesTable.Visible = false;
		}
	}
	private void OnClickedCB(GameObject gameObject)
	{
		IGuiService service = Services.GetService<IGuiService>();
		// Closes the diplomacy screen before opening negotiation with the rival.
		service.Hide(typeof(GameDiplomacyScreen));
		service.GetGuiPanel<GameNegotiationScreen>().Show(new object[]
		{
			this.otherEmpire
		});
	}
	private void OnProposedContractClickedCB(GameObject gameObject)
	{
		if (this.existingContract == null)
		{
			return;
		}
		IGuiNotificationService service = Services.GetService<IGuiNotificationService>();
		// If a notification for this same contract's state change is already listed, nothing new
		// is raised.
		for (int i = 0; i < service.GuiNotifications.Count; i++)
		{
			GuiNotificationDiplomaticContractStateChange guiNotificationDiplomaticContractStateChange = service.GuiNotifications[i] as GuiNotificationDiplomaticContractStateChange;
			if (guiNotificationDiplomaticContractStateChange != null)
			{
				EventDiplomaticContractStateChange eventDiplomaticContractStateChange = guiNotificationDiplomaticContractStateChange.RaisedEvent as EventDiplomaticContractStateChange;
				if (eventDiplomaticContractStateChange != null && eventDiplomaticContractStateChange.DiplomaticContract == this.existingContract)
				{
					return;
				}
			}
		}
		IEventService eventService = Services.GetService<IEventService>();
		// Otherwise raises a state-change event for the contract in its Proposed state.
		eventService.Notify(new EventDiplomaticContractStateChange(this.existingContract, DiplomaticContractState.Proposed));
	}
	private void RefreshDiplomaticAbility(AgeTransform tableItem, DiplomaticAbility diplomaticAbility, int index)
	{
		// Each ability row shows only the ability's name on its label.
		AgePrimitiveLabel abilityLabel = tableItem.GetComponent<AgePrimitiveLabel>();
		abilityLabel.Text = diplomaticAbility.Name;
	}
}
