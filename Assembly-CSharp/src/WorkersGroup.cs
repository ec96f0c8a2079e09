/*
 * Shows one job type's workers in a city as a row of WorkerSymbols and highlights the symbols a
 * drag would take. RefreshContent marks symbols at or past the city's efficiency limit as
 * inefficient and gives each one a drag quantity. The quantity counts down from the worker count,
 * so hovering a symbol, which also highlights every symbol after it, covers exactly that many
 * workers.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;


public class WorkersGroup : MonoBehaviour
{
	public const int MinHeight = 22;

	public AgeTransform WorkersTable;

	public AgeTransform ActiveHighlight;

	public StaticString WorkerType;

	public Transform WorkerSymbolPrefab;

	private WorkersDragPanel workersDragPanel;

	private StaticString symbolName = "Worker";

	public void OnEnterSymbol(WorkerSymbol symbol)
	{
		// Hover highlighting is frozen while the drag panel is visible.
		if (this.workersDragPanel.IsVisible)
		{
			return;
		}
		bool reachedSymbol = false;
		for (int i = 0; i < this.WorkersTable.GetChildren().Count; i++)
		{
			if (this.WorkersTable.GetChildren()[i] == symbol.AgeTransform)
			{
				reachedSymbol = true;
			}
			if (reachedSymbol)
			{
				this.WorkersTable.GetChildren()[i].GetComponent<WorkerSymbol>().Hovered = true;
			}
		}
	}

	public void OnLeaveSymbol(WorkerSymbol symbol)
	{
		// Hover is cleared only on symbols before the active control. If the active control is one
		// of the symbols, it and the ones after it keep their hover; otherwise every symbol is
		// cleared.
		bool reachedActiveControl = false;
		for (int i = 0; i < this.WorkersTable.GetChildren().Count; i++)
		{
			if (AgeManager.Instance.ActiveControl == this.WorkersTable.GetChildren()[i])
			{
				reachedActiveControl = true;
			}
			if (!reachedActiveControl)
			{
				this.WorkersTable.GetChildren()[i].GetComponent<WorkerSymbol>().Hovered = false;
			}
		}
	}

	public void RefreshContent(City city, int numWorkers, StaticString workerType, WorkersDragPanel dragPanel)
	{
		// Rounded limit; symbols with an index at or above it are inefficient, e.g. a limit of 3
		// with 5 workers makes indexes 3 and 4 inefficient.
		int efficiencyLimit = Mathf.RoundToInt(city.GetPropertyValue(SimulationProperties.PopulationEfficiencyLimit));
		this.WorkerType = workerType;
		this.workersDragPanel = dragPanel;
		this.ActiveHighlight.Visible = dragPanel.DragMoved;
		this.WorkersTable.Height = 22f;
		this.WorkersTable.ReserveChildren(numWorkers, this.WorkerSymbolPrefab, this.symbolName);
		// Symbol i gets numWorkers − i, e.g. 5 workers give 5, 4, 3, 2, 1, matching the number of
		// symbols highlighted from it.
		int dragCount = numWorkers;
		for (int i = 0; i < this.WorkersTable.GetChildren().Count; i++)
		{
			AgeTransform ageTransform = this.WorkersTable.GetChildren()[i];
			if (i < numWorkers)
			{
				ageTransform.Alpha = 1f;
				ageTransform.Enable = !this.workersDragPanel.DragInProgress;
				bool isInefficient = i >= efficiencyLimit;
				ageTransform.GetComponent<WorkerSymbol>().RefreshContent(isInefficient, this.WorkerType, 0, dragCount, this);
				dragCount--;
			}
			else
			{
				ageTransform.Alpha = 0f;
				ageTransform.Enable = false;
			}
		}
		this.WorkersTable.DirtyPosition = true;
	}
}
