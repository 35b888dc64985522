namespace Cyrotor.Unity.Simulation
{
    using System.Xml.Serialization;

    /// <summary>
    /// Holds a path string read from the Path XML attribute.
    /// </summary>
    public struct SimulationPathPrerequisite
    {
        /// <summary>
        /// Gets or sets the path.
        /// </summary>
        /// <value>The path.</value>
        [XmlAttribute("Path")]
        public string Path { get; set; }
    }
}
