/*
 * XML-read definition of a season: its type, its following season, its randomness, and references
 * to duration and chance curves. It also holds blocks of simulation descriptor references guarded
 * by prerequisites. GetSimulationDescriptorReferences collects the references of the blocks whose
 * prerequisites hold for a given context, and Season uses this when supplying descriptors.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Xml;

public class SeasonDefinition : DatatableElement
{
    public static readonly string ReadOnlyDefaultClass = "ClassSeason";

    /// <summary>
    /// Each instance starts with this class. Subclasses can change DefaultClass through its
    /// protected setter.
    /// </summary>
    public SeasonDefinition()
    {
        DefaultClass = ReadOnlyDefaultClass;
    }

    [XmlIgnore]
    public Cyrotor.StaticString DefaultClass { get; protected set; }

    [XmlElement]
    public string FollowingSeason { get; set; }

    [XmlElement]
    public string OptionalFollowingSeason { get; set; }

    [XmlElement]
    public string SeasonType { get; set; }

    /// <summary>
    /// Percentage spread used by Season.ComputeDuration; a value of 10 varies durations from -10%
    /// to +9%.
    /// </summary>
    [XmlElement]
    public int Randomness { get; set; }

    [XmlElement]
    public int MinSummerDuration { get; set; }

    [XmlElement]
    public int DrawsMultiplier { get; set; }  

    /// <summary>
    /// These curve references are resolved by Season through the animation curve database.
    /// </summary>
    [XmlElement]
    public XmlNamedReference SeasonOccurenceChance { get; set; }

    [XmlElement]
    public XmlNamedReference SeasonMinDurationCurveReference { get; set; }

    [XmlElement]
    public XmlNamedReference SeasonDurationCurveReference { get; set; }

    [XmlElement]
    public XmlNamedReference OptionalSeasonDurationCurveReference { get; set; }

    [XmlElement(ElementName = "SimulationData")]
    public SimulationData[] SimulationDatas { get; set; }

    [XmlElement(ElementName = "SimulationGlobalTag")]
    public string[] SimulationGlobalTags { get; set; }

    [XmlElement(Type = typeof(DownloadableContentPrerequisite), ElementName = "DownloadableContentPrerequisite")]
    public Prerequisite[] Prerequisites { get; set; }

    /// <summary>
    /// Returns a new list on each call, empty when there are no blocks. Prerequisites are checked
    /// only when the context and its SimulationObject are non-null; with no context, every block
    /// with references is included. A block is dropped at its first failing prerequisite, and
    /// references are appended in block order without removing duplicates.
    /// </summary>
    public List<SimulationDescriptorReference> GetSimulationDescriptorReferences(SimulationObjectWrapper context = null)
    {
        List<SimulationDescriptorReference> simulationDescriptorReferences = new List<SimulationDescriptorReference>();
        if (this.SimulationDatas == null || this.SimulationDatas.Length == 0)
        {
            return simulationDescriptorReferences;
        }
        bool checkPrerequisites = context != null && context.SimulationObject != null;
        for (int i = 0; i < this.SimulationDatas.Length; i++)
        {
            SimulationData simulationData = this.SimulationDatas[i];
            // Blocks without references add nothing, whatever their prerequisites.
            if (simulationData.SimulationDescriptorReferences != null)
            {
                bool prerequisitesMet = true;
                if (simulationData.Prerequisites != null)
                {
                    if (checkPrerequisites)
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
                }
                if (prerequisitesMet)
                {
                    simulationDescriptorReferences.AddRange(simulationData.SimulationDescriptorReferences);
                }
            }
        }
        return simulationDescriptorReferences;
    }

	/// <summary>
	/// One block of descriptor references plus the prerequisites that must all pass for them to be
	/// used. The XML element name picks the prerequisite subtype.
	/// </summary>
	public struct SimulationData
    {
        [XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
        [XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
        [XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
        public Prerequisite[] Prerequisites { get; set; }

        [XmlElement(ElementName = "SimulationDescriptorReference", Type = typeof(SimulationDescriptorReference))]
        public SimulationDescriptorReference[] SimulationDescriptorReferences { get; set; }
    }
}
