/*
 * Data-table record naming one set of raider production rules, loaded from XML. It holds separate
 * ProductionParameters for fortress garrisons, spawned armies and buccaneers, each with a
 * production type, cooldown range, count limits and body ratios. StaticString names are read and
 * written through string XmlSerializableName properties.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml.Serialization;
using System.Xml.Serialization;
public class RaiderProductionDefinition : IDatatableElement
{
	#region Public Struct
    /// <summary>
    /// Min and Max bound the cooldown rolled by ComputeNextSpawnTurn; a range narrower than one
    /// turn is widened to one.
    /// </summary>
    public struct TurnCooldownStruct
	{
        [XmlAttribute]
        public int Min
		{
			get;
			set;
		}
        [XmlAttribute]
        public int Max
        {
            get;
            set;
        }

        [XmlAttribute]
        public string Curve
        {
            get;
            set;
        }
    }
	#endregion 

    [XmlIgnore]
	public StaticString Name
	{
		get;
		set;
    }

	#region Public Properties 

    [XmlAttribute("Name")]
    public string XmlSerializableName
    {
        get { return Name; }
        set { Name = value; }
    }
    
    public ProductionParameters FortressProduction { get; set; }

    public ProductionParameters ArmyProduction { get; set; }

    public ProductionParameters BuccaneerProduction { get; set; }
    
    #endregion 

    #region Public classes

    public class ProductionParameters
    {
        #region Public Enumerations

        /// <summary>
        /// None disables production, One uses the single weakest unoccupied fortress of the region,
        /// and any other value uses every unoccupied fortress in it.
        /// </summary>
        public enum RaiderProductionType
        {
            None = 0,
            One = 1,
            OnePerFortress = 2
        }

        #endregion

        #region Public Properties 

        /// <summary>
        /// Zero or less means no cap beyond the fortress slots or the empire's army slots.
        /// </summary>
        [XmlElement]
        public int UnitCountLimit { get; set; }

        [XmlElement]
        public int ArmyCountLimit { get; set; }

        [XmlElement]
        public TurnCooldownStruct TurnCooldown { get; set; }

        [XmlElement(Type = typeof(UnitBodyRatio), ElementName = "UnitBodyRatio")]
        public UnitBodyRatio[] UnitBodyRatios { get; set; }

        [XmlAttribute]
        public RaiderProductionType ProductionType { get; set; }

        #endregion
    }


    /// <summary>
    /// Ratio is a relative weight: positive weights for listed bodies are normalised into shares,
    /// and zero or less excludes the body from production.
    /// </summary>
    public class UnitBodyRatio
        {
        #region Public Properties 

        [XmlIgnore]
        public StaticString Name
        {
            get;
            set;
        }

        [XmlAttribute]
        public float Ratio { get; set; }
        
        [XmlAttribute("Name")]
        public string XmlSerializableName
        {
            get { return Name; }
            set { Name = value; }
        }

        #endregion 
    }

    #endregion 

}
