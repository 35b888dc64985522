/*
 * Runs the Amas test routine once when the behaviour starts; Update is empty.
 */
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.Framework;

public class AmasTest : Behaviour
{
  protected override System.Collections.IEnumerator Start()
  {
    Amas.TestAVT();
    yield break;
  }

  protected virtual void Update()
  {
  }
}
