/*
 * Fills one notification row that says a city finished building something and shows what that city
 * builds next. RefreshContent routes the select button to a client object with the city attached.
 * It sets the finished item's title, icon and tooltip from the GUI panel helper, then peeks the
 * city's construction queue, which it gets from the empire's industry department. When a next
 * construction exists, its icon, title and tooltip are shown and the empty-queue label is hidden.
 * Otherwise the next icon and title are hidden and the empty label is shown.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;
public class ConstructionCompleteLine : MonoBehaviour
{
	public AgeControlButton SelectButton;

	public AgePrimitiveLabel CityTitle;

	public AgePrimitiveImage CompletedIcon;

	public AgePrimitiveLabel CompletedTitle;

	public AgePrimitiveImage NextIcon;

	public AgePrimitiveLabel NextTitle;

	public AgePrimitiveLabel NextEmptyTitle;

	public ConstructionCompleteLine()
	{
	}

	public void RefreshContent(City city, ConstructibleElement constructible, GameObject client)
	{
		// Activating the button reaches the client object with this city as its data object.
		SelectButton.OnActivateObject = client;
		SelectButton.OnActivateDataObject = city;
		CityTitle.Text = city.Region.LocalizedName;
		IGuiPanelHelper service = Services.GetService<IGuiService>().GuiPanelHelper;
		GuiElement guiElement = default(GuiElement);
		if (service.TryGetGuiElement(constructible.Name, out guiElement))
		{
			Texture2D texture2D = default(Texture2D);
			CompletedTitle.Text = guiElement.Title;
			AgeTooltip ageTooltip = CompletedTitle.AgeTransform.AgeTooltip;
			ageTooltip.Class = constructible.TooltipClass;
			ageTooltip.Content = constructible.Name;
			ageTooltip.ClientData = new ConstructibleTooltipData(city.Empire, city, constructible);
			// The icon gets a copy of the title's tooltip, so hovering either one shows the same
			// constructible tooltip.
			CompletedIcon.AgeTransform.AgeTooltip.Copy(ageTooltip);
			if (service.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out texture2D))
			{
				CompletedIcon.Image = texture2D;
			}
		}
		Construction construction = null;
		DepartmentOfIndustry agency = city.Empire.GetAgency<DepartmentOfIndustry>();
		ConstructionQueue constructionQueue = agency.GetConstructionQueue(city);
		if (constructionQueue != null)
		{
			// Peek reads the head entry of the queue, and the row treats that entry as what the
			// city builds next.
			construction = constructionQueue.Peek();
		}
		if (construction != null)
		{
			GuiElement guiElement2 = default(GuiElement);
			if (service.TryGetGuiElement(construction.ConstructibleElement.Name, out guiElement2))
			{
				Texture2D texture2D2 = default(Texture2D);
				if (service.TryGetTextureFromIcon(guiElement2, GuiPanel.IconSize.Small, out texture2D2))
				{
					// The icon is only made visible here, so if the texture lookup fails, the icon
					// keeps the visibility and image set by an earlier refresh.
					NextIcon.AgeTransform.Visible = true;
					NextIcon.Image = texture2D2;
				}
				NextTitle.Text = guiElement2.Title;
				NextTitle.AgeTransform.Visible = true;
				AgeTooltip ageTooltip2 = NextTitle.AgeTransform.AgeTooltip;
				ageTooltip2.Class = construction.ConstructibleElement.TooltipClass;
				ageTooltip2.Content = construction.ConstructibleElement.Name;
				ageTooltip2.ClientData = new ConstructibleTooltipData(city.Empire, city, construction.ConstructibleElement);
				NextIcon.AgeTransform.AgeTooltip.Copy(ageTooltip2);
			}
			// The empty-queue label is hidden whenever a next construction exists, even if no GUI
			// element is found for it.
			NextEmptyTitle.AgeTransform.Visible = false;
		}
		else
		{
			NextIcon.AgeTransform.Visible = false;
			NextTitle.AgeTransform.Visible = false;
			NextEmptyTitle.AgeTransform.Visible = true;
		}
	}
}
