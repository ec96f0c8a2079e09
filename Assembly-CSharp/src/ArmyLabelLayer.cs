/*
 * Layer subtype that lets the army label panel find this layer by type.
 */
using Cyrotor.Path;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;
using UnityEngine;

public class ArmyLabelLayer : Layer
{
}
