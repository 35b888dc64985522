/*
 * Prerequisite that passes when a simulation object matches a path built from the element's XML
 * text. Setting the text stores the reference and builds the path under the research class. Check
 * evaluates that path against original values and flips the result when Inverted is set.
 */
using System;
using Cyrotor;
using Cyrotor.Path;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System.Xml.Serialization;

public class TechnologyPrerequisite : Prerequisite
{
    private SimulationPath simulationPath;

    public StaticString SimulationDescriptorReference
    {
        get;
        set;
    }

    [XmlText]
    public string XmlSimulationDescriptorReference
    {
        get
        {
            // A null reference serializes as empty text.
            if (this.SimulationDescriptorReference == null)
            {
                return string.Empty;
            }
            return this.SimulationDescriptorReference.ToString();
        }
        set
        {
            this.SimulationDescriptorReference = value;
            // For example, the text TechnologyA yields the path string
            // ".../EmpireTypeMajor/ClassResearch,TechnologyA".
            this.simulationPath = new SimulationPath(string.Format("{0},{1}", new object[]
            {
                ".../EmpireTypeMajor/ClassResearch",
                value
            }));
        }
    }

    public override bool Check(SimulationObject simulationObject)
    {
        if (simulationObject == null)
        {
            throw new ArgumentNullException("simulationObject");
        }
        // The path is null when the text was never set; the check then logs an error and passes,
        // so a malformed entry blocks nothing.
        if (this.simulationPath == null)
        {
            Diagnostics.LogError("Invalid technology prerequisite.");
            return true;
        }
        bool isValid = this.simulationPath.IsSimulationObjectValid(simulationObject, PathNavigatorSemantic.OriginalValue);
        if (base.Inverted)
        {
            return !isValid;
        }
        return isValid;
    }

    public override bool Check(InterpreterContext context)
    {
        if (context == null)
        {
            throw new ArgumentNullException("context");
        }
        // Null context throws above; otherwise it reuses the object check, which throws if the
        // context's simulation object is null.
        return this.Check(context.SimulationObject);
    }

    public override string ToString()
    {
        if (this.simulationPath != null)
        {
            return this.simulationPath.ToString();
        }
        return "Empty prerequisite";
    }
}
