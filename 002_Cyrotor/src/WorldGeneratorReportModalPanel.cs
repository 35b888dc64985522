/*
 * Shows a scrollable list of world generator error messages, with buttons to continue, quit the
 * application or copy every message to the clipboard. OnShow turns its first parameter into
 * strings, and RefreshContent lays out one table line per string through a delegate created in
 * OnLoad. OnLoad must therefore run before any refresh.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class WorldGeneratorReportModalPanel : GuiModalPanel {
    public Transform WorldGeneratorReportLinePrefab;
    public AgeControlScrollView WorldGeneratorReportSW;
    public AgeTransform WorldGeneratorReportTable;
    public AgeControlButton ContinueButton;
    public AgeControlButton ExitButton;
    private AgeTransform.RefreshTableItem<string> refreshErrorLineDelegate;
    private TextEditor textEditor;
    private List<string> errors = new List<string>();

    private TextEditor TextEditor {
        get {
            // The editor is created on first use and reused for every later copy.
            if (this.textEditor == null) {
                this.textEditor = new TextEditor();
                this.textEditor.text = string.Empty;
            }
            return this.textEditor;
        }
    }

    public override void RefreshContent() {
        base.RefreshContent();
        this.WorldGeneratorReportTable.Height = 0f;
        // One line per error is reserved from the prefab, and each is then filled by
        // RefreshErrorLine.
        this.WorldGeneratorReportTable.ReserveChildren(this.errors.Count, this.WorldGeneratorReportLinePrefab, "WorldGeneratorReportLine");
        this.WorldGeneratorReportTable.RefreshChildrenIList<string>(this.errors, this.refreshErrorLineDelegate, true, false);
    }

    protected override IEnumerator OnShow(params object[] parameters) {
        yield return base.OnShow(parameters);
        // With no parameters the earlier messages stay and the table is not refreshed.
        if (parameters.Length <= 0) {
            yield break;
        }
        // parameters[0] must be a non-null IEnumerable. Each item, of any type, becomes one line
        // through ToString.
        this.errors = (from x in ((IEnumerable)parameters[0]).Cast<object>()
        select x.ToString()).ToList<string>();
        if (this.errors == null) {
            this.Hide(false);
            yield break;
        }
        this.RefreshContent();
        yield break;
    }

    protected override IEnumerator OnLoad() {
        yield return base.OnLoad();
        this.refreshErrorLineDelegate = new AgeTransform.RefreshTableItem<string>(this.RefreshErrorLine);
        yield break;
    }

    private void RefreshErrorLine(AgeTransform tableitem, string error, int index) {
        tableitem.StartNewMesh = true;
        // The line prefab must carry a WorldGeneratorReportLine component, because the result is
        // used without a null check.
        WorldGeneratorReportLine reportLine = tableitem.GetComponent<WorldGeneratorReportLine>();
        reportLine.Label.Text = error;
        reportLine.AgeTransform.Enable = true;
    }

    private void OnContinueCB(GameObject obj) {
        this.Hide(false);
    }

    private void OnCopyToClipBoardCB(GameObject obj) {
        StringBuilder value = new StringBuilder();
        if (this.errors != null) {
            foreach (string error in this.errors) {
                value.AppendLine(error);
            }
        }
        // Unity's TextEditor reaches the system clipboard by selecting its whole text and copying
        // it. A missing error list copies an empty string.
        this.TextEditor.text = value.ToString();
        this.TextEditor.SelectAll();
        this.TextEditor.Copy();
    }

    private void OnQuitCB(GameObject obj) {
        global::Cyrotor.Unity.Framework.Application.Quit();
    }
}
