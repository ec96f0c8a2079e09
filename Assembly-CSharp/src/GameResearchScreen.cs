/*
 * The research screen: every visible technology the active empire has not researched yet, one
 * TechnologyFrame a row tinted by its research state, the title marked when it is queued.
 * Show/ShowOrRefresh may name a technology to select. A click on a row's toggle selects it;
 * Research posts the order that queues the selected technology. The research queue and
 * unlocked technologies refresh the list.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

/// <summary>
/// Screen where the player picks the next technologies to research.
/// </summary>
public class GameResearchScreen : GuiPlayerControllerScreen
{
	public AgeTransform TechnologiesTable;
	public Transform TechnologyFramePrefab;
	public AgeTransform ResearchButton;

	/// <summary>
	/// Set by Bind and cleared by Unbind. Its queue and unlock events are subscribed only while it
	/// is set.
	/// </summary>
	private DepartmentOfScience departmentOfScience;
	/// <summary>
	/// Rebuilt on every RefreshContent. Table row i shows technologies[i].
	/// </summary>
	private List<DepartmentOfScience.ConstructibleElement> technologies = new List<DepartmentOfScience.ConstructibleElement>();
	/// <summary>
	/// The selection is kept by name across refreshes. It can name a technology that is not listed,
	/// such as one already researched, and then Research stays disabled.
	/// </summary>
	private StaticString selectedTechnology;

	public GameResearchScreen()
	{
		this.EnableCaptureBackgroundOnShow = true;
		this.EnableMenuAudioLayer = true;
	}

	/// <summary>
	/// Unbind removes these same two handlers. A hidden screen skips the refresh here and gets it
	/// from OnShow instead.
	/// </summary>
	public override void Bind(Empire empire)
	{
		base.Bind(empire);
		this.departmentOfScience = empire.GetAgency<DepartmentOfScience>();
		this.departmentOfScience.ResearchQueue.CollectionChanged += this.ResearchQueue_CollectionChanged;
		this.departmentOfScience.TechnologyUnlocked += this.DepartmentOfScience_TechnologyUnlocked;
		if (base.IsVisible)
		{
			this.RefreshContent();
		}
	}

	public override void Unbind()
	{
		// The null check makes Unbind do nothing when called before Bind or called twice.
		if (this.departmentOfScience != null)
		{
			this.departmentOfScience.ResearchQueue.CollectionChanged -= this.ResearchQueue_CollectionChanged;
			this.departmentOfScience.TechnologyUnlocked -= this.DepartmentOfScience_TechnologyUnlocked;
			this.departmentOfScience = null;
		}
		base.Unbind();
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		this.technologies.Clear();
		if (this.departmentOfScience != null)
		{
			IDatabase<DepartmentOfScience.ConstructibleElement> database = Databases.GetDatabase<DepartmentOfScience.ConstructibleElement>(false);
			// The database also holds constructible elements that are not TechnologyDefinitions,
			// and those are skipped. So are hidden technologies and researched ones.
			foreach (DepartmentOfScience.ConstructibleElement technology in database.GetValues())
			{
				TechnologyDefinition definition = technology as TechnologyDefinition;
				if (definition != null && definition.Visibility != TechnologyDefinitionVisibility.Hidden && this.departmentOfScience.GetTechnologyState(technology) != DepartmentOfScience.ConstructibleElement.State.Researched)
				{
					this.technologies.Add(technology);
				}
			}
		}
		this.TechnologiesTable.ReserveChildren(this.technologies.Count, this.TechnologyFramePrefab, "Technology");
		this.TechnologiesTable.RefreshChildrenIList<DepartmentOfScience.ConstructibleElement>(this.technologies, this.RefreshTechnologyLine, true, true);
		DepartmentOfScience.ConstructibleElement selected = this.technologies.Find((DepartmentOfScience.ConstructibleElement technology) => technology.Name == this.selectedTechnology);
		// selected can only be non-null when the list is non-empty, which needs a department, so
		// departmentOfScience is set here. Example: a selected technology already in the queue
		// leaves Research disabled.
		this.ResearchButton.Enable = (selected != null && !this.departmentOfScience.ResearchQueue.Contains(selected));
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		base.GuiService.GetGuiPanel<ControlBanner>().OnShowScreen(GameScreenType.Research);
		base.GuiService.Show(typeof(EmpireBannerPanel), new object[] { EmpireBannerPanel.Full });
		// The selection named in the parameters is applied before the refresh, so its toggle is
		// drawn on.
		this.Select(parameters);
		this.RefreshContent();
	}

	public override void ShowOrRefresh(params object[] parameters)
	{
		// The selection is applied before the base call, so the show or refresh that follows
		// already sees it.
		this.Select(parameters);
		base.ShowOrRefresh(parameters);
	}

	protected override IEnumerator OnHide(bool instant)
	{
		base.GuiService.GetGuiPanel<ControlBanner>().OnHideScreen(GameScreenType.Research);
		yield return base.OnHide(instant);
	}

	private void Select(object[] parameters)
	{
		// Only a non-empty string as the first parameter replaces the selection. A missing, empty
		// or non-string parameter keeps the previous one.
		string technologyName = (parameters.Length > 0) ? (parameters[0] as string) : null;
		if (!string.IsNullOrEmpty(technologyName))
		{
			this.selectedTechnology = technologyName;
		}
	}

	private void RefreshTechnologyLine(AgeTransform tableItem, DepartmentOfScience.ConstructibleElement technology, int index)
	{
		TechnologyFrame frame = tableItem.GetComponent<TechnologyFrame>();
		frame.SetupTechnology(base.Empire, technology as TechnologyDefinition, base.gameObject);
		frame.Refresh(base.Empire, this.departmentOfScience.GetTechnologyState(technology));
		if (this.departmentOfScience.ResearchQueue.Contains(technology))
		{
			// Queued technologies get " (" + the localized "%ResearchQueued" + ")" appended to
			// their title.
			frame.TechnologyTitle.Text += " (" + AgeLocalizer.Instance.LocalizeString("%ResearchQueued") + ")";
		}
		// Only the row whose name matches the selection has its toggle on.
		frame.SelectionToggle.State = (technology.Name == this.selectedTechnology);
	}

	private void OnSelectTechnologyCB(GameObject obj)
	{
		AgeControlToggle toggle = obj.GetComponent<AgeControlToggle>();
		// Turning a toggle off clears the selection to Empty. The refresh then redraws every
		// toggle, so at most one stays on.
		this.selectedTechnology = (toggle.State ? new StaticString(toggle.OnSwitchData) : StaticString.Empty);
		this.RefreshContent();
	}

	private void OnResearchCB(GameObject obj)
	{
		DepartmentOfScience.ConstructibleElement technology;
		// An unknown name posts nothing. After posting, the button stays disabled until a later
		// refresh, such as the one the queue change triggers.
		if (DepartmentOfScience.TryGetTechnology(this.selectedTechnology, out technology))
		{
			base.PlayerController.PostOrder(new OrderQueueResearch(base.Empire.Index, technology));
			this.ResearchButton.Enable = false;
		}
	}

	private void ResearchQueue_CollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		if (base.IsVisible)
		{
			this.RefreshContent();
		}
	}

	private void DepartmentOfScience_TechnologyUnlocked(object sender, ConstructibleElementEventArgs e)
	{
		if (base.IsVisible)
		{
			this.RefreshContent();
		}
	}
}
