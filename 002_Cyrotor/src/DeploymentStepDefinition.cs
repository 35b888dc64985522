/*
 * Defines one deployment step as it is loaded from a data table by XML serialization: rule flags
 * and limits as elements, the name and a random range as attributes, and the start turn as a
 * "[min,max]" string. The string-typed Xml properties convert to and from the StaticString name
 * and the two integer bounds.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class DeploymentStepDefinition : IDatatableElement
{
    [XmlElement]
    public bool ArmyAttackAllowed { get; set; }

    [XmlElement]
    public bool ArmySpawnAllowed { get; set; }

    [XmlElement]
    public int MaxRoamingArmySize { get; set; }

    [XmlElement]
    public int MaxSpawnedArmyPerTurn { get; set; }

    /// <summary>
    /// DefaultValue(true) only tells the serializer which value it may omit; it does not set the
    /// property.
    /// </summary>
    [XmlElement]
    [DefaultValue(true)]
    public bool ArmyStayInRegion { get; set; }

    [XmlElement]
    public bool VillageAttackAllowed { get; set; }

    [XmlElement]
    public bool FortressAttackAllowed { get; set; }

    [XmlElement]
    public bool CityAttackAllowed { get; set; }

    [XmlElement]
    public bool CitySiegeAllowed { get; set; }

    [XmlElement]
    public int CitySiegeDuration { get; set; }

    [XmlElement]
    public float MaxArmyPerVillage { get; set; }

    [XmlElement]
    public float MaxArmyPerFortress { get; set; }

    /// <summary>
    /// These bounds are set only through XmlSerializableStartTurn.
    /// </summary>
    [XmlIgnore]
    public int MaximumStartTurn { get; private set; }

    [XmlIgnore]
    public int MinimumStartTurn { get; private set; }

    [XmlIgnore]
    public StaticString Name { get; private set; }

    [XmlAttribute]
    public float RandomRange { get; set; }

    [XmlAttribute("Name")]
    public string XmlSerializableName
    {
        get
        {
            return this.Name;
        }
        set
        {
            this.Name = value;
        }
    }

    [XmlElement("StartTurn")]
    public string XmlSerializableStartTurn
    {
        get
        {
            // Example: bounds 10 and 20 give "[10,20]".
            return string.Format("[{0},{1}]", this.MinimumStartTurn, this.MaximumStartTurn);
        }
        set
        {
            // Brackets are stripped wherever they appear before the split, so "[10,20]" yields
            // "10" and "20"; int.TryParse accepts surrounding spaces.
            string str = value.Replace("[", string.Empty).Replace("]", string.Empty);
            string[] strArray = str.Split(new char[] { ',' });

            // Any other number of parts sets both bounds to int.MaxValue.
            if (strArray.Length != 2)
            {
                Diagnostics.LogError("Can't parse start turn string {0}.", new object[] { value });
                this.MinimumStartTurn = int.MaxValue;
                this.MaximumStartTurn = int.MaxValue;
                return;
            }

            int result = 0;
            // A part that fails to parse is logged and leaves its bound unchanged, while the other
            // bound is still set.
            if (int.TryParse(strArray[0], out result))
            {
                this.MinimumStartTurn = result;
            }
            else
            {
                Diagnostics.LogError("Can't parse start turn string {0}.", new object[] { strArray[0] });
            }

            if (int.TryParse(strArray[1], out result))
            {
                this.MaximumStartTurn = result;
            }
            else
            {
                Diagnostics.LogError("Can't parse start turn string {0}.", new object[] { strArray[1] });
            }
        }
    }
}
