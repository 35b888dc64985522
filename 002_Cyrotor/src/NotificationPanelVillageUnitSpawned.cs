/*
 * Notification panel listing the units a village spawned. On each refresh it resolves the
 * notification's unit GUIDs through the game entity repository and keeps those that are units. It
 * then lays out one line per unit through a table refresh delegate. Clicking a line selects the
 * army or village holding that unit, centres the view on it and closes the panel. The list and
 * delegate exist only between OnLoadGame and OnUnloadGame, so content can be refreshed only while
 * a game is loaded.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;
using UnityEngine;

public class NotificationPanelVillageUnitSpawned : NotificationPanelBase
{
  [Service]
  private IGameEntityRepositoryService GameEntityRepositoryService { get; set; }

  [Service]
  private ICursorService CursorService { get; set; }

  [Service]
  private ICursorTargetService CursorTargetService { get; set; }

  [Service]
  private IWorldViewCameraController WorldViewCameraController { get; set; }

  public AgeControlScrollView ContentScrollView;
  public AgeTransform VillageUnitSpawnedTable;
  public Transform VillageUnitSpawnedLinePrefab;

  private AgeTransform.RefreshTableItem<Unit> refreshVillageUnitSpawnedDelegate;
  private System.Collections.Generic.List<Unit> unitList;

  public override void RefreshContent()
  {
    base.RefreshContent();
    // Nothing is drawn unless both the notification and its item are set; GUIDs that no longer
    // resolve, or that resolve to non-units, are dropped silently.
    if (this.guiNotification != null && this.notificationItem != null)
    {
      this.SetHeader();

      GuiNotificationVillageUnitSpawned unitSpawned = this.guiNotification as GuiNotificationVillageUnitSpawned;
      this.unitList.Clear();
      for (int i = 0; i < unitSpawned.SpawnedUnits.Count; i++)
      {
        IGameEntity entity;
        if (this.GameEntityRepositoryService.TryGetValue(unitSpawned.SpawnedUnits[i], out entity) && entity is Unit)
          this.unitList.Add(entity as Unit);
      }

      this.VillageUnitSpawnedTable.Height = 0.0f;
      // Reserving exactly unitList.Count children sizes the table to the current list before
      // RefreshVillageUnitSpawned fills each line.
      this.VillageUnitSpawnedTable.ReserveChildren(this.unitList.Count, this.VillageUnitSpawnedLinePrefab, "Item");
      this.VillageUnitSpawnedTable.RefreshChildrenIList<Unit>(this.unitList, this.refreshVillageUnitSpawnedDelegate);
      this.VillageUnitSpawnedTable.ArrangeChildren();
      this.ContentScrollView.ResetUp();
    }
  }

  protected override void DefineAutoPopupStatus()
  {
    base.DefineAutoPopupStatus();
    // The saved setting for this notification type decides the toggle's initial state.
    this.autoPopupToggle.State = this.guiNotificationSettingsService.AutoPopupNotificationVillageUnitSpawned;
  }

  protected override void OnSwitchAutoPopupCB(GameObject obj)
  {
    // Stores the toggle state in the settings service before the base status is redefined.
    this.guiNotificationSettingsService.AutoPopupNotificationVillageUnitSpawned = this.autoPopupToggle.State;
    base.DefineAutoPopupStatus();
  }

  protected override System.Collections.IEnumerator OnLoad()
  {
    yield return base.OnLoad();

    // Fetched explicitly here as well as being marked with the Service attribute; the camera
    // controller comes from whichever view is current at load time.
    this.CursorService = Services.GetService<ICursorService>();
    this.CursorTargetService = Services.GetService<ICursorTargetService>();
    Cyrotor.Unity.View.IViewService viewService = Services.GetService<Cyrotor.Unity.View.IViewService>();
    this.WorldViewCameraController = viewService.CurrentView.CameraController as IWorldViewCameraController;
  }

  protected override System.Collections.IEnumerator OnLoadGame()
  {
    yield return base.OnLoadGame();

    // Created per game and released in OnUnloadGame, so RefreshContent and OnHide need a loaded
    // game.
    this.refreshVillageUnitSpawnedDelegate = new AgeTransform.RefreshTableItem<Unit>(this.RefreshVillageUnitSpawned);
    this.unitList = new System.Collections.Generic.List<Unit>();
    this.GameEntityRepositoryService = this.Game.Services.GetService<IGameEntityRepositoryService>();
    Diagnostics.Assert(this.GameEntityRepositoryService != null);
  }

  protected override System.Collections.IEnumerator OnHide(bool instant)
  {
    for (int index = 0; index < this.VillageUnitSpawnedTable.GetChildren().Count; ++index)
      this.VillageUnitSpawnedTable.GetChildren()[index].GetComponent<VillageUnitSpawnedLine>().Clear();
    this.unitList.Clear();
    yield return base.OnHide(instant);
  }

  protected override System.Collections.IEnumerator OnShow(params object[] parameters)
  {
    yield return base.OnShow(parameters);

    this.RefreshContent();
  }

  protected override void OnUnloadGame(IGame game)
  {
    this.GameEntityRepositoryService = null;
    this.unitList = null;
    this.refreshVillageUnitSpawnedDelegate = null;
    base.OnUnloadGame(game);
  }

  protected override void OnUnload()
  {
    this.WorldViewCameraController = null;
    this.CursorTargetService = null;
    this.CursorService = null;
    base.OnUnload();
  }

  private void OnVillageUnitSpawnedClickCB(GameObject obj)
  {
    // A button whose data does not parse leaves guidValue at 0, which builds GUID 0 and simply fails the
    // lookup below.
    int guidValue = 0;
    int.TryParse(obj.GetComponent<AgeControlButton>().OnActivateData, out guidValue);
    GameEntityGUID key = new GameEntityGUID((ulong) guidValue);
    IGameEntity entity;
    // Only units held in an army or a village move the view; in every case the panel hides
    // afterwards.
    if (this.GameEntityRepositoryService.TryGetValue(key, out entity) && entity is Unit)
    {
      Unit unit = entity as Unit;
      if (unit.Garrison is Army)
      {
        Army unitOrigin = unit.Garrison as Army;
        IViewService service = Services.GetService<IViewService>();
        if (service != null)
          service.SelectAndCenter((IGameEntity) unitOrigin);
      }
      else if (unit.Garrison is Village)
      {
        Village unitOrigin = unit.Garrison as Village;
        IViewService service = Services.GetService<IViewService>();
        if (service != null)
          service.SelectAndCenter((IGameEntity) unitOrigin);
      }
    }
    this.Hide(false);
  }

  private void RefreshVillageUnitSpawned(AgeTransform tableitem, Unit unit, int index)
  {
    // Table callback: the row index is unused, and the line is given the unit together with this
    // panel's game object.
    VillageUnitSpawnedLine villageUnitSpawnedLine = tableitem.GetComponent<VillageUnitSpawnedLine>();
    villageUnitSpawnedLine.RefreshContent(unit, this.gameObject);
  }
}
