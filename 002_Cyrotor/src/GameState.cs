/*
 * Empty finite state subclass that adds no behaviour to FiniteState.
 */
using Cyrotor.Unity.Framework;

public class GameState : FiniteState
{
}
