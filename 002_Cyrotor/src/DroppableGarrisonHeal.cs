/*
 * Reward entry that heals the units of garrisons passed as allocation parameters by a fixed
 * HealthGain. It stores that amount as a single float in XML and binary form and shows the health
 * symbol in the GUI.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.IO;
using System.Xml.Serialization;

public class DroppableGarrisonHeal : Droppable, IDroppableWithRewardAllocation
{
    private string symbol;

    public DroppableGarrisonHeal()
    {
    }

    public DroppableGarrisonHeal(float healthGain)
    {
        this.HealthGain = healthGain;
    }

    /// <summary>
    /// Heals every Garrison among the parameters that belongs to the given empire, so several
    /// garrisons can be healed by one allocation. Parameters that are not garrisons, and garrisons
    /// of other empires, are ignored.
    /// </summary>
    void IDroppableWithRewardAllocation.AllocateRewardTo(Empire empire, params object[] parameters)
    {
        if (empire == null)
        {
            throw new ArgumentNullException("empire");
        }
        if (parameters != null)
        {
            for (int index = 0; index < parameters.Length; index++)
            {
                Garrison garrison = parameters[index] as Garrison;
                if (garrison != null && garrison.Empire == empire)
                {
                    DepartmentOfDefense.HealUnits(garrison.Units, this.HealthGain);
                }
            }
        }
    }

    public override void Deserialize(BinaryReader reader)
    {
        this.HealthGain = reader.ReadSingle();
    }

    /// <summary>
    /// HealthGain values are compared with exact float equality.
    /// </summary>
    public override bool Equals(IDroppable other)
    {
        if (!(other is DroppableGarrisonHeal))
        {
            return false;
        }
        return this.HealthGain == (other as DroppableGarrisonHeal).HealthGain;
    }

    public override void ReadXml(XmlReader reader)
    {
        reader.ReadStartElement();
        this.HealthGain = reader.ReadElementString<float>("HealthGain");
    }

    public override void Serialize(BinaryWriter writer)
    {
        writer.Write(this.HealthGain);
    }

    public override string ToString()
    {
        return string.Format("Droppable Army Heal (HealthGain: {0})", this.HealthGain);
    }

    public override void WriteXml(XmlWriter writer)
    {
        writer.WriteElementString<float>("HealthGain", this.HealthGain);
    }

    [XmlAttribute]
    public float HealthGain
    {
        get;
        set;
    }

    [XmlIgnore]
    public override string GUISymbol
    {
        get
        {
            // The health symbol is formatted once and cached, and a failed format is logged and
            // retried on the next read.
            if (string.IsNullOrEmpty(this.symbol))
            {
                IGuiService guiService = Services.GetService<IGuiService>();
                if (!guiService.TryFormatSymbol((string)SimulationProperties.Health, ref this.symbol, true))
                {
                    Diagnostics.LogWarning("DroppableArmyHeal : Wasn't able to format symbol '{0}'", new object[] { SimulationProperties.Health });
                }
            }
            return this.symbol;
        }
    }
}
