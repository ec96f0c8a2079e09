/*
 * Shows the diplomatic terms one empire can provide to another in a contract, grouped into
 * category tabs with one sub-panel per category. It also forwards clicks on a term line to the
 * object passed in when the panel was shown. OnLoadGame creates the category and term lists that
 * Bind and RefreshContent reuse, so it must run first. Bind sets the contract and both empires,
 * which the category list and the term query depend on. RefreshContent rebuilds the terms from the
 * term definitions database and hands the list to each sub-panel.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

public class TermOptionsPanel : GuiPanel
{
	#region Public Properties

	/// <summary>
	/// True when the providing empire differs from the active player controller's empire. It reads
	/// EmpireWhichProvides, so it is only meaningful after Bind sets that empire.
	/// </summary>
	public bool IsOtherEmpire
	{
		get
		{
			IGameService gameService = Services.GetService<IGameService>();
			IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
			return EmpireWhichProvides != playerControllerRepositoryService.ActivePlayerController.Empire;
		}
	}
	#endregion
	#region Private Properties

	private DiplomaticContract DiplomaticContract
	{
		get;
		set;
	}

	private Empire EmpireWhichProvides
	{
		get;
		set;
	}

	private Empire EmpireWhichReceives
	{
		get;
		set;
	}
	#endregion
	#region Private fields

	[SerializeField]
	public FilterTogglesContainer FiltersContainer;
	[SerializeField]
	public FilteredSubPanelsContainer SubPanelsContainer;

	private List<StaticString> termCategories;
	private GameObject selectionClient;
	private List<DiplomaticTerm> terms;
	#endregion
	#region Public Methods

	public void Bind(DiplomaticContract diplomaticContract, Empire empireWhichProvides, Empire empireWhichReceives)
	{
		this.DiplomaticContract = diplomaticContract;
		this.EmpireWhichProvides = empireWhichProvides;
		this.EmpireWhichReceives = empireWhichReceives;

		// Must follow the assignments above, because whether the Treaty category is included
		// depends on IsOtherEmpire.
		this.BuildTermCategoriesList();

		this.FiltersContainer.ShowLabels = false;
		this.FiltersContainer.SetContent(this.termCategories, "Negotiation", base.gameObject);

		this.SubPanelsContainer.SetContent(this.termCategories, base.gameObject);
		for (int index = 0; index < this.SubPanelsContainer.SubPanels.Count; ++index)
		{
			TermOptionsListPanel subPanel = this.SubPanelsContainer.SubPanels[index] as TermOptionsListPanel;
			if (subPanel != null)
			{
				// Sub-panels are bound to the providing empire only.
				subPanel.Bind(this.EmpireWhichProvides);
			}
		}

		if (base.IsVisible)
		{
			this.RefreshContent();
		}
	}

	public void Unbind()
	{
		this.FiltersContainer.SelectCategory(null);
		// SubPanels is checked here because Unbind can run when no content was set.
		if (this.SubPanelsContainer.SubPanels != null)
		{
			for (int index = 0; index < this.SubPanelsContainer.SubPanels.Count; ++index)
			{
				TermOptionsListPanel subPanel = this.SubPanelsContainer.SubPanels[index] as TermOptionsListPanel;
				if (subPanel != null)
				{
					subPanel.Unbind();
				}
			}
		}
		this.SubPanelsContainer.UnsetContent();
		this.FiltersContainer.UnsetContent();
		this.EmpireWhichProvides = null;
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		this.RefreshTermsList();
		for (int index = 0; index < this.SubPanelsContainer.SubPanels.Count; ++index)
		{
			TermOptionsListPanel subPanel = this.SubPanelsContainer.SubPanels[index] as TermOptionsListPanel;
			if (subPanel != null)
			{
				// Every sub-panel receives the same term list, but only the visible ones redraw
				// now.
				subPanel.SetDiplomaticTerms(this.terms);
				if (subPanel.IsVisible)
				{
					subPanel.RefreshContent();
				}
			}
		}
		// Falls back to the first category: Treaty for the active player's own empire, Resource
		// otherwise.
		if (StaticString.IsNullOrEmpty(this.FiltersContainer.SelectedCategory) && (this.termCategories.Count > 0))
		{
			this.FiltersContainer.SelectCategory(this.termCategories[0]);
		}
	}

	public void OnClickTermOptionLine(TermOptionLine termOptionLine)
	{
		if (this.selectionClient != null)
		{
			// Unity's SendMessage calls the method of that name on the client's components.
			// Nothing happens when no client was passed to OnShow, or after hiding.
			this.selectionClient.SendMessage("OnClickTermOptionLine", termOptionLine);
		}
	}
	#endregion

	#region Protected Methodes
	protected override System.Collections.IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		this.termCategories = new List<StaticString>();
		this.terms = new List<DiplomaticTerm>();
	}

	protected override System.Collections.IEnumerator OnHide(bool instant)
	{
		this.selectionClient = null;
		this.FiltersContainer.SelectCategory(null);
		yield return base.OnHide(instant);
	}

	protected override System.Collections.IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		if (parameters.Length > 0)
		{
			// The first show parameter, if it is a GameObject, becomes the receiver of term line
			// clicks.
			this.selectionClient = parameters[0] as GameObject;
		}
	}
	protected override void OnUnloadGame(IGame game)
	{
		this.terms = null;
		this.termCategories = null;
		base.OnUnloadGame(game);
	}
	#endregion

	#region Private methodes
	private void BuildTermCategoriesList()
	{
		this.termCategories.Clear();
		// Treaty terms are offered only when the providing empire is the active player's. This
		// gives five categories for the player's own side and four for the other side.
		if (!this.IsOtherEmpire)
		{
			this.termCategories.Add(new StaticString("Treaty"));
		}
		this.termCategories.Add(new StaticString("Resource"));
		this.termCategories.Add(new StaticString("Booster"));
		this.termCategories.Add(new StaticString("City"));
		this.termCategories.Add(new StaticString("Technology"));
	}

	private void RefreshTermsList()
	{
		this.terms.Clear();
		// Each DiplomaticTermDefinition in the database appends its terms for this contract and
		// pair of empires to the list by ref. A missing database leaves the list empty.
		IDatabase<DepartmentOfForeignAffairs.ConstructibleElement> diplomaticTermDefinitions = Databases.GetDatabase<DepartmentOfForeignAffairs.ConstructibleElement>(false);
		if (diplomaticTermDefinitions != null)
		{
			DepartmentOfForeignAffairs.ConstructibleElement[] values = diplomaticTermDefinitions.GetValues();
			for (int index = 0; index < values.Length; ++index)
			{
				DiplomaticTermDefinition diplomaticTermDefinition = values[index] as DiplomaticTermDefinition;
				if (diplomaticTermDefinition != null)
				{
					DepartmentOfForeignAffairs.GetDiplomaticTerms(diplomaticTermDefinition, this.DiplomaticContract, this.EmpireWhichProvides, this.EmpireWhichReceives, ref this.terms);
				}
			}
		}
	}
	#endregion
}
