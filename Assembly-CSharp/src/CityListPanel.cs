/*
 * The list of an empire's cities, one CityLine a city (or only FilteredCities when set). Show takes
 * (unused, client): the lines report selections to the client. The Disable* flags grey out the
 * cities that cannot take a unit transfer, a hero or that are in an encounter; EnforceRadio keeps
 * only the line of CityLine.CurrentCity toggled.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

/// <summary>
/// Table of the empire's cities used by the city selection modal.
/// </summary>
public class CityListPanel : GuiPanel
{
	public AgeTransform TitleGroup;
	public AgeTransform Background;
	public AgeTransform CitiesTable;
	public Transform CityLinePrefab;

	private DepartmentOfTheInterior departmentOfTheInterior;
	private GameObject client;

	public bool ReadOnly { get; set; }

	public bool DisableCitiesWithoutSlotLeft { get; set; }

	public bool DisableCitiesWithLockedHeroAssigned { get; set; }

	public bool DisableCitiesInEncounter { get; set; }

	public ReadOnlyCollection<City> FilteredCities { get; set; }

	public Empire Empire { get; private set; }

	public void Bind(Empire empire)
	{
		this.Empire = empire;
		this.departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
		if (base.IsVisible)
		{
			this.RefreshContent();
		}
	}

	public void Unbind()
	{
		this.UnbindLines();
		this.departmentOfTheInterior = null;
		this.Empire = null;
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		this.UnbindLines();
		IList<City> cities = (this.FilteredCities != null) ? this.FilteredCities : ((this.departmentOfTheInterior != null) ? this.departmentOfTheInterior.Cities : new City[0]);
		this.CitiesTable.ReserveChildren(cities.Count, this.CityLinePrefab, "City");
		this.CitiesTable.RefreshChildrenIList<City>(cities, this.RefreshCityLine, true, true);
	}

	public void EnforceRadio()
	{
		foreach (CityLine line in this.CitiesTable.GetChildren<CityLine>(true))
		{
			line.SelectionToggle.State = (line.City == CityLine.CurrentCity);
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.client = (parameters.Length > 1) ? (parameters[1] as GameObject) : null;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		this.FilteredCities = null;
		this.UnbindLines();
		yield return base.OnHide(instant);
	}

	private void RefreshCityLine(AgeTransform tableItem, City city, int index)
	{
		CityLine line = tableItem.GetComponent<CityLine>();
		line.ReadOnly = this.ReadOnly;
		line.Bind(city, this.client);
		line.RefreshContent();
		line.AgeTransform.Enable = true;
		line.SelectionToggle.State = false;
		if (this.DisableCitiesWithoutSlotLeft)
		{
			line.DisableIfNoSlotLeft();
		}
		if (this.DisableCitiesWithLockedHeroAssigned)
		{
			line.DisableIfLockedHeroAssigned();
		}
		if (this.DisableCitiesInEncounter)
		{
			line.DisableIfGarrisonIsInEncounter();
		}
	}

	private void UnbindLines()
	{
		foreach (CityLine line in this.CitiesTable.GetChildren<CityLine>(false))
		{
			line.Unbind();
		}
	}
}
