/*
 * Modal panel that hosts a read-only city list and reports the picked city to a GameObject the
 * caller supplies. OnLoad creates the embedded list, Bind wires that list and the empire's
 * interior department, and OnShow reads the caller, a purpose string and an optional city filter
 * to decide which cities are disabled. Picking a line enables the Select button. Select or a
 * double-click sends ValidateCityChoice with CityLine.CurrentCity and hides the panel, while any
 * change to the empire's city collection disables Select again.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class CitySelectionModalPanel : GuiPlayerControllerModalPanel
{
	public Transform CityListPanelPrefab;
	public AgeTransform DockingPanel;
	public AgeTransform CityListFrame;
	public AgeTransform SelectButton;
	public AgeTransform CancelButton;

	private GameObject selectionValidatedClient;
	private CityListPanel cityListPanel;
	private DepartmentOfTheInterior departmentOfTheInterior;

	/// <summary>
	/// The setter moves the CitiesCollectionChanged subscription from the old department to the new
	/// one. Assigning null in Unbind detaches the handler, and reassigning the same department
	/// leaves exactly one subscription.
	/// </summary>
	private DepartmentOfTheInterior DepartmentOfTheInterior
	{
		get
		{
			return this.departmentOfTheInterior;
		}
		set
		{
			if(this.departmentOfTheInterior != null)
			{
				this.departmentOfTheInterior.CitiesCollectionChanged -= new System.ComponentModel.CollectionChangeEventHandler(this.CitySelectionModalPanel_CitiesCollectionChanged);
			}
			this.departmentOfTheInterior = value;
			if(this.departmentOfTheInterior != null)
			{
				this.departmentOfTheInterior.CitiesCollectionChanged += new System.ComponentModel.CollectionChangeEventHandler(this.CitySelectionModalPanel_CitiesCollectionChanged);
			}
		}
	}

	public override void Bind(Empire empire)
	{
		base.Bind(empire);
		this.DepartmentOfTheInterior = this.Empire.GetAgency<DepartmentOfTheInterior>();
		// Uses cityListPanel, so OnLoad must already have created it.
		this.cityListPanel.Bind(this.Empire);
	}

	public override void Unbind()
	{
		// Skipped when no empire is bound, so an Unbind without a prior Bind only runs the base
		// logic.
		if (this.Empire != null)
		{
			this.cityListPanel.Unbind();
			this.DepartmentOfTheInterior = null;
		}
		base.Unbind();
	}

	protected override IEnumerator OnHide(bool instant)
	{
		this.cityListPanel.Hide(false);
		// Only these two flags are cleared here. DisableCitiesInEncounter is reassigned on each
		// show that passes a purpose, and FilteredCities only on a BoosterTarget show.
		this.cityListPanel.DisableCitiesWithoutSlotLeft = false;
		this.cityListPanel.DisableCitiesWithLockedHeroAssigned = false;
		yield return base.OnHide(instant);
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.cityListPanel = GuiPanel.Instanciate<CityListPanel>(this.CityListFrame, this.CityListPanelPrefab, "3CityListPanel");
		this.cityListPanel.TitleGroup.Visible = false;
		this.cityListPanel.Background.Visible = false;
		this.cityListPanel.ReadOnly = true;
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		// Parameters: [0] is the GameObject that receives ValidateCityChoice, [1] is a purpose
		// string, and [2] is a city filter read only for BoosterTarget. For example,
		// "UnitTransfer" disables cities without a free slot and cities in an encounter, but not
		// cities with a locked hero.
		if (parameters.Length >= 1)
		{
			this.selectionValidatedClient = (parameters[0] as GameObject);
		}
		if (parameters.Length >= 2)
		{
			string purpose = parameters[1] as string;
			this.cityListPanel.DisableCitiesWithoutSlotLeft = (purpose == "UnitTransfer");
			this.cityListPanel.DisableCitiesWithLockedHeroAssigned = (purpose == "HeroAssignement");
			this.cityListPanel.DisableCitiesInEncounter = (purpose == "UnitTransfer" || purpose == "HeroAssignement");
			if (purpose == "BoosterTarget" && parameters.Length >= 3)
			{
				this.cityListPanel.FilteredCities = (parameters[2] as ReadOnlyCollection<City>);
			}
		}
		this.cityListPanel.Show(new object[]
		{
			null,
			base.gameObject
		});
		this.cityListPanel.RefreshContent();
		// Select stays disabled until OnSelectCity runs for a chosen line.
		this.SelectButton.Enable = false;
	}

	protected override void OnUnload()
	{
		UnityEngine.Object.Destroy(this.cityListPanel);
		base.OnUnload();
	}

	private void CitySelectionModalPanel_CitiesCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
	{
		this.SelectButton.Enable = false;
	}

	private void OnDoubleClickLine()
	{
		this.OnSelectCB(null);
	}

	private void OnSelectCB(GameObject obj)
	{
		this.selectionValidatedClient.SendMessage("ValidateCityChoice", CityLine.CurrentCity);
		this.Hide(false);
	}

	private void OnSelectCity()
	{
		this.SelectButton.Enable = true;
		this.cityListPanel.EnforceRadio();
	}

	private void OnCancelCB(GameObject obj)
	{
		this.HandleCancelRequest();
	}

	/// <summary>
	/// The shortcut handlers only call EnforceRadio on the list.
	/// </summary>
	private void OnConstructionShortcut()
	{
		this.cityListPanel.EnforceRadio();
	}

	private void OnGarrisonShortcut()
	{
		this.cityListPanel.EnforceRadio();
	}

	private void OnPopulationShortcut()
	{
		this.cityListPanel.EnforceRadio();
	}
}
