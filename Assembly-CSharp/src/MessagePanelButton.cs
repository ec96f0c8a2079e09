/*
 * Immutable pair of label text and optional texture for a message panel button. The text-only
 * constructor leaves Image null, and the image-only constructor uses an empty label.
 */
using UnityEngine;

public struct MessagePanelButton
{
	public MessagePanelButton(string text)
	{
		this.Image = null;
		this.Text = text;
	}

	public MessagePanelButton(string text, Texture2D image)
	{
		this.Text = text;
		this.Image = image;
	}

	public MessagePanelButton(Texture2D image)
	{
		this.Image = image;
		this.Text = string.Empty;
	}

	public Texture2D Image
	{
		get;
		private set;
	}

	public string Text
	{
		get;
		private set;
	}
}
