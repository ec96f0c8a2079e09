/// <summary>
/// A job callback that reports whether it is still running, has succeeded or has failed.
/// </summary>
public delegate SynchronousJobState SynchronousJob();
