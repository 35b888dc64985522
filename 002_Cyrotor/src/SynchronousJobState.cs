/// <summary>
/// Job state: Running, Success or Failure; Running is 0 and therefore the default.
/// </summary>
public enum SynchronousJobState
{
	Running,
	Success,
	Failure
}
