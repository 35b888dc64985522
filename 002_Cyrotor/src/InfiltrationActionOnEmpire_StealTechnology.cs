/*
 * Infiltration action that copies one technology from the target empire. The technology is picked
 * through the panel type held in ModalPanelType and arrives as the first Execute parameter.
 * Execute posts an unlock order only when that technology is visible, the target empire has
 * researched it, and the acting empire has not.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using System;
using System.Xml.Serialization;

public class InfiltrationActionOnEmpire_StealTechnology : InfiltrationActionOnEmpire, IInfiltrationActionWithSelection
{
    public InfiltrationActionOnEmpire_StealTechnology()
    {
        this.ModalPanelType = typeof(TechnologyCopyModalPanel);
        // Both era bounds are 1 unless the XML attributes say otherwise.
        this.EraMin = 1;
        this.EraMax = 1;
    }

    public Type ModalPanelType { get; set; }

    [XmlAttribute]
    public int EraMin { get; set; }

    [XmlAttribute]
    public int EraMax { get; set; }

    public override bool Execute(City infiltratedCity, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
    {
        ticket = null;
        if (parameters != null && parameters.Length >= 1)
        {
            // Only the first parameter is considered; anything other than a TechnologyDefinition
            // there fails the action.
            TechnologyDefinition technologyDefinition = parameters[0] as TechnologyDefinition;
            if (technologyDefinition != null)
            {
                if (technologyDefinition.Visibility != TechnologyDefinitionVisibility.Visible)
                {
                    return false;
                }
                
                DepartmentOfScience targetScience = infiltratedCity.Empire.GetAgency<DepartmentOfScience>();
                DepartmentOfScience ownScience = playerController.Empire.GetAgency<DepartmentOfScience>();
                // If either empire has no science agency, the action fails without posting.
                if (targetScience != null && ownScience != null)
                {
                    // A technology the acting empire already has cannot be copied again.
                    if (ownScience.GetTechnologyState(technologyDefinition) == DepartmentOfScience.ConstructibleElement.State.Researched)
                    {
                        return false;
                    }
                    if (targetScience.GetTechnologyState(technologyDefinition) != DepartmentOfScience.ConstructibleElement.State.Researched)
                    {
                        return false;
                    }
                    OrderUnlockTechnologyByInfiltration order = new OrderUnlockTechnologyByInfiltration(playerController.Empire.Index, this.Name, infiltratedCity.GUID, technologyDefinition.Name);
                    // Unlike the booster actions, no ticket or handler is passed, so ticket stays
                    // null even when this returns true.
                    playerController.PostOrder(order);
                    return true;
                }
            }
        }
        return false;
    }
}
