/*
 * Developer console panel. Typed text is run through the command service, and both command output
 * and log messages carrying Stdout.Flag become lines in a scrolling output list. Once the list
 * passes MaxLines, existing line objects are reused by shifting their text upward. Validated input
 * goes into a history of at most MaxHistory entries without duplicates, which carret walks through
 * with history up and down, and Tab completes command names. OnLoad subscribes to the command
 * service and the diagnostics log, and OnUnload removes both subscriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ConsolePanel : GuiPanel
{
	#region CONSTANTS

		public const int MaxLines = 20;
		public const int MaxHistory = 20;

	#endregion

	#region PROPERTIES

		public AgeControlTextField InputTextfield;
		public AgePrimitiveLabel InputLabel;

		public AgeControlScrollView OutputScrollview;
		public AgeTransform OutputViewport;
		public AgeTransform OutputContainer;

		public Transform ConsoleLinePrefab; 

	#endregion

	#region FIELDS

		/// <summary>
		/// Index into commandList for history browsing. After each validated command it is set to
		/// Count, one past the last entry, so the first history-up shows the most recent command.
		/// </summary>
		private int carret;
		private List<string> commandList;

		public ICommandService CommandService { get; set; }

	#endregion

	#region METHODS
		public override void RefreshContent()
		{
			base.RefreshContent();

			this.OutputContainer.Position = this.OutputViewport.Position;

			float height = 0F;
			for (int index = 0; index < this.OutputContainer.GetChildren().Count; index++)
			{
				height += this.OutputContainer.GetChildren()[index].Height;
			}
			// The container only grows to fit its lines and is never shrunk here.
			if (height > this.OutputContainer.Height)
			{
				this.OutputContainer.Height = height;
			}

			// Lines are stacked from the bottom: the last child sits on the container's bottom
			// edge and earlier ones go above it. Example: a container of height 100 with two lines
			// of 20 puts the last line at Y 80 and the first at Y 60.
			float carretHeight = this.OutputContainer.Height;
			for (int index = this.OutputContainer.GetChildren().Count - 1; index >= 0; index--)
			{
				AgeTransform child = this.OutputContainer.GetChildren()[index];
				child.Y = carretHeight - child.Height;
				carretHeight -= child.Height;
			}

			this.OutputScrollview.ResetDown();
		}


		protected override IEnumerator OnHide(bool instant)
		{
			yield return base.OnHide(instant);
		}

		protected override IEnumerator OnLoad()
		{
			yield return base.OnLoad();
			this.CommandService = Services.GetService<ICommandService>();
			if (this.CommandService != null)
			{
				this.CommandService.Output += CommandService_Output;
			}
			this.carret = 0;
			this.commandList = new List<string>();
			// Input is limited to the characters of a localized string.
			this.InputTextfield.ValidChars = AgeLocalizer.Instance.LocalizeString("%ConsoleValidChars");
			Cyrotor.Diagnostics.Diagnostics.MessageLogged += new Cyrotor.Diagnostics.MessageLoggedEventHandler(this.Diagnostics_MessageLogged);
		}

		protected override void OnUnload()
		{
			this.commandList = null;
			if (this.CommandService != null)
			{
				this.CommandService.Output -= CommandService_Output;
				this.CommandService = null;
			}
			Cyrotor.Diagnostics.Diagnostics.MessageLogged -= new Cyrotor.Diagnostics.MessageLoggedEventHandler(this.Diagnostics_MessageLogged);
			this.OutputContainer.DestroyAllChildren();
			base.OnUnload();
		}

		protected override IEnumerator OnShow(params object[] parameters)
		{
			yield return base.OnShow(parameters);
			// Validation is detached while showing and re-attached one frame later by
			// ActivateConsoleAtEndOfFrame, so it cannot fire during the frame in which the console
			// opens.
			this.InputTextfield.OnValidateObject = null;
			this.InputLabel.Text = string.Empty;
			AgeManager.Instance.FocusedControl = this.InputTextfield;
			this.RefreshContent();
			base.StartCoroutine("ActivateConsoleAtEndOfFrame");
		}

		private void AddLine(string content)
		{
			// Above MaxLines no new object is made. Each line takes the next line's text and the
			// last line gets the new content, so the oldest text drops out. Because of the strict
			// comparison, the list stops at MaxLines + 1 line objects.
			if (this.OutputContainer.GetChildren().Count > ConsolePanel.MaxLines)
			{
				for (int i = 0; i < this.OutputContainer.GetChildren().Count - 1; i++)
				{
					this.OutputContainer.GetChildren()[i].Height = 0f;
					this.OutputContainer.GetChildren()[i].GetComponent<AgePrimitiveLabel>().ForceText(this.OutputContainer.GetChildren()[i + 1].GetComponent<AgePrimitiveLabel>().Text);
				}
				this.OutputContainer.GetChildren()[this.OutputContainer.GetChildren().Count - 1].Height = 0f;
				this.OutputContainer.GetChildren()[this.OutputContainer.GetChildren().Count - 1].GetComponent<AgePrimitiveLabel>().ForceText(content);
			}
			else
			{
				// Line names use three digits; for example, Line007 is the eighth line.
				AgeTransform a = this.OutputContainer.InstanciateChild(this.ConsoleLinePrefab, "Line" + this.OutputContainer.GetChildren().Count.ToString("D3"));
				a.Height = 0f;
				a.GetComponent<AgePrimitiveLabel>().Text = content;
			}
			this.RefreshContent();
		}

		private void CommandService_Output(object sender, CommandOutputEventArgs e)
		{
			if (e.Output.Length > 0)
			{
				this.AddLine(e.Output);
			}
		}

		private void Diagnostics_MessageLogged(Cyrotor.Diagnostics.LogMessage message)
		{
			// Log messages are ignored while the panel or its transform is disabled. Command
			// output has no such check.
			if (!base.enabled)
			{
				return;
			}
			if (!base.AgeTransform.enabled)
			{
				return;
			}
			if ((message.Flags & Stdout.Flag) != 0 && !string.IsNullOrEmpty(message.Message))
			{
				this.AddLine(message.Message);
			}
		}
		private void OnActivateCB(GameObject obj)
		{
			if (base.IsVisible)
			{
				this.Hide(false);
			}
		}

		private void OnFocusLostCB(GameObject obj)
		{
			// Losing input focus closes the console, but only once the panel has been initialized.
			if (base.HasBeenInitialized)
			{
				this.Hide(false);
			}
		}

		private void OnHistoryDownCB(GameObject obj)
		{
			if (this.carret < this.commandList.Count - 1)
			{
				this.carret++;
				this.InputTextfield.ReplaceInputText(this.commandList[this.carret]);
			}
		}

		private void OnHistoryUpCB(GameObject obj)
		{
			if (this.carret > 0)
			{
				this.carret--;
				this.InputTextfield.ReplaceInputText(this.commandList[this.carret]);
			}
		}

		private void OnTabCB(GameObject obj)
		{
			if (this.InputLabel.Text == string.Empty)
			{
				return;
			}
			string candidate = this.InputLabel.Text.ToLower();
			List<string> autocompleteList = new List<string>();
			// An exact case-insensitive match wins at once and is written back in the command's
			// own casing. Otherwise, prefix matches are collected.
			foreach (Command command in this.CommandService.Commands)
			{
				if (command.Name.ToLower() == candidate)
				{
					this.InputTextfield.ReplaceInputText(command.Name);
					return;
				}
				if (command.Name.ToLower().StartsWith(candidate))
				{
					autocompleteList.Add(command.Name);
				}
			}
			if (autocompleteList.Count == 1)
			{
				this.InputTextfield.ReplaceInputText(autocompleteList[0]);
			}
			else if (autocompleteList.Count > 1)
			{
				// With several matches, the input is extended to their longest common prefix,
				// found by comparing every match with the shortest one from the end of the typed
				// text onward. Example: "sh" with "showfps" and "showgrid" differs at index 4,
				// giving "show". If the shortest match is a prefix of all the others, nothing is
				// replaced.
				string shortestAutocomplete = (from command in autocompleteList
											  orderby command.Length ascending
											  select command).First<string>();
				for (int i = candidate.Length; i < shortestAutocomplete.Length; i++)
				{
					for (int j = 0; j < autocompleteList.Count; j++)
					{
						if (autocompleteList[j][i].ToString().ToLower() != shortestAutocomplete[i].ToString().ToLower())
						{
							this.InputTextfield.ReplaceInputText(shortestAutocomplete.Substring(0, i));
							return;
						}
					}
				}
			}
		}

		private void OnValidateCB(GameObject obj)
		{
			if (this.InputLabel.Text != string.Empty)
			{
				// When Execute returns false, the typed text is echoed as an output line.
				if (!this.CommandService.Execute(this.InputLabel.Text))
				{
					this.AddLine(this.InputLabel.Text);
				}
				// The oldest entry is dropped before duplicates are removed. A full history whose
				// new text was also a duplicate therefore ends one entry below MaxHistory.
				if (this.commandList.Count >= ConsolePanel.MaxHistory)
				{
					this.commandList.RemoveAt(0);
				}
				// A repeated command moves to the end of the history instead of appearing twice.
				int i = this.commandList.FindIndex((string command) => command == this.InputLabel.Text);
				if (i != -1)
				{
					this.commandList.RemoveAt(i);
				}
				this.commandList.Add(this.InputLabel.Text);
				this.carret = this.commandList.Count;
				this.InputLabel.Text = string.Empty;
			}
			else if (base.IsVisible)
			{
				AgeManager.Instance.FocusedControl = null;
			}
		}
		private IEnumerator ActivateConsoleAtEndOfFrame()
		{
			yield return null;
			this.InputTextfield.OnValidateObject = base.gameObject;
		}
	#endregion
}
