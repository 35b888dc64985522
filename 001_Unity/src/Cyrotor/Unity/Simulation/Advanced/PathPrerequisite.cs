/*
 * Checks whether a simulation object satisfies a path expression, with the result optionally
 * inverted by the base class flag; the path is read from and written to XML as element text.
 */
namespace Cyrotor.Unity.Simulation.Advanced
{
    public class PathPrerequisite : Prerequisite
    {
        private SimulationPath simulationPath;

        public PathPrerequisite()
        {
        }

        public PathPrerequisite(string path, bool inverted, params string[] flags) : base(inverted, flags)
        {
            this.XmlSerializablePath = path;
        }

        public SimulationPath CurrentSimulationPath
        {
            get
            {
                return this.simulationPath;
            }
        }

        [System.Xml.Serialization.XmlText]
        public string XmlSerializablePath
        {
            get
            {
                if (this.simulationPath == null)
                {
                    return string.Empty;
                }

                return this.simulationPath.ToString();
            }

            // Each assignment builds a new SimulationPath from the text; before any assignment the
            // getter gives an empty string.
            set
            {
                this.simulationPath = new SimulationPath(value);
            }
        }

        public override bool Check(SimulationObject simulationObject)
        {
            if (simulationObject == null)
            {
                throw new System.ArgumentNullException("simulationObject");
            }

            // Check needs a path set through XmlSerializablePath or the constructor; the validity
            // test uses the CheckValidity navigator semantic.
            Diagnostics.Assert(this.simulationPath != null, "The simulationPath is null.");
            bool valid = this.simulationPath.IsSimulationObjectValid(simulationObject, Cyrotor.Path.PathNavigatorSemantic.CheckValidity);
            if (this.Inverted)
            {
                return !valid;
            }

            return valid;
        }

        /// <summary>
        /// Delegates to the object overload, so a context without a simulation object throws
        /// ArgumentNullException for simulationObject.
        /// </summary>
        public override bool Check(InterpreterContext context)
        {
            if (context == null)
            {
                throw new System.ArgumentNullException("context");
            }

            return this.Check(context.SimulationObject);
        }

        public override string ToString()
        {
            return this.XmlSerializablePath;
        }
    }
}
