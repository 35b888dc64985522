using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;
using System.Collections;
using UnityEngine;

public class WorldQuickStart : Cyrotor.Unity.Framework.Behaviour
{
    /// <summary>
    /// Waits one second, then asks the view service to change to WorldView.
    /// </summary>
    protected override IEnumerator Start()
    {
        yield return new WaitForSeconds(1f);
        IViewService service = Services.GetService<IViewService>();
        Diagnostics.Assert(service != null);
        service.PostViewChange(typeof(WorldView));
        yield return null;
    }
}
