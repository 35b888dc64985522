/// <summary>
/// Handler signature taking a sender object and VisibilityRefreshedEventArgs.
/// </summary>
public delegate void VisibilityRefreshedEventHandler(object sender, VisibilityRefreshedEventArgs args);
