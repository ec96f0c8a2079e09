/*
 * XML-serialized GUI element that carries the number of a technology era.
 */
using Cyrotor.Unity.Gui;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Xml;
using UnityEngine;
using System.Xml.Serialization;


	public class TechnologyEraGuiElement : GuiElement
	{
		[XmlElement("TechnologyEraNumber")]
		public int TechnologyEraNumber
		{
			get;
			set;
		}
	}
