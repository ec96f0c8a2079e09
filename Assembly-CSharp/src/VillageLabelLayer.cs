/*
 * Declares an empty Layer type; the label panel looks it up by type to follow its fades.
 */
using Cyrotor.Unity.Gui;

public class VillageLabelLayer : Layer
{
}
