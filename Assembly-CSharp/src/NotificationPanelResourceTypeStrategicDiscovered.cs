/*
 * Strategic-resource panel; all its behaviour comes from NotificationPanelResourceDiscovered.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationPanelResourceTypeStrategicDiscovered : NotificationPanelResourceDiscovered
{
}
