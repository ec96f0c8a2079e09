/*
 * Fills one completed-research entry. It sets the title and small icon from the technology
 * definition, builds a tooltip for the title using the empire, and copies that tooltip onto the
 * icon. It also wires the select button to send OnTechnologyEndedClickCB to the given client,
 * passing the constructible's name as data.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public class TechnologyEndedLine : MonoBehaviour
{
    public AgeControlButton SelectButton;
    public AgePrimitiveImage CompletedIcon;
    public AgePrimitiveLabel CompletedTitle;

    public void RefreshContent(ConstructibleElement constructible, Empire empire, GameObject client, DepartmentOfScience departmentOfScience)
    {
        TechnologyDefinition technologyDefinition = constructible as TechnologyDefinition;
        if (technologyDefinition != null)
        {
            this.CompletedTitle.Text = DepartmentOfScience.GetTechnologyTitle(technologyDefinition);
            this.CompletedIcon.Image = DepartmentOfScience.GetTechnologyImage(technologyDefinition, GuiPanel.IconSize.Small);
        }
        AgeTooltip ageTooltip = this.CompletedTitle.AgeTransform.AgeTooltip;
        DepartmentOfScience.BuildTechnologyTooltip(technologyDefinition, empire, ageTooltip);
        // Copying gives the icon the same tooltip as the title without building it twice.
        this.CompletedIcon.AgeTransform.AgeTooltip.Copy(ageTooltip);
        this.SelectButton.OnActivateMethod = "OnTechnologyEndedClickCB";
        this.SelectButton.OnActivateObject = client;
        this.SelectButton.OnActivateData = (string)constructible.Name;
    }
}
