/*
 * Reward entry that grants a fixed quantity of empire money when it is allocated. It stores the
 * quantity in XML and binary form and shows the city money symbol in the GUI.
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

public class DroppableDust : Droppable, IDroppableWithRewardAllocation
{
    private string symbol;

    public DroppableDust()
    {
    }

    /// <summary>
    /// Transfers Quantity of EmpireMoney to the empire's simulation object through its treasury. A
    /// null empire throws, and an empire without a treasury agency receives nothing.
    /// </summary>
    void IDroppableWithRewardAllocation.AllocateRewardTo(Empire empire, params object[] parameters)
    {
        if (empire == null)
        {
            throw new ArgumentNullException("empire");
        }
        DepartmentOfTheTreasury departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
        if (departmentOfTheTreasury == null)
        {
            return;
        }
        departmentOfTheTreasury.TryTransferResources(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, this.Quantity);
    }

    public override void Deserialize(BinaryReader reader)
    {
        this.Quantity = reader.ReadInt32();
    }

    public override bool Equals(IDroppable other)
    {
        if (!(other is DroppableDust))
        {
            return false;
        }
        return this.Quantity == (other as DroppableDust).Quantity;
    }

    /// <summary>
    /// Steps into the droppable's element before reading the Quantity child.
    /// </summary>
    public override void ReadXml(XmlReader reader)
    {
        reader.ReadStartElement();
        this.Quantity = reader.ReadElementString<int>("Quantity");
    }

    public override void Serialize(BinaryWriter writer)
    {
        writer.Write(this.Quantity);
    }

    public override string ToString()
    {
        return string.Format("Droppable Dust (Quantity: {0})", this.Quantity);
    }

    public override void WriteXml(XmlWriter writer)
    {
        writer.WriteElementString<int>("Quantity", this.Quantity);
    }

    [XmlAttribute]
    public int Quantity
    {
        get;
        set;
    }

    [XmlIgnore]
    public override string GUISymbol
    {
        get
        {
            // The formatted symbol is cached once it is non-empty, and a failed format is logged
            // and retried on the next read.
            if (string.IsNullOrEmpty(this.symbol))
            {
                IGuiService guiService = Services.GetService<IGuiService>();
                if (!guiService.TryFormatSymbol((string)SimulationProperties.CityMoney, ref this.symbol, true))
                {
                    Diagnostics.LogWarning("DroppableDust: Wasn't able to format symbol '{0}'", new object[] { SimulationProperties.CityMoney });
                }
            }
            return this.symbol;
        }
    }
}
