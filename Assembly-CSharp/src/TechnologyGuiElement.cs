/*
 * XML-serialized GUI element that places a technology at X and Y and points to its era by named
 * reference.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Xml;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;
using Cyrotor.Unity.Game;


	public class TechnologyGuiElement : GuiElement
	{


		[XmlElement("TechnologyEraReference")]
		public XmlNamedReference TechnologyEraReference
		{
			get;
			set;
		}


		[XmlAttribute]
		public float X
		{
			get;
			set;
		}


		[XmlAttribute]
		public float Y
		{
			get;
			set;
		}
	}
