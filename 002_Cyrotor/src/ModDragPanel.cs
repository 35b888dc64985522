/*
 * Acts as a floating proxy for dragging a ModuleLine to a new rank in a list of GuiModule entries.
 * Arm copies the dragged line's texts into a private copy built in OnLoad. Moving and
 * MovedBeyongThreshold keep the proxy centred on the cursor. ValidateDrag swaps the two affected
 * list entries and ends the drag. DragStatus moves from NONE to ARMED to MOVED, and CancelDrag
 * returns it to NONE.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ModDragPanel : GuiPanel
{
    public Transform ModuleLinePrefab;
    public float MarginInQueue = 3f;

    private ModuleLine moduleLine;
    private ModuleLine referenceModuleLine;
    /// <summary>
    /// Set in OnLoad and cleared in OnUnload, so Arm knows whether the proxy line exists yet.
    /// </summary>
    private bool armLoaded;

    public QueueDragStatus DragStatus { get; private set; }

    /// <summary>
    /// Loads the panel on first use. It only arms the drag; the panel stays hidden until
    /// MovedBeyongThreshold.
    /// </summary>
    public void Arm(ModuleLine item)
    {
        if (!this.armLoaded)
        {
            this.Load();
        }
        this.DragStatus = QueueDragStatus.ARMED;
        this.moduleLine.Name.GetComponent<AgePrimitiveLabel>().Text = item.Name.GetComponent<AgePrimitiveLabel>().Text;
        this.moduleLine.Description.GetComponent<AgePrimitiveLabel>().Text = item.Description.GetComponent<AgePrimitiveLabel>().Text;
        this.referenceModuleLine = item;
    }

    public void CancelDrag()
    {
        this.Hide(false);
        this.DragStatus = QueueDragStatus.NONE;
        this.referenceModuleLine = null;
    }

    public void Moving()
    {
        // Centres the panel on the cursor. For example, a cursor x of 500 and a width of 206 give
        // X = 397.
        base.AgeTransform.X = AgeManager.Instance.Cursor.x - 0.5f * base.AgeTransform.Width;
        base.AgeTransform.Y = AgeManager.Instance.Cursor.y - 0.5f * base.AgeTransform.Height;
    }

    public void MovedBeyongThreshold()
    {
        this.Show();
        // Disabling the proxy keeps it from taking input meant for the drop targets beneath the
        // cursor.
        base.AgeTransform.Enable = false;
        base.AgeTransform.X = AgeManager.Instance.Cursor.x - 0.5f * base.AgeTransform.Width;
        base.AgeTransform.Y = AgeManager.Instance.Cursor.y - 0.5f * base.AgeTransform.Height;
        if (this.referenceModuleLine != null)
        {
            this.referenceModuleLine.SendMessage("OnResetInteraction", SendMessageOptions.DontRequireReceiver);
        }
        this.DragStatus = QueueDragStatus.MOVED;
    }

    /// <summary>
    /// Requires a prior Arm, since the reference line's Rank is read. Entries are swapped, not
    /// shifted: moving rank 2 to rank 5 exchanges entries 2 and 5 and leaves 3 and 4 in place.
    /// </summary>
    public void ValidateDrag(AgeTransform lockedTable, int newRank, List<GuiModule> enabledGuiModules)
    {
        if (newRank != this.referenceModuleLine.Rank)
        {
            lockedTable.Enable = true; // Have to unlock interactions on table since order change.
            GuiModule swap = enabledGuiModules[this.referenceModuleLine.Rank];
            enabledGuiModules[this.referenceModuleLine.Rank] = enabledGuiModules[newRank];
            enabledGuiModules[newRank] = swap;
        }
        this.CancelDrag();
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        this.armLoaded = true;
        base.AgeTransform.NoOverroll = true;
        base.AgeTransform.CoversMouse = false;
        Transform newItem = Object.Instantiate<Transform>(this.ModuleLinePrefab);
        newItem.name = "1DragItem";
        newItem.parent = base.AgeTransform.transform;
        AgeTransform item = newItem.GetComponent<AgeTransform>();
        item.Init();
        this.moduleLine = newItem.GetComponent<ModuleLine>();
        // The panel is the line's size plus a margin on each side. For example, a 300 by 40 line
        // with a margin of 3 gives 306 by 46, with the line placed at (3, 3).
        base.AgeTransform.Width = item.Width + 2f * this.MarginInQueue;
        base.AgeTransform.Height = item.Height + 2f * this.MarginInQueue;
        item.X = this.MarginInQueue;
        item.Y = this.MarginInQueue;
        base.AgeTransform.Z = 0.99f;
        // Starts hidden in the NONE state until the first Arm.
        this.CancelDrag();
    }

    protected override void OnUnload()
    {
        Object.DestroyObject(this.moduleLine.gameObject);
        // Clearing the flag makes the next Arm load the panel again and rebuild the destroyed
        // line.
        this.armLoaded = false;
        base.OnUnload();
    }
}
