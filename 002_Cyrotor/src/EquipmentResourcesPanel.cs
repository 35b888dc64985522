/*
 * Shows the player's empire money stock in a label and hosts an enumerator of strategic resources
 * for the same empire. After a game loads, the panel waits for an active player controller and
 * binds to its empire. Binding attaches the treasury's resource-change event and binds the
 * enumerator, and unbinding reverses both. Showing the panel shows the enumerator and refreshes
 * everything. Between refreshes, treasury events refresh only the enumerator, and only while the
 * panel is visible.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;

public class EquipmentResourcesPanel : GuiPanel
{
    public AgePrimitiveLabel DustValue;

    public ResourceEnumerator ResourceEnumerator;

    DepartmentOfTheTreasury departmentOfTheTreasury;

    public PlayerController PlayerController { get; private set; }

    public Empire Empire { get; private set; }

    /// <summary>
    /// Setting this property moves the ResourcePropertyChange subscription. The old treasury is
    /// detached before the new one is attached, so reassigning never leaves a handler on a previous
    /// treasury, and assigning null only detaches.
    /// </summary>
    DepartmentOfTheTreasury DepartmentOfTheTreasury
    {
        get
        {
            return this.departmentOfTheTreasury;
        }
        set
        {
            if (this.departmentOfTheTreasury != null)
            {
                this.departmentOfTheTreasury.ResourcePropertyChange -= DepartmentOfTheTreasury_ResourcePropertyChange;
            }
            this.departmentOfTheTreasury = value;
            if (this.departmentOfTheTreasury != null)
            {
                this.departmentOfTheTreasury.ResourcePropertyChange += DepartmentOfTheTreasury_ResourcePropertyChange;
            }
        }
    }

    public void Bind(Empire empire)
    {
        // Unbinding first detaches the previous empire's treasury handler and enumerator binding
        // before the new empire replaces them.
        if (this.Empire != null)
        {
            this.Unbind();
        }
        this.Empire = empire;
        this.DepartmentOfTheTreasury = this.Empire.GetAgency<DepartmentOfTheTreasury>();
        this.ResourceEnumerator.Bind(this.Empire);
    }

    public void Unbind()
    {
        if (this.Empire != null)
        {
            this.ResourceEnumerator.Unbind();
            this.DepartmentOfTheTreasury = null;
            this.Empire = null;
        }
    }

    public override void RefreshContent()
    {
        // If the empire has no treasury, no error is logged and the label shows zero. If the
        // lookup fails, the error is logged and the label shows whatever value the call left in
        // stockValue.
        DepartmentOfTheTreasury agency = this.Empire.GetAgency<DepartmentOfTheTreasury>();
        float stockValue = 0f;
        if (agency != null && !agency.TryGetResourceStockValue(this.Empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, out stockValue, false))
        {
            Diagnostics.LogError("Can't get resource stock value {0} on simulation object {1}.", new object[]
            {
                DepartmentOfTheTreasury.Resources.EmpireMoney,
                this.Empire.SimulationObject.Name
            });
        }
        this.DustValue.Text = GuiFormater.FormatStock(stockValue, DepartmentOfTheTreasury.Resources.EmpireMoney, 1, false);
        this.ResourceEnumerator.RefreshContent();
        base.RefreshContent();
    }

    protected override IEnumerator OnHide(bool instant)
    {
        this.ResourceEnumerator.Hide(false);
        yield return base.OnHide(instant);
        yield break;
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        // The resource type is set before Load, and the enumerator starts hidden instantly until
        // OnShow displays it.
        this.ResourceEnumerator.ResourceType = ResourceDefinition.Type.Strategic;
        this.ResourceEnumerator.Load();
        this.ResourceEnumerator.Hide(true);
        yield break;
    }

    protected override void OnUnload()
    {
        this.ResourceEnumerator.Unload();
        base.OnUnload();
    }

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
        IPlayerControllerRepositoryService playerControllerRepository = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
        // Polls once per frame until the repository has an active player controller, then binds to
        // that controller's empire.
        while (playerControllerRepository.ActivePlayerController == null)
        {
            yield return null;
        }
        this.PlayerController = playerControllerRepository.ActivePlayerController;
        this.Bind((Empire)this.PlayerController.Empire);
        yield break;
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        this.ResourceEnumerator.Show(new object[0]);
        this.RefreshContent();
        yield break;
    }

    protected override void OnUnloadGame(IGame game)
    {
        this.Unbind();
        if (this.PlayerController != null)
        {
            this.PlayerController = null;
        }
        base.OnUnloadGame(game);
    }

    void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
    {
        // Only the enumerator is refreshed here; the money label changes on the next
        // RefreshContent.
        if (base.IsVisible)
        {
            this.ResourceEnumerator.RefreshContent();
        }
    }
}
