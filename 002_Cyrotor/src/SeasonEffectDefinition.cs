/*
 * Defines a season effect read from XML, whose attributes and child elements map onto the
 * properties through XmlSerializer attributes. GetDescriptors takes the active player's empire and
 * asks GetSimulationDescriptorReferences for the references of each SimulationData entry whose own
 * prerequisites pass. It then resolves those references in the SimulationDescriptor database.
 * CheckPrerequisites separately tests the definition-level Prerequisites against a given empire.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

public class SeasonEffectDefinition : DatatableElement, IDescriptorEffectProvider
{
    /// <summary>
    /// Cache for AcceptedSeasonsList, filled on the first read while AcceptedSeasons is non-empty
    /// and returned as is on every later read.
    /// </summary>
    private string[] acceptedSeasonsList;

    [XmlAttribute]
    public string AcceptedSeasons;

    /// <summary>
    /// Returns the shared constant from SeasonEffect rather than a per-instance value, and
    /// XmlIgnore keeps it out of the serialized data.
    /// </summary>
    [XmlIgnore]
    public StaticString DefaultClass
    {
        get
        {
            return SeasonEffect.ReadOnlyDefaultClass;
        }
    }

    [XmlAttribute]
    public string DownloadableContent { get; set; }

    [XmlAttribute]
    public int MaxBaseWeight { get; set; }
    
    [XmlAttribute]
    public int MinBaseWeight { get; set; }

    [XmlAttribute]
    public string Category { get; set; }

    /// <summary>
    /// Splits AcceptedSeasons on commas, dropping empty pieces without trimming spaces. For
    /// example, "Winter,,Summer" gives two entries, while "Winter, Summer" gives "Winter" and "
    /// Summer". Null or empty AcceptedSeasons returns null.
    /// </summary>
    public string[] AcceptedSeasonsList
    {
        get
        {
            if (string.IsNullOrEmpty(this.AcceptedSeasons))
            {
                return null;
            }
            if (this.acceptedSeasonsList == null)
            {
                this.acceptedSeasonsList = this.AcceptedSeasons.Split(new char[]
                {
                    ','
                }, StringSplitOptions.RemoveEmptyEntries);
            }
            return this.acceptedSeasonsList;
        }
    }

    [XmlAttribute]
    public int NumberOfPastYears { get; set; }

    /// <summary>
    /// The XML element name decides which Prerequisite subclass is built. All four kinds land in
    /// this one array, which CheckPrerequisites reads.
    /// </summary>
    [XmlElement(Type=typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite"),
    XmlElement(Type=typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite"),
    XmlElement(Type=typeof(DownloadableContentPrerequisite), ElementName = "DownloadableContentPrerequisite"),
    XmlElement(Type=typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
    public Prerequisite[] Prerequisites { get; set; }

    [XmlElement(ElementName = "SimulationGlobalTag")]
    public string[] SimulationGlobalTags { get; set; }

    [XmlAttribute]
    public string SeasonType { get; set; }

    [XmlElement(ElementName = "SimulationData")]
    public SeasonDefinition.SimulationData[] SimulationDatas { get; set; }

    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        List<SimulationDescriptor> descriptors = new List<SimulationDescriptor>();
        IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
        if (database == null)
        {
            Diagnostics.LogError("Failed to retrieve the simulation descriptor database.");
            return descriptors;
        }
        IGameService gameService = Services.GetService<IGameService>();
        IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
        // Descriptors are chosen for the active player's empire, so an empty list comes back when
        // there is no active controller or empire.
        if (playerControllerRepositoryService == null || playerControllerRepositoryService.ActivePlayerController == null || playerControllerRepositoryService.ActivePlayerController.Empire == null)
        {
            Diagnostics.LogError("Failed to retrieve the simulation descriptor database.");
            return descriptors;
        }
        List<SimulationDescriptorReference> simulationDescriptorReferences = this.GetSimulationDescriptorReferences(playerControllerRepositoryService.ActivePlayerController.Empire);
        if (simulationDescriptorReferences != null)
        {
            for (int i = 0; i < simulationDescriptorReferences.Count; i++)
            {
                SimulationDescriptor descriptor;
                // References missing from the database are skipped without a log, so the result
                // can be shorter than the reference list.
                if (database.TryGetValue(simulationDescriptorReferences[i], out descriptor))
                {
                    descriptors.Add(descriptor);
                }
            }
        }
        return descriptors;
    }

    public List<SimulationDescriptorReference> GetSimulationDescriptorReferences(SimulationObjectWrapper context = null)
    {
        List<SimulationDescriptorReference> descriptorReferences = new List<SimulationDescriptorReference>();
        bool prerequisitesMet;
        if (this.SimulationDatas == null || this.SimulationDatas.Length == 0)
        {
            return descriptorReferences;
        }
        // Without a context that holds a simulation object, per-entry prerequisites are not
        // checked at all, and every entry's references are taken.
        bool hasContext = context != null && context.SimulationObject != null;
        for (int i = 0; i < this.SimulationDatas.Length; i++)
        {
            SeasonDefinition.SimulationData simulationData = this.SimulationDatas[i];
            if (simulationData.SimulationDescriptorReferences != null)
            {
                prerequisitesMet = true;
                if (simulationData.Prerequisites != null && hasContext)
                {
                        for (int j = 0; j < simulationData.Prerequisites.Length; j++)
                        {
                            if (!simulationData.Prerequisites[j].Check(context.SimulationObject))
                            {
                                prerequisitesMet = false;
                                break;
                            }
                        }
                }

                // For example, with a context, entry A whose prerequisite fails and entry B with
                // no prerequisites give only B's references. AddRange keeps duplicates that appear
                // in several entries.
                if (prerequisitesMet)
                {
                    descriptorReferences.AddRange(simulationData.SimulationDescriptorReferences);
                }
            }
        }
        return descriptorReferences;
    }

    public bool CheckPrerequisites(Empire empire)
    {
        // The empire is cast to SimulationObject so that each prerequisite is checked against an
        // interpreter context built around it.
        InterpreterContext interpreterContext = new InterpreterContext((SimulationObject)empire);
        // Null or empty Prerequisites pass, and the loop returns false at the first failing check
        // without testing the rest.
        if (this.Prerequisites != null)
        {
            for (int i = 0; i < this.Prerequisites.Length; i++)
            {
                if (!this.Prerequisites[i].Check(interpreterContext))
                {
                    return false;
                }
            }
        }
        return true;
    }
}
