/*
 * Game-specific application state that adds nothing to the framework's finite state.
 */
using Cyrotor.Unity.Framework;

public class ApplicationState : FiniteState
{
  public ApplicationState()
  {
  }
}
