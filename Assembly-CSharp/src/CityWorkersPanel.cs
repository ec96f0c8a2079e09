using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

/// <summary>
/// The city's workers section, placed by the city's meta panel: one group of worker symbols a worker type (food,
/// industry, science, dust, city points). Workers are dragged as the queue's items are: a press on a symbol takes
/// it and the symbols after it (WorkersDragPanel.InitDrag), moving the mouse shows the drag, and the release over
/// another group moves them there (OrderMovePopulation); a release elsewhere, or with no move, cancels.
/// </summary>
public class CityWorkersPanel : GuiPanel
{
	/// <summary>
	/// The groups, in the order of the worker types.
	/// </summary>
	public WorkersGroup[] WorkersGroups = new WorkersGroup[5];

	private static readonly StaticString[] WorkerTypes = new StaticString[]
	{
		SimulationProperties.FoodPopulation,
		SimulationProperties.IndustryPopulation,
		SimulationProperties.SciencePopulation,
		SimulationProperties.DustPopulation,
		SimulationProperties.CityPointPopulation
	};

	private bool updateDrag;

	private Vector2 previousMousePosition = Vector2.zero;

	public City City { get; private set; }

	public void Bind(City city)
	{
		this.City = city;
	}

	public void Unbind()
	{
		this.City = null;
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		if (this.City == null)
		{
			return;
		}
		WorkersDragPanel dragPanel = base.GuiService.GetGuiPanel<WorkersDragPanel>();
		for (int index = 0; index < WorkerTypes.Length; index++)
		{
			this.WorkersGroups[index].RefreshContent(this.City, Mathf.RoundToInt(this.City.GetPropertyValue(WorkerTypes[index])), WorkerTypes[index], dragPanel);
		}
	}

	/// <summary>
	/// A press on a worker symbol of the city: its drag quantity of its worker type is taken.
	/// </summary>
	public void DragWorkers(WorkerSymbol symbol)
	{
		base.GuiService.GetGuiPanel<WorkersDragPanel>().InitDrag(this.City, symbol.WorkerType, symbol.DragQuantity);
	}

	/// <summary>
	/// The release of a drag: over another group (or a control in it) the workers move to its worker type, else the
	/// drag is cancelled.
	/// </summary>
	public void DropWorkers(AgeTransform target)
	{
		WorkersDragPanel dragPanel = base.GuiService.GetGuiPanel<WorkersDragPanel>();
		WorkersGroup group = null;
		for (AgeTransform ageTransform = target; ageTransform != null && group == null; ageTransform = ageTransform.GetParent())
		{
			group = ageTransform.GetComponent<WorkersGroup>();
		}
		if (!dragPanel.DragMoved || group == null || group.WorkerType == dragPanel.StartingWorkerType)
		{
			dragPanel.CancelDrag();
			return;
		}
		dragPanel.ValidateDrag(group.WorkersTable, group.WorkerType, this.OnOrderResponse);
	}

	protected override IEnumerator OnHide(bool instant)
	{
		this.updateDrag = false;
		base.GuiService.GetGuiPanel<WorkersDragPanel>().CancelDrag();
		yield return base.OnHide(instant);
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.updateDrag = true;
		base.StartCoroutine(this.UpdateDrag());
		this.RefreshContent();
	}

	private void OnOrderResponse(object sender, TicketRaisedEventArgs args)
	{
		for (int index = 0; index < this.WorkersGroups.Length; index++)
		{
			this.WorkersGroups[index].WorkersTable.Enable = true;
		}
		this.RefreshContent();
	}

	private IEnumerator UpdateDrag()
	{
		while (this.updateDrag)
		{
			WorkersDragPanel dragPanel = base.GuiService.GetGuiPanel<WorkersDragPanel>();
			AgeControl control = AgeManager.Instance.ActiveControl;
			if (!dragPanel.DragInProgress)
			{
				if (Input.GetMouseButtonDown(0) && control is WorkerSymbol)
				{
					this.DragWorkers((WorkerSymbol)control);
				}
			}
			else if (Input.GetMouseButtonUp(0))
			{
				this.DropWorkers((control != null) ? control.AgeTransform : null);
			}
			else if (!dragPanel.DragMoved && (this.previousMousePosition.x != AgeManager.Instance.Cursor.x || this.previousMousePosition.y != AgeManager.Instance.Cursor.y))
			{
				dragPanel.StartDrag();
			}
			this.previousMousePosition = AgeManager.Instance.Cursor;
			yield return null;
		}
	}
}
