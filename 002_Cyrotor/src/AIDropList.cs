/*
 * Fills an icon drop list with the administration specializations a city may use, and posts an
 * order when the player picks one. Bind gathers a "None" entry first, then each city state that is
 * GUI-compliant, enabled for the city's empire and whose prerequisites all pass. It hands the
 * icons and tooltips to the drop list and calls RefreshContent to select the city's current
 * specialization. OnAIChoiceCB maps the chosen index back to a specialization key and posts the
 * order. Unbind empties the lists and drops the city, and Bind calls it first when a city is
 * already bound.
 */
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

    List<StaticString> administrationSpecialization;
    List<Texture2D> administrationSpecializationImages;
    List<string> administrationSpecializationTooltips;

    #endregion

    #region Public methods

    public void Bind(City city, GameObject client)
    {
        if (this.City != null)
        {
            this.Unbind();
        }
        this.City = city;
        IDatabase<AICityState> database = Databases.GetDatabase<AICityState>(false);
        // The lists are created on the first Bind and then reused; Unbind only clears them.
        if (administrationSpecialization == null)
        {
            administrationSpecialization = new List<StaticString>();
            administrationSpecializationImages = new List<Texture2D>();
            administrationSpecializationTooltips = new List<string>();
        }
        AICityState[] cityStates = database.GetValues();
        IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
        GuiElement noneGuiElement;
        // When the "None" element and its icon are found, it takes index 0 with an empty key, so
        // choosing it sends an empty speciality in the order.
        if (guiPanelHelper.TryGetGuiElement((StaticString)"AdministrationSpecialization_None", out noneGuiElement))
        {
            administrationSpecializationTooltips.Add(noneGuiElement.Description);
            Texture2D texture;
            if (guiPanelHelper.TryGetTextureFromIcon(noneGuiElement, GuiPanel.IconSize.Small, out texture))
            {
                administrationSpecializationImages.Add(texture);
                administrationSpecialization.Add(StaticString.Empty);
            }
        }
        for (int stateIndex = 0; stateIndex < cityStates.Length; ++stateIndex)
        {
            if (cityStates[stateIndex].IsGuiCompliant && cityStates[stateIndex].IsEnable(city.Empire))
            {
                // A null prerequisite array means no check; otherwise the first failed
                // prerequisite skips the state.
                if (cityStates[stateIndex].Prerequisites != null)
                {
                    bool prerequisitesMet = true;
                    for (int prerequisiteIndex = 0; prerequisiteIndex < cityStates[stateIndex].Prerequisites.Length; ++prerequisiteIndex)
                    {
                        if (!cityStates[stateIndex].Prerequisites[prerequisiteIndex].Check(this.City.Empire))
                        {
                            prerequisitesMet = false;
                            break;
                        }
                    }
                    if (!prerequisitesMet)
                        continue;
                }
                GuiElement guiElement;
                // A state with no GUI element is left out entirely.
                if (guiPanelHelper.TryGetGuiElement(cityStates[stateIndex].Name, out guiElement))
                {
                    this.administrationSpecializationTooltips.Add(guiElement.Description);
                    Texture2D texture;
                    if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out texture))
                    {
                        this.administrationSpecializationImages.Add(texture);
                        // The key is added only together with its icon, so a drop list index picks
                        // the matching entry in administrationSpecialization.
                        this.administrationSpecialization.Add(cityStates[stateIndex].Name);
                    }
                }
            }
        }
        // These arrays are copies taken now, so changes to the lists after Bind do not reach the
        // drop list until the next Bind.
        AItype.ImageTable = administrationSpecializationImages.ToArray();
        AItype.TooltipTable = administrationSpecializationTooltips.ToArray();
        RefreshContent();
    }

    public void RefreshContent()
    {
        if (this.City != null)
        {
            // Falls back to item 0 when the city has no speciality or its speciality is not in the
            // list.
            AItype.SelectedItem = 0;
            if (!StaticString.IsNullOrEmpty(this.City.AdministrationSpeciality))
            {
                // For example, with keys [Empty, A, B] and speciality B, the index is 2.
                int specializationIndex = this.administrationSpecialization.FindIndex(match => { return match == this.City.AdministrationSpeciality; });
                if (specializationIndex >= 0)
                {
                    AItype.SelectedItem = specializationIndex;
                    // The tooltip is sent only when the table covers the index, and
                    // DontRequireReceiver avoids an error when no component handles OnSetTooltip.
                    if (AItype.TooltipTable != null && AItype.TooltipTable.Length > AItype.SelectedItem)
                        AItype.SendMessage("OnSetTooltip", AItype.TooltipTable[AItype.SelectedItem], SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }

    public void Unbind()
    {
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

    /// <summary>
    /// Unbinding on destroy releases the city and empties the lists.
    /// </summary>
    protected virtual void OnDestroy()
    {
        Unbind();
    }

    #endregion

    #region Gui Callbacks

    private void OnAIChoiceCB()
    {
        int selectedItem = AItype.SelectedItem;
        // The range check rejects a selection that has no matching key, such as -1 or an index
        // past the end.
        if (selectedItem >= 0 && selectedItem < administrationSpecialization.Count)
        {
            OrderChangeAdministrationSpeciality order = new OrderChangeAdministrationSpeciality(City.GUID, administrationSpecialization[selectedItem]);

            IGameService gameService = Services.GetService<IGameService>();
            IPlayerControllerRepositoryService repositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
            // Without a repository service the order is not posted and nothing is reported.
            if (repositoryService != null)
            {
                Ticket ticket;
                repositoryService.ActivePlayerController.PostOrder(order, out ticket, this.OnOrderResponse);
            }
        }
    }

    #endregion

    #region Network Response Callback

    /// <summary>
    /// Responses to the posted order are received but not acted on.
    /// </summary>
    private void OnOrderResponse(object sender, TicketRaisedEventArgs args)
    {
    }

    #endregion

}
