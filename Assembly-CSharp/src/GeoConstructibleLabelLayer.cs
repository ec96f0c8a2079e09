/*
 * Declares an empty layer type that adds nothing to Layer.
 */
using Cyrotor.Unity.Gui;

public class GeoConstructibleLabelLayer : Layer
{
}
