/*
 * A cursor target for tests that refuses highlighting or selection by the game object's name and
 * otherwise allows both.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.View;

public class TestCursorTarget : CursorTarget
{
    protected override IEnumerator Start()
    {
        yield return base.Start();

        // The handler is attached only after the base start-up and does nothing.
        this.SelectionChanged += new System.EventHandler<CursorTargetEventArgs>(this.TestCursorTarget_StateChanged);
    }

    private void TestCursorTarget_StateChanged(object sender, CursorTargetEventArgs e)
    {
    }

    /// <summary>
    /// Only the exact name "Unhilightable Object" is refused; any other name is allowed.
    /// </summary>
    public override bool ValidateHighlight()
    {
        switch (base.transform.gameObject.name)
        {
            case "Unhilightable Object":
                return false;
        }
        return true;
    }

    public override bool ValidateSelection()
    {
        switch (base.transform.gameObject.name)
        {
            case "Unselectable Object":
                return false;
        }
        return true;
    }
}
