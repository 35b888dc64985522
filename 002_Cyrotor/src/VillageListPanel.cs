/*
 * Shows the converted villages of an empire as a table with one line per village, and keeps a
 * radio-style selection across the lines. Bind subscribes to the empire's Refreshed event and to
 * its converted-villages change event. While the panel is visible, either event rebuilds the table
 * through RefreshContent. A collection change also clears the selected village and sends
 * "OnVillagesCollectionChanged" to the refresh client. OnLoad fills the static district lists
 * shared by every VillageLine, OnLoadGame creates the row delegate that RefreshContent needs, and
 * OnShow reads the preselected village and selection client from its parameters.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using System.Collections;
using Cyrotor.Unity.Framework;
using System.ComponentModel;
using System;

public class VillageListPanel : GuiPanel
{

    #region Defines

    public const string LastSortString = "ZZZZZZZ";

    #endregion

    #region Inspector

    public AgeTransform Background;

    public AgeTransform TitleGroup;

    public Transform VillageLinePrefab;

    public Transform ResourceLeechPrefab;

    public AgeTransform VillagesTable;

    public SortButtonsContainer SortsContainer;

    #endregion

    #region Local variables

    private GameObject selectionClient;

    private bool readOnly;

    #endregion

    #region Delegates

    /// <summary>
    /// Set in OnLoadGame and cleared in OnUnloadGame; RefreshContent hands it to the table so that
    /// each row is filled by RefreshVillageLine.
    /// </summary>
    private AgeTransform.RefreshTableItem<Village> refreshVillageLineDelegate;

    public delegate int CompareLine(VillageLine l, VillageLine r);

    #endregion

    #region API

    public Empire Empire
    {
        get;
        private set;
    }

    public ReadOnlyCollection<Village> FilteredVillages { get; set; }

    public bool ReadOnly
    {
        get
        {
            return readOnly;
        }
        set
        {
            readOnly = value;
            // A new value rebuilds the table at once only while the panel is visible.
            if (IsVisible)
            {
                RefreshContent();
            }
        }
    }

    public GameObject RefreshClient { get; set; }

    public void Bind(Empire empire, GameObject refreshClient)
    {
        this.Empire = empire;
        (this.Empire as MajorEmpire).ConvertedVillagesCollectionChanged += VillageListPanel_ConvertedVillagesCollectionChanged;
        this.RefreshClient = refreshClient;
        this.Empire.Refreshed += Simulation_Refreshed;
    }

    public void EnforceRadio()
    {
        // Each line's toggle is switched on only if its village equals the static
        // VillageLine.CurrentVillage, and every other line is switched off. Every child of the
        // table must carry a VillageLine component.
        for (int i = 0; i < this.VillagesTable.GetChildren().Count; i++)
        {
            VillageLine villageLine = this.VillagesTable.GetChildren()[i].GetComponent<VillageLine>();
            villageLine.SelectionToggle.State =  (villageLine.Village == VillageLine.CurrentVillage);
        }
    }

    public void Unbind()
    {
        if (this.Empire != null)
        {
            (this.Empire as MajorEmpire).ConvertedVillagesCollectionChanged -= VillageListPanel_ConvertedVillagesCollectionChanged;
            this.Empire.Refreshed -= Simulation_Refreshed;
            this.Empire = null;
        }
    }

    public override void RefreshContent()
    {
        base.RefreshContent();
        if (Empire != null)
        {
            // No filtering happens here: the list is the empire's whole ConvertedVillages list
            // wrapped read-only, so it reflects later changes to that list.
            FilteredVillages = (Empire as MajorEmpire).ConvertedVillages.AsReadOnly();

            VillagesTable.Height = 0f;
            VillagesTable.ReserveChildren(FilteredVillages.Count, VillageLinePrefab, "VillageLine");
            // Rows are filled through refreshVillageLineDelegate, so RefreshContent relies on
            // OnLoadGame having run first.
            VillagesTable.RefreshChildrenIList<Village>(FilteredVillages, refreshVillageLineDelegate, true, false);

            VillagesTable.ArrangeChildren();

            // Sorting happens only when the table carries a SortedLinesTable, and it runs after
            // the rows are arranged. EnforceRadio runs last, so the toggles match CurrentVillage
            // once the lines have been rebound.
            SortedLinesTable sortedTable = VillagesTable.GetComponent<SortedLinesTable>();
            if (sortedTable != null)
            {
                sortedTable.SortLines();
            }

            EnforceRadio();
        }
    }

    #endregion

    #region Callbacks
    private void Simulation_Refreshed(object sender)
    {
        if (this.IsVisible)
        {
            this.RefreshContent();
        }
    }
    #endregion

    #region GuiPanel
    protected override System.Collections.IEnumerator OnHide(bool instant)
    {
        // Every line, including inactive ones, is deselected and unbound before the shared
        // CurrentVillage is reset, so the next showing starts with no selection.
        List<VillageLine> villageLines = this.VillagesTable.GetChildren<VillageLine>(true);
        for (int i = 0; i < villageLines.Count; i++)
        {
            villageLines[i].SelectionToggle.State = false;
            villageLines[i].Unbind();
        }

        VillageLine.CurrentVillage = null;
        this.FilteredVillages = null;
        this.SortsContainer.UnsetContent();
        yield return base.OnHide(instant);
        yield break;
    }

    protected override System.Collections.IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        // These statics are shared by all VillageLine instances and are rebuilt on each load.
        VillageLine.ResourceLeechPrefab = this.ResourceLeechPrefab;

        VillageLine.FidsTypes = new List<string>();
        VillageLine.FidsTypes.Add(SimulationProperties.DistrictFood);
        VillageLine.FidsTypes.Add(SimulationProperties.DistrictIndustry);
        VillageLine.FidsTypes.Add(SimulationProperties.DistrictScience);
        VillageLine.FidsTypes.Add(SimulationProperties.DistrictDust);
        VillageLine.FidsTypes.Add(SimulationProperties.DistrictCityPoint);

        VillageLine.FidsColors = new List<Color>();
        // A color is added only when the GUI element for that type is found, so a missing element
        // leaves FidsColors shorter than FidsTypes.
        for (var i = 0; i < VillageLine.FidsTypes.Count; i++)
        {
            GuiElement guiElement;
            this.GuiService.GuiPanelHelper.TryGetGuiElement(VillageLine.FidsTypes[i], out guiElement);
            if (guiElement != null)
            {
                ExtendedGuiElement extendedGuiElement = (ExtendedGuiElement)guiElement;
                if (extendedGuiElement != null)
                {
                    VillageLine.FidsColors.Add(extendedGuiElement.Color);
                }
            }
        }
        yield break;
    }

    protected override System.Collections.IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();

        this.refreshVillageLineDelegate = RefreshVillageLine;
        yield break;
    }

    protected override System.Collections.IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        // Both values are reset first so that nothing from an earlier showing carries over.
        // parameters[0] is the village to preselect and parameters[1] is the selection client; the
        // as casts give null for any other type.
        VillageLine.CurrentVillage = null;

        selectionClient = null;
        if (parameters.Length > 0)
        {
            VillageLine.CurrentVillage = (parameters[0] as Village);
            if (parameters.Length > 1)
            {
                selectionClient = (parameters[1] as GameObject);
            }
        }

        this.SortsContainer.SetContent(this.VillageLinePrefab, "VillageLine", null);
        yield break;
    }

    protected override void OnUnloadGame(Cyrotor.Unity.Game.IGame game)
    {
        // After this call the delegate is null, so RefreshContent needs a fresh OnLoadGame before
        // it can fill rows again.
        VillagesTable.DestroyAllChildren();
        refreshVillageLineDelegate = null;
        base.OnUnloadGame(game);
    }

    private void RefreshVillageLine(AgeTransform tableitem, Village village, int index)
    {
        // Runs once per village; index is not used.
        tableitem.StartNewMesh = true;
        VillageLine villageLine = tableitem.GetComponent<VillageLine>();

        // selectionClient is passed as is, so a panel shown with fewer than two parameters
        // binds its lines to no selection client.
        villageLine.Bind(village, selectionClient);
        villageLine.RefreshContent();

        villageLine.AgeTransform.Enable = true;
    }

    private void VillageListPanel_ConvertedVillagesCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        if (IsVisible)
        {
            // CurrentVillage is cleared before the rebuild, so EnforceRadio turns every toggle
            // off. The client is told about the change only after the rows have been rebuilt.
            VillageLine.CurrentVillage = null;
            RefreshContent();
            RefreshClient.SendMessage("OnVillagesCollectionChanged");
        }
    }

    #endregion
}
