using System;
/// <summary>
/// Contains information about the visibility refreshed event
/// </summary>
public class VisibilityRefreshedEventArgs : EventArgs
{
    /// <summary>
    /// Initializes a new instance of the <see cref="VisibilityRefreshedEventArgs"/> class
    /// </summary>
    public VisibilityRefreshedEventArgs(Empire empire)
    {
        // Stored as given, with no null check, so a handler may receive a null empire.
        this.Empire = empire;
    }
    /// <summary>
    /// Gets the <see cref="Empire"/>
    /// </summary>
    public Empire Empire { get; private set; }
}
