/*
 * Draws one row of worker symbols for a city and keeps their hover highlight in step with the
 * pointer. RefreshContent must run first, since it stores the drag panel that OnEnterSymbol reads,
 * and it sizes the child list to the worker count. Entering a symbol marks it and every symbol
 * after it as hovered. Leaving clears only the symbols before whichever child is the active
 * control, or all of them when none is.
 */
using UnityEngine;
using Cyrotor;

public class WorkersGroup : MonoBehaviour
{
    public void OnEnterSymbol(WorkerSymbol symbol)
    {
        // Hover changes are skipped entirely while the drag panel is visible.
        if (!workersDragPanel.IsVisible)
        {
            bool active = false;
            for (int i = 0; i < this.WorkersTable.GetChildren().Count; i++)
            {
                if (this.WorkersTable.GetChildren()[i] == symbol.AgeTransform)
                {
                    active = true;
                }
                if (active)
                {
                    this.WorkersTable.GetChildren()[i].GetComponent<WorkerSymbol>().Hovered = true;
                }
            }
        }
    }

    public void OnLeaveSymbol(WorkerSymbol symbol)
    {
        bool active = false;
        for (int i = 0; i < this.WorkersTable.GetChildren().Count; i++)
        {
            if (AgeManager.Instance.ActiveControl == this.WorkersTable.GetChildren()[i])
            {
                active = true;
            }
            if (!active)
            {
                this.WorkersTable.GetChildren()[i].GetComponent<WorkerSymbol>().Hovered = false;
            }
        }
    }

    public const int MinHeight = 22;
    public AgeTransform WorkersTable;
    public AgeTransform ActiveHighlight;
    public StaticString WorkerType;
    public Transform WorkerSymbolPrefab;
    private StaticString symbolName = "Worker";
    private WorkersDragPanel workersDragPanel;

    public void RefreshContent(City city, int numWorkers, StaticString workerType, WorkersDragPanel dragPanel)
    {
        int efficiencyLimit = Mathf.RoundToInt(city.GetPropertyValue(SimulationProperties.PopulationEfficiencyLimit));
        this.WorkerType = workerType;
        this.workersDragPanel = dragPanel;
        this.ActiveHighlight.Visible = this.workersDragPanel.DragMoved;
        this.WorkersTable.Height = 22f;
        this.WorkersTable.ReserveChildren(numWorkers, this.WorkerSymbolPrefab, this.symbolName);
        // Counts down from the worker count, so with 4 workers the symbols receive 4, 3, 2 and 1
        // in order.
        int critical = numWorkers;
        for (int i = 0; i < this.WorkersTable.GetChildren().Count; i++)
        {
            AgeTransform ageTransform = this.WorkersTable.GetChildren()[i];
            if (i < numWorkers)
            {
                ageTransform.Alpha = 1f;
                ageTransform.Enable = !this.workersDragPanel.DragInProgress;
                // Workers at or past the rounded efficiency limit are flagged critical: with a
                // limit of 2 and 4 workers, indices 2 and 3 are critical.
                bool isCritical = i >= efficiencyLimit;
                ageTransform.GetComponent<WorkerSymbol>().RefreshContent(isCritical, this.WorkerType, 0, critical, this);
                critical--;
            }
            else
            {
                // Children beyond numWorkers are hidden and disabled instead of destroyed.
                ageTransform.Alpha = 0f;
                ageTransform.Enable = false;
            }
        }
        this.WorkersTable.DirtyPosition = true;
    }
}
