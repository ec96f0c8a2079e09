/*
 * Holds references to the portrait, logo, name, faction and condition elements of one winner row.
 */
using UnityEngine;


public class WinnerLine : MonoBehaviour
{
	public AgePrimitiveImage WinnerPortrait;

	public AgePrimitiveImage WinnerLogoNackground;

	public AgePrimitiveImage WinnerLogo;

	public AgePrimitiveLabel WinnerName;

	public AgePrimitiveLabel WinnerFaction;

	public AgePrimitiveLabel WinnerCondition;
}
