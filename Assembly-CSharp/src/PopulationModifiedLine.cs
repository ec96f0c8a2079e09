/*
 * Row reporting one city's population change, whose button activates the given client object with
 * the city as its data.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using UnityEngine;

public class PopulationModifiedLine : MonoBehaviour {
    #region Editor Methods
    public AgeControlButton SelectButton;
    public AgePrimitiveLabel EvolutionLabel;
    #endregion

    #region Methods
    public void RefreshContent(City city, float oldPopulation, float newPopulation, UnityEngine.GameObject client)
    {
        this.SelectButton.OnActivateObject = client;
        this.SelectButton.OnActivateDataObject = city;

        // Equal populations take the decreased text; both texts show the new population rounded to
        // the nearest integer, e.g. 4.6 as 5.
        if (newPopulation > oldPopulation)
        {
            this.EvolutionLabel.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%NotificationPopulationIncreased"), city.LocalizedName, Mathf.RoundToInt(newPopulation));
        }
        else
        {
            this.EvolutionLabel.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%NotificationPopulationDecreased"), city.LocalizedName, Mathf.RoundToInt(newPopulation));
        }
    }
    #endregion
}
