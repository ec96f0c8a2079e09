/*
 * Shows one empire's stock of a single resource as an icon with a quantity label and tooltip, plus
 * a booster activation button that appears only when that booster can be used. Bind attaches an
 * empire and subscribes to its treasury's resource changes. SetContent picks the resource and must
 * come after Bind, because it reads the empire for the icon name and the booster prerequisites.
 * RefreshContent reads the stock and hides the widget when it is empty. On confirmation, the
 * button posts a buyout-and-activate order through the active player controller.
 */
using Cyrotor;
using Cyrotor.Endless.Fantasy;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class ResourceGuiStock : MonoBehaviour
{
	// Fields
	public AgeTransform AgeTransform;
	public AgePrimitiveImage Image;
	public AgePrimitiveLabel QuantityLabel;
	public AgeControlButton ActivateButton;
	public AgeTransform AvailableHighlight;
	public AgePrimitiveImage Background;

	private ResourceDefinition resourceDefinition;
	private string resourceName;
	/// <summary>
	/// Booster whose name is "Booster" plus the resource name, kept only if its prerequisites held
	/// when SetContent ran; null means the button never shows.
	/// </summary>
	private DepartmentOfPlanificationAndDevelopment.ConstructibleElement constructibleElement;
	private Empire empire;
	private DepartmentOfTheTreasury departmentOfTheTreasury;

	// Properties
	public bool Hidden
	{
		get
		{
			// Zero or negative stock hides the widget; a stock of 0.4 stays visible even though
			// its label shows 0 after flooring.
			return this.Quantity <= 0f;
		}
	}

	public float Quantity
	{
		get
		{
			float quantity = 0f;
			// The lookup's success flag is not checked; whatever the out argument receives is
			// returned.
			if (!this.departmentOfTheTreasury.TryGetResourceStockValue(this.empire.SimulationObject, this.resourceName, out quantity, false))
			{
			}
			return quantity;
		}
	}

	// Methods
	public void Bind(Empire empire)
	{
		// Rebinding first unsubscribes from the previous treasury, so the handler is not left on
		// the old one.
		if (this.empire != null)
		{
			this.Unbind();
		}
		this.empire = empire;
		this.departmentOfTheTreasury = this.empire.GetAgency<DepartmentOfTheTreasury>();
		this.departmentOfTheTreasury.ResourcePropertyChange += this.DepartmentOfTheTreasury_ResourcePropertyChange;
	}

	public void Unbind()
	{
		if (this.departmentOfTheTreasury != null)
		{
			this.departmentOfTheTreasury.ResourcePropertyChange -= this.DepartmentOfTheTreasury_ResourcePropertyChange;
		}
		this.departmentOfTheTreasury = null;
		// With empire cleared, RefreshContent returns early until Bind runs again.
		this.empire = null;
	}

	public void RefreshContent()
	{
		if (this.empire == null)
		{
			return;
		}
		if (this.Hidden)
		{
			this.AgeTransform.Enable = false;
			// Hidden stocks keep a tiny non-zero alpha, so the change handler's Alpha > 0 test
			// still passes and a later stock increase can show the widget again.
			this.AgeTransform.Alpha = 0.005f;
			if (this.AgeTransform.AgeTooltip != null)
			{
				this.AgeTransform.AgeTooltip.Class = string.Empty;
				this.AgeTransform.AgeTooltip.Content = string.Empty;
				this.AgeTransform.AgeTooltip.ClientData = null;
			}
		}
		else
		{
			this.AgeTransform.Enable = true;
			this.AgeTransform.Alpha = 1f;
			// Both branches check AgeTooltip for null, so a transform with no tooltip works whether
			// the stock is shown or hidden.
			if (this.AgeTransform.AgeTooltip != null)
			{
				ResourceTooltipData resourceTooltipData = new ResourceTooltipData(this.resourceDefinition, this.empire);
				if (this.constructibleElement != null)
				{
					resourceTooltipData.Constructible = this.constructibleElement;
				}
				this.AgeTransform.AgeTooltip.Class = resourceTooltipData.TooltipClass;
				this.AgeTransform.AgeTooltip.Content = this.resourceDefinition.Name;
				this.AgeTransform.AgeTooltip.ClientData = resourceTooltipData;
			}
		}
		// Fractional stock is floored before formatting, so 7.9 shows as 7.
		this.QuantityLabel.Text = GuiFormater.FormatGui(Mathf.Floor(this.Quantity), false, false, false, 1);
		this.RefreshBoosterAvailability();
	}

	public void SetContent(ResourceDefinition resourceDefinition)
	{
		if (!string.IsNullOrEmpty(this.resourceName))
		{
			this.UnsetContent();
		}
		this.resourceDefinition = resourceDefinition;
		this.resourceName = resourceDefinition.Name;
		IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
		GuiElement guiElement;
		// Icon and tint change only when a GUI element exists for the resource; otherwise the
		// image is left as it was.
		if (guiPanelHelper.TryGetGuiElement(resourceDefinition.GetName(this.empire), out guiElement))
		{
			Texture2D image;
			if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out image))
			{
				this.Image.Image = image;
			}
			ExtendedGuiElement extendedGuiElement = guiElement as ExtendedGuiElement;
			if (extendedGuiElement != null)
			{
				this.Image.TintColor = extendedGuiElement.Color;
			}
		}
		IDatabase<BoosterDefinition> database = Databases.GetDatabase<BoosterDefinition>(false);
		if (database != null)
		{
			// A resource named Iron, for example, is looked up as BoosterIron.
			this.constructibleElement = database.GetValue("Booster" + this.resourceName);
			// A booster failing its prerequisites here is dropped until SetContent runs again;
			// RefreshBoosterAvailability rechecks only kept boosters.
			if (!DepartmentOfTheTreasury.CheckConstructiblePrerequisites(this.empire, this.constructibleElement, new string[]
			{
				ConstructionFlags.Prerequisite
			}))
			{
				this.constructibleElement = null;
			}
		}
	}

	public void UnsetContent()
	{
		this.constructibleElement = null;
		this.Image.Image = null;
		this.resourceName = null;
		this.resourceDefinition = null;
	}

	protected void OnActivateBooster(GameObject obj)
	{
		if (this.constructibleElement == null)
		{
			return;
		}
		// The answer arrives in OnPostOrderBuyoutAndActivateBooster.
		MessagePanel.Instance.Show("%ConfirmOrderBuyoutAndActivateBooster", "%Confirmation", MessagePanelButtons.YesNo, new MessagePanel.EventHandler(this.OnPostOrderBuyoutAndActivateBooster), MessagePanelType.INFORMATIVE, new MessagePanelButton[0]);
	}

	private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
	{
		// Refreshes only for the bound resource, and only while visible with alpha above 0, which
		// includes the 0.005 used for hidden stocks.
		if (this.AgeTransform.Visible && this.AgeTransform.Alpha > 0f && e.ResourceDefinition.Name == this.resourceName)
		{
			this.RefreshContent();
		}
	}

	private void OnPostOrderBuyoutAndActivateBooster(object sender, MessagePanelResultEventArgs e)
	{
		// Any answer other than Yes sends nothing; a missing game or player controller also skips
		// the order.
		if (e.Result == MessagePanelResult.Yes)
		{
			IGameService gameService = Services.GetService<IGameService>();
			if (gameService != null && gameService.Game != null)
			{
				IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
				if (playerControllerRepositoryService != null && playerControllerRepositoryService.ActivePlayerController != null)
				{
					OrderBuyoutAndActivateBooster order = new OrderBuyoutAndActivateBooster(playerControllerRepositoryService.ActivePlayerController.Empire.Index, this.constructibleElement.Name, 0uL);
					playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
				}
			}
		}
	}

	private void RefreshBoosterAvailability()
	{
		// Button and background show only if a booster was kept, its prerequisites still hold and
		// its instant costs can be paid now; any failing check hides both.
		if (this.constructibleElement != null && DepartmentOfTheTreasury.CheckConstructiblePrerequisites(this.empire, this.constructibleElement, new string[]
		{
			ConstructionFlags.Prerequisite
		}) && this.departmentOfTheTreasury.CheckConstructibleInstantCosts(this.empire, this.constructibleElement))
		{
			this.Background.AgeTransform.Visible = true;
			this.ActivateButton.AgeTransform.Visible = true;
			return;
		}
		this.Background.AgeTransform.Visible = false;
		this.ActivateButton.AgeTransform.Visible = false;
	}
}
