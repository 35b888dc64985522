using System;
using System.Collections.Generic;
using System.Linq;

using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Runtime;

using UnityEngine;

/// <summary>
/// Drop-down of administration specializations for one city. Choosing an entry posts an order to
/// change the city's speciality.
/// </summary>
public class AIDropList : MonoBehaviour
{
    #region Public inspector fields

    public AgeControlDropList AItype;

    #endregion

    #region Properties

    public City City
    {
        get;
        private set;
    }

    #endregion

    #region Private fields

    /// <summary>
    /// The three lists run in parallel, so one index means the same entry in each and in the
    /// drop-down's tables.
    /// </summary>
    List<StaticString> administrationSpecialization;
    List<Texture2D> administrationSpecializationImages;
    List<string> administrationSpecializationTooltips;

    #endregion

    #region Public methods

    public void Bind(City city, GameObject client)
    {
        // Rebinding clears the previous city's entries first, otherwise the new ones would be
        // appended to them.
        if (this.City != null)
        {
            this.Unbind();
        }
        this.City = city;
        IDatabase<AICityState> database = Databases.GetDatabase<AICityState>(false);
        if (administrationSpecialization == null)
        {
            administrationSpecialization = new List<StaticString>();
            administrationSpecializationImages = new List<Texture2D>();
            administrationSpecializationTooltips = new List<string>();
        }
        AICityState[] array = database.GetValues();
        IGuiPanelHelper guiPanelHelper1 = ((IGuiService)Services.GetService<IGuiService>()).GuiPanelHelper;
        GuiElement guiElement1;
        if (guiPanelHelper1.TryGetGuiElement((StaticString)"AdministrationSpecialization_None", out guiElement1))
        {
            administrationSpecializationTooltips.Add(guiElement1.Description);
            Texture2D texture;
            if (guiPanelHelper1.TryGetTextureFromIcon(guiElement1, GuiPanel.IconSize.Small, out texture))
            {
                administrationSpecializationImages.Add(texture);
                // StaticString.Empty stands for the "None" entry. It is first in the list when its
                // GUI element and icon are found.
                administrationSpecialization.Add(StaticString.Empty);
            }
        }
        for (int index1 = 0; index1 < array.Length; ++index1)
        {
            // A state is listed only if it is GUI compliant, enabled for the city's empire and
            // passes every prerequisite.
            if (array[index1].IsGuiCompliant && array[index1].IsEnable(city.Empire))
            {
                if (array[index1].Prerequisites != null)
                {
                    bool flag = true;
                    // The first failing prerequisite skips this state.
                    for (int index2 = 0; index2 < array[index1].Prerequisites.Length; ++index2)
                    {
                        if (!array[index1].Prerequisites[index2].Check(this.City.Empire))
                        {
                            flag = false;
                            break;
                        }
                    }
                    if (!flag)
                        continue;
                }
                GuiElement guiElement2;
                if (guiPanelHelper1.TryGetGuiElement(array[index1].Name, out guiElement2))
                {
                    this.administrationSpecializationTooltips.Add(guiElement2.Description);
                    Texture2D texture;
                    if (guiPanelHelper1.TryGetTextureFromIcon(guiElement2, GuiPanel.IconSize.Small, out texture))
                    {
                        this.administrationSpecializationImages.Add(texture);
                        this.administrationSpecialization.Add(array[index1].Name);
                    }
                }
            }
        }
        AItype.ImageTable = administrationSpecializationImages.ToArray();
        AItype.TooltipTable = administrationSpecializationTooltips.ToArray();
        RefreshContent();
    }

    public void RefreshContent()
    {
        if (this.City != null)
        {
            // Falls back to the first entry when the city has no speciality or its speciality is
            // not in the list.
            AItype.SelectedItem = 0;
            if (!StaticString.IsNullOrEmpty(this.City.AdministrationSpeciality))
            {
                int num = this.administrationSpecialization.FindIndex(match => { return match == this.City.AdministrationSpeciality; });
                if (num >= 0)
                {
                    AItype.SelectedItem = num;
                    // The tooltip is pushed only when the table has an entry for the selection. A
                    // missing receiver is ignored.
                    if (AItype.TooltipTable != null && AItype.TooltipTable.Length > AItype.SelectedItem)
                        AItype.SendMessage("OnSetTooltip", AItype.TooltipTable[AItype.SelectedItem], SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }

    public void Unbind()
    {
        // Does nothing before the first Bind, when the lists are still null.
        if (this.City != null)
        {
            this.administrationSpecialization.Clear();
            this.administrationSpecializationImages.Clear();
            this.administrationSpecializationTooltips.Clear();
            this.City = null;
        }
    }

    #endregion

    #region Overridden Methods

    protected virtual void OnDestroy()
    {
        Unbind();
    }

    #endregion

    #region Gui Callbacks

    private void OnAIChoiceCB()
    {
        int selectedItem = AItype.SelectedItem;
        // Out-of-range selections are ignored. The order carries the city GUID and the chosen
        // name, which is empty for "None".
        if (selectedItem >= 0 && selectedItem < administrationSpecialization.Count)
        {
            OrderChangeAdministrationSpeciality order = new OrderChangeAdministrationSpeciality(City.GUID, administrationSpecialization[selectedItem]);

            IGameService service = Services.GetService<IGameService>();
            IPlayerControllerRepositoryService repositoryService = service.Game.Services.GetService<IPlayerControllerRepositoryService>();
            // The order is posted only when the repository service exists. Its response is not
            // acted on.
            if (repositoryService != null)
            {
                Ticket ticket;
                repositoryService.ActivePlayerController.PostOrder(order, out ticket, this.OnOrderResponse);
            }
        }
    }

    #endregion

    #region Network Response Callback

    private void OnOrderResponse(object sender, TicketRaisedEventArgs args)
    {
    }

    #endregion

}
