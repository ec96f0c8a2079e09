/*
 * Lets the player choose a city's administration specialization from a drop list. Bind builds
 * parallel lists: a None entry first, then each GUI-compliant AICityState that has a matching GUI
 * element. RefreshContent selects the city's current specialization, and the choice callback posts
 * an order to change it. Unbind clears the lists so the next Bind starts fresh.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
public class AIDropList : MonoBehaviour
{
	public AgeControlDropList AItype;
	/// <summary>
	/// Parallel to the drop list's image table: index i holds the specialization shown as item i,
	/// since both are added together.
	/// </summary>
	private List<StaticString> administrationSpecialization;
	private List<Texture2D> administrationSpecializationImages;
	private List<string> administrationSpecializationTooltips;

	public City City { get; private set; }


	public void Bind(City city, GameObject client)
	{
		// Rebinding clears the previous city's lists first; otherwise entries would be appended a
		// second time.
		if (this.City != null)
		{
			this.Unbind();
		}
		this.City = city;
		IDatabase<AICityState> database = Databases.GetDatabase<AICityState>(false);
		if (this.administrationSpecialization == null)
		{
			this.administrationSpecialization = new List<StaticString>();
			this.administrationSpecializationImages = new List<Texture2D>();
			this.administrationSpecializationTooltips = new List<string>();
		}
		AICityState[] values = database.GetValues();
		IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
		GuiElement guiElement;
		Texture2D icon;
		// The None entry is added first so that, when its icon loads, it sits at index 0 with
		// StaticString.Empty as its value.
		if (guiPanelHelper.TryGetGuiElement("AdministrationSpecialization_None", out guiElement))
		{
			this.administrationSpecializationTooltips.Add(guiElement.Description);
			if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out icon))
			{
				this.administrationSpecializationImages.Add(icon);
				this.administrationSpecialization.Add(StaticString.Empty);
			}
		}
		for (int i = 0; i < values.Length; i++)
		{
			if (values[i].IsGuiCompliant && guiPanelHelper.TryGetGuiElement(values[i].Name, out guiElement))
			{
				this.administrationSpecializationTooltips.Add(guiElement.Description);
				if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out icon))
				{
					this.administrationSpecializationImages.Add(icon);
					this.administrationSpecialization.Add(values[i].Name);
				}
			}
		}
		this.AItype.ImageTable = this.administrationSpecializationImages.ToArray();
		this.AItype.TooltipTable = this.administrationSpecializationTooltips.ToArray();
		this.RefreshContent();
	}
	public void RefreshContent()
	{
		if (this.City != null)
		{
			// Item 0 is the default and is kept when the city has no specialization or its value
			// is not in the list.
			this.AItype.SelectedItem = 0;
			if (!StaticString.IsNullOrEmpty(this.City.AdministrationSpeciality))
			{
				int selectedIndex = this.administrationSpecialization.FindIndex((StaticString match) => match == this.City.AdministrationSpeciality);
				if (selectedIndex >= 0)
				{
					this.AItype.SelectedItem = selectedIndex;
					// The tooltip is pushed only when the table has an entry at the selected
					// index.
					if (this.AItype.TooltipTable != null && this.AItype.TooltipTable.Length > this.AItype.SelectedItem)
					{
						this.AItype.SendMessage("OnSetTooltip", this.AItype.TooltipTable[this.AItype.SelectedItem], SendMessageOptions.DontRequireReceiver);
					}
				}
			}
		}
	}
	public void Unbind()
	{
		if (this.City != null)
		{
			this.administrationSpecialization.Clear();
			this.administrationSpecializationImages.Clear();
			this.administrationSpecializationTooltips.Clear();
			this.City = null;
		}
	}
	protected virtual void OnDestroy()
	{
		this.Unbind();
	}
	private void OnAIChoiceCB()
	{
		int selectedItem = this.AItype.SelectedItem;
		// The selected index is checked against the list before it picks the specialization for
		// the order.
		if (selectedItem >= 0 && selectedItem < this.administrationSpecialization.Count)
		{
			OrderChangeAdministrationSpeciality order = new OrderChangeAdministrationSpeciality(this.City.GUID, this.administrationSpecialization[selectedItem]);
			IGameService gameService = Services.GetService<IGameService>();
			IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
			if (playerControllerRepositoryService != null)
			{
				Ticket ticket;
				playerControllerRepositoryService.ActivePlayerController.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnOrderResponse));
			}
		}
	}
	private void OnOrderResponse(object sender, TicketRaisedEventArgs args)
	{
	}
}
