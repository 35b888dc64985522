/// <summary>
/// A parameterless job that returns a SynchronousJobState each time it is called.
/// </summary>
public delegate SynchronousJobState SynchronousJob();
