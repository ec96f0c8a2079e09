/*
 * Singleton modal dialog that shows a message with up to two buttons and reports the clicked
 * choice through a handler the caller supplies. Show hides both button slots, fills them for the
 * button mode from caller buttons or the defaults built in Start, and lays them out. It then sizes
 * and tints the panel from the message and type. Button 1 maps to Ok, Retry or Yes, and button 2
 * maps to Cancel or No. ShowWithTimeout adds a countdown coroutine that acts as button 2 when it
 * reaches zero, and every Show and every button press stops that coroutine.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;

public class MessagePanel : GuiModalPanel
{
	public const float WideWidth = 800f;
	public const float StandardWidth = 600f;
	public const float TallHeight = 600f;
	public const float StandardHeight = 150f;
	public const float Margin = 2f;

	public MessagePanel.MessagePanelBackgroundProperties ShapeProperties;
	public MessagePanel.MessagePanelTextProperties TextProperties;
	public MessagePanel.MessagePanelInputProperties InputProperties;
	public MessagePanel.MessagePanelButtonsProperties ButtonsProperties;
	public Texture2D DefaultOkTexture;
	public Texture2D DefaultCancelTexture;

	/// <summary>
	/// Holds the first wrapped line of the label that ShowButton measured last.
	/// </summary>
	private string temp = string.Empty;
	private MessagePanelButton defaultCancelButton;
	private MessagePanelButton defaultNoButton;
	private MessagePanelButton defaultOkButton;
	private MessagePanelButton defaultRetryButton;
	private MessagePanelButton defaultYesButton;

	/// <summary>
	/// Assigned in Awake, so it refers to the most recently awakened panel.
	/// </summary>
	public static MessagePanel Instance
	{
		get;
		private set;
	}

	public delegate void EventHandler(object sender, MessagePanelResultEventArgs e);

	[Serializable]
	public class MessagePanelButtonProperties
	{
		public AgeControlButton Button;
		public AgePrimitiveLabel Label;
		public AgePrimitiveImage Image;
	}

	[Serializable]
	public class MessagePanelButtonsProperties
	{
		/// <summary>
		/// Slot 0 carries Ok, Retry or Yes, and slot 1 carries Cancel or No. Show reads slot 1's
		/// button directly, so the array needs at least two entries.
		/// </summary>
		public MessagePanel.MessagePanelButtonProperties[] ButtonProperties = new MessagePanel.MessagePanelButtonProperties[2];
	}

	[Serializable]
	public class MessagePanelBackgroundProperties
	{
		public AgeTransform WidthShape;
		public AgePrimitiveImage TypeBackground;
		public Color[] TypeColors;
	}

	[Serializable]
	public class MessagePanelTextProperties
	{
		public AgePrimitiveLabel Label;
	}

	[Serializable]
	public class MessagePanelInputProperties
	{
		public AgeControlTextField TextField;
	}

	/// <summary>
	/// Countdown settings handed to RefreshTimeout through StartCoroutine's single object argument.
	/// </summary>
	private class TimeoutInfo
	{
		public int Duration;
		public string Message;
		public string Caption;
	}

	private MessagePanelButtons ActiveButtons
	{
		get;
		set;
	}

	private MessagePanel.EventHandler ActiveEventHandler
	{
		get;
		set;
	}

	/// <summary>
	/// In Ok mode a cancel request confirms through button 1, and in the two-button modes it
	/// answers Cancel or No through button 2. Any other mode does nothing but still reports the
	/// request as handled.
	/// </summary>
	public override bool HandleCancelRequest()
	{
		switch (this.ActiveButtons)
		{
			case MessagePanelButtons.Ok:
				this.OnButton1CB(null);
				break;
			case MessagePanelButtons.OkCancel:
			case MessagePanelButtons.RetryCancel:
			case MessagePanelButtons.YesNo:
				this.OnButton2CB(null);
				break;
		}
		return true;
	}

	public void Show(string message, MessagePanel.EventHandler eventHandler, MessagePanelType type)
	{
		this.Show(message, string.Empty, MessagePanelButtons.Ok, eventHandler, type, new MessagePanelButton[0]);
	}

	public void Show(string message, string caption, MessagePanel.EventHandler eventHandler, MessagePanelType type)
	{
		this.Show(message, caption, MessagePanelButtons.Ok, eventHandler, type, new MessagePanelButton[0]);
	}

	public void Show(string message, string caption, MessagePanelButtons buttons, MessagePanel.EventHandler eventHandler, MessagePanelType type, params MessagePanelButton[] messagePanelButtons)
	{
		// Stops a countdown left by an earlier ShowWithTimeout, so a plain Show never auto-closes
		// from an old timer.
		base.StopCoroutine("RefreshTimeout");
		this.ActiveButtons = buttons;
		this.ActiveEventHandler = eventHandler;
		// Every slot is hidden first, so slots the new mode does not use stay hidden.
		for (int i = 0; i < this.ButtonsProperties.ButtonProperties.Length; i++)
		{
			if (this.ButtonsProperties.ButtonProperties[i].Button != null)
			{
				this.ButtonsProperties.ButtonProperties[i].Button.AgeTransform.Visible = false;
			}
		}
		switch (buttons)
		{
			case MessagePanelButtons.Ok:
				this.ShowButton(0, messagePanelButtons, this.defaultOkButton);
				break;
			case MessagePanelButtons.OkCancel:
				this.ShowButton(0, messagePanelButtons, this.defaultOkButton);
				this.ShowButton(1, messagePanelButtons, this.defaultCancelButton);
				break;
			case MessagePanelButtons.RetryCancel:
				this.ShowButton(0, messagePanelButtons, this.defaultRetryButton);
				this.ShowButton(1, messagePanelButtons, this.defaultCancelButton);
				break;
			case MessagePanelButtons.YesNo:
				this.ShowButton(0, messagePanelButtons, this.defaultYesButton);
				this.ShowButton(1, messagePanelButtons, this.defaultNoButton);
				break;
		}
		// With two buttons, the first sits at the left edge. With one button, it is centred by
		// anchoring at 50% and shifting left by half the width ShowButton just set; for example, a
		// width of 200 gives an offset of -100.
		if (this.ButtonsProperties.ButtonProperties[1].Button.AgeTransform.Visible)
		{
			this.ButtonsProperties.ButtonProperties[0].Button.AgeTransform.PercentLeft = 0f;
			this.ButtonsProperties.ButtonProperties[0].Button.AgeTransform.PixelOffsetLeft = 0f;
		}
		else
		{
			this.ButtonsProperties.ButtonProperties[0].Button.AgeTransform.PercentLeft = 50f;
			this.ButtonsProperties.ButtonProperties[0].Button.AgeTransform.PixelOffsetLeft = -0.5f * this.ButtonsProperties.ButtonProperties[0].Button.AgeTransform.Width;
		}
		// The text field is always hidden here, which also sets the message to middle-centre
		// alignment.
		this.ShowInput(false);
		this.SetContent(message, caption, type);
		base.Show(new object[0]);
	}

	public void ShowWithTimeout(string message, MessagePanel.EventHandler eventHandler, MessagePanelType type, int timeout)
	{
		this.ShowWithTimeout(message, string.Empty, MessagePanelButtons.Ok, eventHandler, type, timeout, new MessagePanelButton[0]);
	}

	public void ShowWithTimeout(string message, string caption, MessagePanel.EventHandler eventHandler, MessagePanelType type, int timeout)
	{
		this.ShowWithTimeout(message, caption, MessagePanelButtons.Ok, eventHandler, type, timeout, new MessagePanelButton[0]);
	}

	public void ShowWithTimeout(string message, string caption, MessagePanelButtons buttons, MessagePanel.EventHandler eventHandler, MessagePanelType type, int timeout, params MessagePanelButton[] messagePanelButtons)
	{
		// Show runs first because it stops any running countdown; starting the coroutine before it
		// would cancel the countdown at once.
		this.Show(message, caption, buttons, eventHandler, type, messagePanelButtons);
		base.StartCoroutine("RefreshTimeout", new MessagePanel.TimeoutInfo
		{
			Duration = timeout,
			Message = message,
			Caption = caption
		});
	}

	protected override void Awake()
	{
		base.Awake();
		MessagePanel.Instance = this;
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		yield break;
	}

	protected override IEnumerator Start()
	{
		yield return base.Start();
		// The default buttons are created only here, after base.Start. Their labels are %-prefixed
		// keys; Cancel and No share the cancel texture, while Ok, Retry and Yes share the ok
		// texture.
		this.defaultCancelButton = new MessagePanelButton("%MessagePanel_Cancel", this.DefaultCancelTexture);
		this.defaultNoButton = new MessagePanelButton("%MessagePanel_No", this.DefaultCancelTexture);
		this.defaultOkButton = new MessagePanelButton("%MessagePanel_Ok", this.DefaultOkTexture);
		this.defaultRetryButton = new MessagePanelButton("%MessagePanel_Retry", this.DefaultOkTexture);
		this.defaultYesButton = new MessagePanelButton("%MessagePanel_Yes", this.DefaultOkTexture);
		yield break;
	}

	/// <summary>
	/// Reports Ok for the Ok and OkCancel modes, and Retry or Yes for the others, then stops any
	/// countdown and hides. With no handler it only hides.
	/// </summary>
	private void OnButton1CB(GameObject obj)
	{
		if (this.ActiveEventHandler != null)
		{
			switch (this.ActiveButtons)
			{
				case MessagePanelButtons.Ok:
				case MessagePanelButtons.OkCancel:
					this.ActiveEventHandler(this, new MessagePanelResultEventArgs(MessagePanelResult.Ok));
					break;
				case MessagePanelButtons.RetryCancel:
					this.ActiveEventHandler(this, new MessagePanelResultEventArgs(MessagePanelResult.Retry));
					break;
				case MessagePanelButtons.YesNo:
					this.ActiveEventHandler(this, new MessagePanelResultEventArgs(MessagePanelResult.Yes));
					break;
			}
		}
		base.StopCoroutine("RefreshTimeout");
		this.Hide(false);
	}

	/// <summary>
	/// Reports Cancel or No. In Ok mode no result is raised and the panel just hides. The countdown
	/// also ends here when it expires.
	/// </summary>
	private void OnButton2CB(GameObject obj)
	{
		if (this.ActiveEventHandler != null)
		{
			switch (this.ActiveButtons)
			{
				case MessagePanelButtons.OkCancel:
				case MessagePanelButtons.RetryCancel:
					this.ActiveEventHandler(this, new MessagePanelResultEventArgs(MessagePanelResult.Cancel));
					break;
				case MessagePanelButtons.YesNo:
					this.ActiveEventHandler(this, new MessagePanelResultEventArgs(MessagePanelResult.No));
					break;
			}
		}
		base.StopCoroutine("RefreshTimeout");
		this.Hide(false);
	}

	private IEnumerator RefreshTimeout(object timeoutInfoObject)
	{
		MessagePanel.TimeoutInfo timeoutInfo = timeoutInfoObject as MessagePanel.TimeoutInfo;
		// The message is re-localized on each tick, with $SecondsCount replaced by the count. For
		// example, a Duration of 3 shows 3, 2 and 1 for one second each and then acts as button 2.
		// A Duration of 0 or less skips the loop and closes at once.
		for (int secondsLeft = timeoutInfo.Duration; secondsLeft > 0; secondsLeft--)
		{
			this.TextProperties.Label.Text = AgeLocalizer.Instance.LocalizeString(timeoutInfo.Message).Replace("$SecondsCount", secondsLeft.ToString());
			this.TextProperties.Label.ComputeText();
			yield return new WaitForSeconds(1f);
		}
		this.OnButton2CB(null);
		yield break;
	}

	private void SetContent(string message, string caption, MessagePanelType type)
	{
		// Tints only when the type's integer value indexes into TypeColors; otherwise the previous
		// tint stays.
		if (this.ShapeProperties.TypeBackground != null && (int)type < this.ShapeProperties.TypeColors.Length)
		{
			this.ShapeProperties.TypeBackground.TintColor = this.ShapeProperties.TypeColors[(int)type];
		}
		// An empty message leaves the previous label text in place, and the height below is still
		// computed from that text.
		if (this.TextProperties.Label != null && !string.IsNullOrEmpty(message))
		{
			this.TextProperties.Label.Text = message;
			this.TextProperties.Label.ComputeText();
		}
		if (base.mainPanelTransform != null && this.ShapeProperties.WidthShape != null)
		{
			this.ShapeProperties.WidthShape.Width = 600f;
			base.mainPanelTransform.Height = 150f;
			if (this.TextProperties.Label != null)
			{
				// Text height counts one extra line. If it exceeds half of the 150 base height,
				// the panel becomes twice the text height. For example, 3 lines at 20 px give 80,
				// which is more than 75, so the height becomes 160 and the top offset -80.
				float textHeight = (this.TextProperties.Label.TextLines.Count + 1) * this.TextProperties.Label.Font.LineHeight;
				if (textHeight > base.mainPanelTransform.Height * 0.5f)
				{
					base.mainPanelTransform.Height = 2f * textHeight;
				}
			}
			// The negative half-size offsets centre the panel on its anchor.
			this.ShapeProperties.WidthShape.PixelOffsetLeft = -this.ShapeProperties.WidthShape.Width * 0.5f;
			base.mainPanelTransform.PixelOffsetTop = -base.mainPanelTransform.Height * 0.5f;
		}
	}

	private void ShowInput(bool visible)
	{
		// With the input field shown the message anchors to the top; otherwise it is centred.
		this.TextProperties.Label.Alignement = (visible ? AgeTextAnchor.UpperCenter : AgeTextAnchor.MiddleCenter);
		this.InputProperties.TextField.AgeTransform.Visible = visible;
	}

	private void ShowButton(int button, MessagePanelButton[] buttons, MessagePanelButton defaultButton)
	{
		// A caller button at the same index replaces the default. For example, passing one button
		// in OkCancel mode replaces Ok and keeps the default Cancel.
		MessagePanelButton messagePanelButton = defaultButton;
		if (button < buttons.Length)
		{
			messagePanelButton = buttons[button];
		}
		if (button < this.ButtonsProperties.ButtonProperties.Length)
		{
			MessagePanel.MessagePanelButtonProperties messagePanelButtonProperties = this.ButtonsProperties.ButtonProperties[button];
			if (messagePanelButtonProperties.Button != null)
			{
				messagePanelButtonProperties.Button.AgeTransform.Visible = true;
				if (messagePanelButtonProperties.Label != null)
				{
					messagePanelButtonProperties.Label.Text = messagePanelButton.Text;
					messagePanelButtonProperties.Label.ComputeText();
					if (messagePanelButtonProperties.Label.TextLines.Count > 0)
					{
						this.temp = messagePanelButtonProperties.Label.TextLines[0];
						// Width is the label's left margin plus the width of the first wrapped
						// line only.
						messagePanelButtonProperties.Button.AgeTransform.Width = messagePanelButtonProperties.Label.AgeTransform.PixelMarginLeft + messagePanelButtonProperties.Label.Font.ComputeTextWidth(this.temp, false, false);
					}
				}
				if (messagePanelButtonProperties.Image != null)
				{
					messagePanelButtonProperties.Image.Image = messagePanelButton.Image;
				}
			}
		}
	}
}
