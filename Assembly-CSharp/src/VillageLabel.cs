/*
 * Holds one village label's widgets and the village it shows. The label panel binds it to a
 * village, places its transform and pin line on screen, and calls RefreshContent to write the
 * village's unit count. Size and the pin line's x offset are read live from the transforms.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;

public class VillageLabel : MonoBehaviour
{
	public AgeTransform AgeTransform;

	public AgePrimitiveLabel UnitNumber;

	public AgePrimitiveImage PinLine;

	public Vector2 WantedPosition;

	private IGuiPanelHelper panelHelper;

	public Village Village { get; private set; }

	public float Height
	{
		get
		{
			return AgeTransform.Height;
		}
	}

	public float Width
	{
		get
		{
			return AgeTransform.Width;
		}
	}

	public float LeftOffset
	{
		get
		{
			return PinLine.AgeTransform.X;
		}
	}

	public bool IsInScreen
	{
		get
		{
			// The label counts as on screen if any part of its box overlaps the screen; for
			// example, a width of 100 at x -120 ends at -20, so it is off.
			if (WantedPosition.x + Width < 0f || WantedPosition.x > Screen.width || WantedPosition.y + AgeTransform.Height < 0f || WantedPosition.y > Screen.height)
			{
				return false;
			}
			return true;
		}
	}

	public void Bind(Village village, IGuiPanelHelper helper)
	{
		Unbind();
		Village = village;
	}

	public void Unbind()
	{
		if (Village != null)
		{
			Village = null;
		}
	}

	public void RefreshContent()
	{
		// An unbound label keeps whatever text it last showed.
		if (Village == null)
		{
			return;
		}
		UnitNumber.Text = Village.UnitsCount.ToString();
	}

	private void OnDestroy()
	{
		Unbind();
	}
}
