/*
 * Base for conditions checked against a simulation object or an interpreter context, holding an
 * Inverted switch and a list of flags. The flags live as a StaticString array.
 * XmlSerializableFlags converts them to and from a single separated attribute string for XML.
 */
namespace Cyrotor.Unity.Simulation.Advanced
{
    public abstract class Prerequisite : Cyrotor.Unity.AI.Decision.IAIPrerequisite<InterpreterContext>
    {
        public Prerequisite()
        {
            this.Inverted = false;
        }

        /// <summary>
        /// A null flags argument leaves Flags null, while an empty one gives an empty array.
        /// </summary>
        public Prerequisite(bool inverted, params string[] flags)
        {
            this.Inverted = inverted;
            this.Flags = null;
            if (flags != null)
            {
                this.Flags = new StaticString[flags.Length];
                for (int index = 0; index < flags.Length; index++)
                {
                    this.Flags[index] = (StaticString)flags[index];
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public StaticString[] Flags { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public bool Inverted { get; set; }

        [System.Xml.Serialization.XmlAttribute("Flags")]
        public string XmlSerializableFlags
        {
            // Joins with the first entry of String.Separators; null, empty and one-element lists
            // return without a builder.
            get
            {
                if (this.Flags == null || this.Flags.Length == 0)
                {
                    return string.Empty;
                }

                if (this.Flags.Length == 1)
                {
                    return (string)this.Flags[0];
                }

                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                for (int index = 0; index < this.Flags.Length; index++)
                {
                    builder.Append((string)this.Flags[index]);
                    if (index < this.Flags.Length - 1)
                    {
                        builder.Append(String.Separators[0]);
                    }
                }

                return builder.ToString();
            }

            set
            {
                // A null or empty attribute gives an empty array, not null. Split is called
                // without options, so adjacent separators yield empty flag entries.
                string[] flags = string.IsNullOrEmpty(value) ? new string[0] : value.Split(String.Separators);
                this.Flags = new StaticString[flags.Length];
                for (int index = 0; index < flags.Length; index++)
                {
                    this.Flags[index] = (StaticString)flags[index];
                }
            }
        }

        public abstract bool Check(SimulationObject simulationObject);

        public abstract bool Check(InterpreterContext context);
    }
}
