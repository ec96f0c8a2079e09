/*
 * An XML colour palette type that adds no members of its own.
 */
using Cyrotor.Unity.Xml;

using UnityEngine;

public class Palette : XmlColorPalette
{
    #region Constructor
    public Palette()
    {
    }
    #endregion
}
