/*
 * Describes an army pattern loaded through XmlSerializer as an array of unit descriptions, each
 * read from an AIUnitDescription element. Each description carries minimal quantity, priority and
 * ratio attributes directly, plus a category and tags. The serializer ignores the StaticString and
 * PathTokens properties that hold the category and tags, and instead reads and writes string
 * wrapper properties that convert to and from them.
 */
#region Usings

using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Path;

#endregion

/// <summary>
/// Defines the conditions of an army pattern category 
/// </summary>
public class AIArmyPatternDefinition
{
    #region Public Properties and Indexers

    [XmlElement(ElementName = "AIUnitDescription", Type = typeof(AIUnitDescription))]
    public AIUnitDescription[] UnitDescriptionList { get; set; }

    #endregion

    #region AIUnitDescription

    public class AIUnitDescription
    {
        #region Public Properties and Indexers

        [XmlIgnore]
        public Cyrotor.StaticString AIUnitPatternCategory { get; set; }

        [XmlIgnore]
        public PathTokens AIUnitTokens { get; set; }

        [XmlAttribute]
        public int MinimalQuantity { get; set; }

        [XmlAttribute]
        public int Priority { get; set; }

        [XmlAttribute]
        public float Ratio { get; set; }

        /// <summary>
        /// Serializes <see cref="AIUnitPatternCategory"/>.
        /// </summary>
        /// <value>A string representing the <see cref="AIUnitPatternCategory"/> category.</value>
        [XmlAttribute("AIUnitPatternCategory")]
        public string XmlSerializableAIUnitPatternCategory
        {
            get
            {
                return this.AIUnitPatternCategory;
            }

            set
            {
                this.AIUnitPatternCategory = value;
            }
        }

        [XmlAttribute("Tags")]
        public string XmlSerializableAIUnitTokens
        {
            get
            {
                // Null tokens are written as an empty string.
                return this.AIUnitTokens != null ? this.AIUnitTokens.ToString() : string.Empty;
            }
            set
            {
                // A null or empty Tags attribute leaves AIUnitTokens null, matching the getter, so
                // a description without tags round-trips unchanged.
                if (Cyrotor.StaticString.IsNullOrEmpty(value) == false)
                {
                    // A fresh PathTokens is built on every set, so tokens from an earlier value
                    // are never merged in.
                    this.AIUnitTokens = new PathTokens();
                    this.AIUnitTokens.Parse(value);
                }
                else
                {
                    this.AIUnitTokens = null;
                }
            }
        }

        #endregion
    }

    #endregion
}
