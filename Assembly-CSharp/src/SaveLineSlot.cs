/*
 * Fills one row of a save-game list from a save descriptor and wires its toggle and optional
 * double-click button to a client object.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using UnityEngine;

public class SaveLineSlot : MonoBehaviour
{
	public AgePrimitiveLabel Title;
	public AgePrimitiveLabel Type;
	public AgePrimitiveLabel Mod;
	public AgePrimitiveLabel Date;
	public AgeControlToggle HighlightToggle;
	public AgeControlButton DoubleClickButton;
	public int Index;
	private string temp = string.Empty;

	public GameSaveDescriptor GameSaveDescriptor { get; private set; }

	public IComparable Comparable { get; set; }

	public void RefreshContent(int index, GameSaveDescriptor gameSaveDescriptor, GameObject client)
	{
		this.Index = index;
		this.GameSaveDescriptor = gameSaveDescriptor;
		// The title is truncated to fit the label, with '.' passed to the truncation, and written
		// back through temp.
		AgeUtils.TruncateString(gameSaveDescriptor.Title, this.Title, out this.temp, '.');
		this.Title.Text = this.temp;
		this.Date.Text = string.Concat(new string[]
		{
			gameSaveDescriptor.DateTime.ToShortDateString(),
			" - ",
			gameSaveDescriptor.DateTime.ToShortTimeString()
		});
		// Builds a localization key from the session mode: a mode named Multiplayer gives
		// %SessionModeMultiplayerTitle.
		this.Type.Text = "%SessionMode" + gameSaveDescriptor.GameSaveSessionDescriptor.SessionMode.ToString() + "Title";
		this.Mod.Text = string.Empty;
		this.HighlightToggle.OnSwitchObject = client;
		this.HighlightToggle.OnSwitchMethod = "OnSelectSaveLineCB";
		// The row index travels as a string so the client's OnSelectSaveLineCB can tell which row
		// switched.
		this.HighlightToggle.OnSwitchData = index.ToString();
		// The double-click button may be absent from the row.
		if (this.DoubleClickButton != null)
		{
			this.DoubleClickButton.OnDoubleClickObject = client;
		}
	}
}
