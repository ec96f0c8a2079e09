/// <summary>
/// Luxury-resource panel; all its behaviour comes from NotificationPanelResourceDiscovered.
/// </summary>
public class NotificationPanelResourceTypeLuxuryDiscovered : NotificationPanelResourceDiscovered
{
}
