/*
 * A single worker icon in a WorkersGroup. It shows a normal or an inefficient look, carries the
 * number of workers a drag from it would take, and reports mouse enter and leave to its group so
 * hover can cover a run of symbols. Hovered notifies the control only when the value actually
 * changes.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using UnityEngine;


public class WorkerSymbol : AgeControl
{
	public AgePrimitiveImage NormalIcon;

	public AgePrimitiveImage InefficientIcon;

	public int DragQuantity;

	public StaticString WorkerType;

	private WorkersGroup parent;

	private AgeControl.AgeControlInteractionState interactionState;

	public bool Hovered
	{
		get
		{
			return this.interactionState.Hover;
		}
		set
		{
			// The check avoids sending a change notification when the hover state does not change.
			if (this.interactionState.Hover != value)
			{
				this.interactionState.Hover = value;
				base.NotifyChange(this.interactionState);
			}
		}
	}

	public override void MouseEnter(Vector2 cursor)
	{
		base.MouseEnter(cursor);
		this.parent.OnEnterSymbol(this);
	}

	public override void MouseLeave(Vector2 cursor)
	{
		base.MouseLeave(cursor);
		this.parent.OnLeaveSymbol(this);
	}

	public void RefreshContent(bool isInefficient, StaticString workerType, int workersNumber, int dragQuantity, WorkersGroup myParent)
	{
		AgeTooltip tooltip = base.GetComponent<AgeTooltip>();
		if (tooltip != null)
		{
			tooltip.Class = "Simple";
			if (isInefficient)
			{
				tooltip.Content = "%InefficientWorkerDescription";
			}
			else
			{
				tooltip.Content = "%ProductiveWorkerDescription";
			}
		}
		// Only one of the two icons is visible at a time, by alpha.
		this.NormalIcon.AgeTransform.Alpha = ((!isInefficient) ? 1f : 0f);
		this.InefficientIcon.AgeTransform.Alpha = ((!isInefficient) ? 0f : 1f);
		this.WorkerType = workerType;
		this.DragQuantity = dragQuantity;
		this.Hovered = false;
		this.parent = myParent;
	}

	private void OnResetInteraction()
	{
		this.Hovered = false;
		this.interactionState.On = false;
		base.NotifyChange(this.interactionState);
	}
}
