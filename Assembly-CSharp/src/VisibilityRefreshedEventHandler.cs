/// <summary>
/// Event handler signature that takes the sender and VisibilityRefreshedEventArgs.
/// </summary>
public delegate void VisibilityRefreshedEventHandler(object sender, VisibilityRefreshedEventArgs args);
