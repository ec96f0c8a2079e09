/*
 * Science constructible for a technology era, with its number read from an XML attribute and its
 * category set in the constructor.
 */
using System;
using System.Xml.Serialization;


[Serializable]
public class TechnologyEraDefinition : DepartmentOfScience.ConstructibleElement
{
  public static readonly Cyrotor.StaticString ReadOnlyCategory = "TechnologyEra";

  [XmlAttribute("TechnologyEraNumber")]
  public int TechnologyEraNumber  { get; set; }

  public TechnologyEraDefinition()
  {
    Category = TechnologyEraDefinition.ReadOnlyCategory;
  }
}
