/*
 * A datatable entry, read from XML, that gives a cursor's image path and its hot spot in pixels.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.Gui;
using UnityEngine;




public class GuiCursor : DatatableElement
{
	[XmlElement("HotSpot")]
	public GuiCursor.GuiCursorHotSpot HotSpot
	{
		get;
		set;
	}

	[XmlElement("Image")]
	public GuiCursor.GuiCursorImage Image
	{
		get;
		set;
	}

	[System.Serializable]
	public struct GuiCursorHotSpot
	{
		[XmlAttribute("X")]
		public int X;

		[XmlAttribute("Y")]
		public int Y;

		/// <summary>
		/// Lets a hot spot be used directly wherever a Vector2 is expected.
		/// </summary>
		public static implicit operator Vector2(GuiCursor.GuiCursorHotSpot hotSpot)
		{
			return new Vector2((float)hotSpot.X, (float)hotSpot.Y);
		}
	}

	[System.Serializable]
	public struct GuiCursorImage
	{
		[XmlAttribute("Path")]
		public string Path;
	}
}
