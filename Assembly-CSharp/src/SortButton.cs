/*
 * Header button for one sortable column. It takes its label and tooltip from a GUI element looked
 * up by field name. When clicked, it switches its corner indicators and asks its owning container
 * to re-sort the table by its field. SetContent must run before any click, because OnSortCB
 * reports to the stored parent. UnsetContent clears that link and the field when the buttons are
 * torn down.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class SortButton : MonoBehaviour
{
    public AgePrimitiveLabel SortLabel;
    public AgePrimitiveImage CornerAscendingImage;
    public AgePrimitiveImage CornerDescendingImage;
    private GuiElement sortGuiElement;
    private SortButtonsContainer parent;

    public string Field { get; private set; }

    public AgeTransform AgeTransform
    {
        get
        {
            AgeTransform ageTransform = this.GetComponent<AgeTransform>();
            return ageTransform;
        }
    }

    public void SetContent(string field, string guiElementPrefix, SortButtonsContainer parent)
    {
        this.Field = field;
        this.parent = parent;
        IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
        // The path is prefix + "Sort" + field, so prefix "Marketplace" and field "Price" give
        // "MarketplaceSortPrice". If the lookup fails, the label and tooltip keep what the prefab
        // already holds.
        string guiElementPath = guiElementPrefix + "Sort" + this.Field;
        if (!guiPanelHelper.TryGetGuiElement(guiElementPath, out this.sortGuiElement))
        {
            return;
        }
        this.SortLabel.Text = this.sortGuiElement.Title;
        AgeTooltip tooltip = base.GetComponent<AgeTransform>().AgeTooltip;
        if (tooltip != null)
        {
            tooltip.Content = AgeLocalizer.Instance.LocalizeString(this.sortGuiElement.Description);
        }
    }

    public void UnsetContent()
    {
        this.sortGuiElement = null;
        this.parent = null;
        this.Field = string.Empty;
    }

    public void OnSortCB(GameObject obj = null)
    {
        // On a column that shows no indicator, the first click shows only the ascending corner.
        // Later clicks swap ascending and descending, which matches the comparer flipping the
        // direction of a field that is already first. The container hides every other button's
        // corners, so only one column shows a direction.
        if (this.CornerAscendingImage.AgeTransform.Visible || this.CornerDescendingImage.AgeTransform.Visible)
        {
            this.CornerAscendingImage.AgeTransform.Visible = !this.CornerAscendingImage.AgeTransform.Visible;
            this.CornerDescendingImage.AgeTransform.Visible = !this.CornerDescendingImage.AgeTransform.Visible;
        }
        else
        {
            this.CornerAscendingImage.AgeTransform.Visible = true;
        }
        this.parent.OnSort(this);
    }
}
