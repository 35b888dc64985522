/*
 * Technology reward droppable: the name keys a technology, and allocating it unlocks that
 * technology through the empire's DepartmentOfScience. CanBePicked rules it out when the empire
 * has the technology researched, in progress or unavailable, or when an in-progress quest already
 * rewards it. The constructible element and the quest service are both looked up lazily and cached
 * in fields. The tooltip and the localized title both go through the same cached element.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation.Advanced;

public class DroppableReferenceTechnology : DroppableReference<TechnologyDefinition>, IDroppableWithConstraint, IDroppableWithRewardAllocation
{
    /// <summary>
    /// Cache behind the ConstructibleElement property. It stays null after a failed lookup, so the
    /// next get retries.
    /// </summary>
    protected DepartmentOfScience.ConstructibleElement constructibleElement;
    /// <summary>
    /// Quest service that CanBePicked caches after its first successful lookup; it is kept out of
    /// XML.
    /// </summary>
    [XmlIgnore]
    private IQuestManagementService questManagementService;
    public DroppableReferenceTechnology()
    {
        // Constrained is also an XML attribute, so data can override this default.
        this.Constrained = true;
        this.TooltipClass = "TechnologyConstructible";
        this.CanHaveDuplicate = false;
    }

    #region IDroppableWithRewardAllocation Members
    void IDroppableWithRewardAllocation.AllocateRewardTo(Empire empire, params object[] parameters)
    {
        if (empire == null)
        {
            throw new ArgumentNullException("empire");
        }

        var departmentOfScience = empire.GetAgency<DepartmentOfScience>();
        if (departmentOfScience != null)
        {
            // The unlock goes straight to the empire's science department with the flag set to
            // true. Nothing happens if the empire has no such department.
            departmentOfScience.UnlockTechnology(this.ConstructibleElement, true);
        }
    }
    #endregion

    #region IDroppableWithContraint Members
    bool IDroppableWithConstraint.CanBePicked(Empire empire, params object[] parameters)
    {
        if (empire == null)
        {
            throw new ArgumentNullException("empire");
        }

        // Starts as pickable. An empire without a science department, or a name with no element,
        // skips the state check and goes straight to the quest check.
        bool isAvailable = true;

        var departmentOfScience = empire.GetAgency<DepartmentOfScience>();
        if (departmentOfScience != null && this.ConstructibleElement != null)
        {
            DepartmentOfScience.ConstructibleElement.State technologyState = departmentOfScience.GetTechnologyState(this.ConstructibleElement);
            // Researched or InProgress makes it unpickable and skips the quest check. NotAvailable
            // returns false at once. Any other state falls through to the quest check.
            switch (technologyState)
            {
                case DepartmentOfScience.ConstructibleElement.State.InProgress:
                case DepartmentOfScience.ConstructibleElement.State.Researched:
                    {
                        isAvailable = false;
                        break;
                    }
                case DepartmentOfScience.ConstructibleElement.State.NotAvailable:
                    {
                        return false;
                    }
            }
        }

        if (isAvailable)
        {
            // The service is cached only once it is found, so a call made before a Game exists is
            // retried on the next call.
            if (this.questManagementService == null)
            {
                var gameService = Services.GetService<IGameService>();
                if (gameService != null)
                {
                    var game = gameService.Game as Game;
                    if (game != null)
                    {
                        this.questManagementService = gameService.Game.Services.GetService<IQuestManagementService>();
                    }
                }
            }

            if (this.questManagementService != null)
            {
                // Blocked while any quest the empire has in progress already names this droppable
                // as a reward.
                isAvailable = !this.questManagementService.IsDroppableRewaredByQuestsInProgress(empire, this);
            }
        }

        return isAvailable;
    }
    #endregion

    #region Properties
    [XmlAttribute("Constrained")]
    public bool Constrained { get; set; }
    [XmlIgnore]
    public DepartmentOfScience.ConstructibleElement ConstructibleElement
    {
        get
        {
            // Looks the name up in the constructible database once. A missing entry logs an error
            // and leaves the cache null.
            if (this.constructibleElement == null && !string.IsNullOrEmpty(this.Name))
            {
                IDatabase<DepartmentOfScience.ConstructibleElement> dataBase = Databases.GetDatabase<DepartmentOfScience.ConstructibleElement>(false);
                Diagnostics.Assert(dataBase != null);
                if (!dataBase.TryGetValue(this.Name, out this.constructibleElement))
                {
                    Diagnostics.LogError("Could not find constructible {0} for droppable {1}", new object[] { this.Name, this.ToString() });
                }
            }

            return this.constructibleElement;
        }
        set
        {
            this.constructibleElement = value;
        }
    }
    public override string LocalizedReferenceName
    {
        get
        {
            // The title comes from the technology definition, not from a GuiElement as in the base
            // class. The cast yields null when the element is not a TechnologyDefinition.
            TechnologyDefinition element = this.ConstructibleElement as TechnologyDefinition;
            return AgeLocalizer.Instance.LocalizeString(DepartmentOfScience.GetTechnologyTitle(element));
        }
    }
    #endregion

    #region Methods
    public override void ComputeDroppableTooltipContent(Empire empire, out string tooltipClass, out string tooltipContent, out object clientData)
    {
        TechnologyDefinition technologyDefinition = this.ConstructibleElement as TechnologyDefinition;
        // The tooltip is always built with the technology shown in the Unlocked state.
        DepartmentOfScience.BuildTechnologyTooltip(technologyDefinition, empire, out tooltipClass, out tooltipContent, out clientData, MultipleConstructibleTooltipData.TechnologyState.Unlocked);
    }

    public override string ToString()
    {
        return string.Format("Droppable Technology (Name: {0})", Name);
    }
    #endregion
}
