/*
 * Holds one map region: flags that class it as ocean, wasteland or land, its borders with
 * neighbouring regions, its cells, and runtime links to a city, a minor empire and a naval empire.
 * Fixed map data goes through the binary Serialize/Deserialize pair, while per-game state (custom
 * name, points of interest, neighbourhood bits) goes through ReadXml/WriteXml. Ownership is worked
 * out on each call: an oceanic region whose naval empire has a PirateCouncil agency is judged by
 * the fortresses in it, and any other region by its city's empire. ReadXml needs the game service
 * and its entity repository to be reachable, because it registers each point of interest it loads.
 */
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections.Generic;
using System.IO;

public class Region : IXmlSerializable, IBinarySerializable
{
    /// <summary>
    /// Marks the optional block of continent ID and visual center in the binary stream; Deserialize
    /// compares the next uint with it and, on a mismatch, rewinds so that streams without the block
    /// still load.
    /// </summary>
    public static uint MagicNumber = 6546549u;

    /// <summary>
    /// Null or empty means no custom name: LocalizedName then falls back to Name, and WriteXml
    /// leaves out the attribute.
    /// </summary>
    private string userDefinedName;
    private EventHandler eventUserDefinedNameChange;

    /// <summary>
    /// Raised only through the UserDefinedName setter when the value really changes; ReadXml writes
    /// the field directly, so loading a save raises nothing.
    /// </summary>
    public event EventHandler UserDefinedNameChange
    {
        add
        {
            this.eventUserDefinedNameChange += value;
        }
        remove
        {
            this.eventUserDefinedNameChange -= value;
        }
    }

    /// <summary>
    /// One stretch of boundary shared with a neighbouring region, given as that region's index and
    /// the cells along it; the parameterless constructor leaves index -1 and no cells until
    /// Deserialize fills them.
    /// </summary>
    public class Border : IBinarySerializable
    {
        public Border()
        {
            this.NeighbourRegionIndex = -1;
            this.WorldPositions = new WorldPosition[0];
        }

        public Border(int regionIndex, WorldPosition[] worldPositions)
        {
            this.NeighbourRegionIndex = regionIndex;
            this.WorldPositions = worldPositions;
        }

        public int NeighbourRegionIndex
        {
            get;
            private set;
        }

        public WorldPosition[] WorldPositions
        {
            get;
            private set;
        }

        /// <summary>
        /// Layout is Int16 neighbour index, Int32 cell count, then an Int32 row and an Int32 column
        /// per cell, in the order Serialize writes them.
        /// </summary>
        void IBinarySerializable.Deserialize(BinaryReader reader)
        {
            this.NeighbourRegionIndex = reader.ReadInt16();
            int positionCount = reader.ReadInt32();
            this.WorldPositions = new WorldPosition[positionCount];
            for (int i = 0; i < this.WorldPositions.Length; i++)
            {
                int row = reader.ReadInt32();
                int column = reader.ReadInt32();
                this.WorldPositions[i] = new WorldPosition(row, column);
            }
        }

        void IBinarySerializable.Serialize(BinaryWriter writer)
        {
            // Stored in 16 bits to match ReadInt16, so only indices in the short range survive a
            // round trip.
            writer.Write((short)this.NeighbourRegionIndex);
            writer.Write(this.WorldPositions.Length);
            for (int i = 0; i < this.WorldPositions.Length; i++)
            {
                // Each cell takes eight bytes, so a border of 3 cells uses 2 + 4 + 3 × 8 = 30
                // bytes.
                writer.Write((int)this.WorldPositions[i].Row);
                writer.Write((int)this.WorldPositions[i].Column);
            }
        }
    }

    /// <summary>
    /// Index stays -1 until Deserialize reads it; PointOfInterests stays unset until ReadXml or the
    /// setter assigns it.
    /// </summary>
    public Region()
    {
        this.Borders = new Region.Border[0];
        this.EmpireBitsForNeighbourhood = 0;
        this.Index = -1;
        this.Name = string.Empty;
    }

    public WorldPosition Barycenter
    {
        get;
        private set;
    }

    public int MaximumRadiusFromBarycenter
    {
        get;
        private set;
    }

    public Region.Border[] Borders
    {
        get;
        set;
    }

    public City City
    {
        get;
        set;
    }

    public int EmpireBitsForNeighbourhood
    {
        get;
        set;
    }

    public RegionFlags Flags
    {
        get;
        private set;
    }

    public int ContinentID
    {
        get;
        private set;
    }

    public WorldPosition VisualCenter
    {
        get;
        set;
    }

    public int Index
    {
        get;
        private set;
    }

    public bool IsOcean
    {
        get
        {
            // Each flag test needs every bit of that flag value to be set, not just one of them.
            return (this.Flags & RegionFlags.Oceanic) == RegionFlags.Oceanic;
        }
    }

    public bool IsWasteland
    {
        get
        {
            // Either wasteland orientation is enough to count as wasteland.
            return (this.Flags & RegionFlags.WastesEW) == RegionFlags.WastesEW || (this.Flags & RegionFlags.WastesNS) == RegionFlags.WastesNS;
        }
    }

    public bool IsLand
    {
        get
        {
            return (this.Flags & RegionFlags.Continent) == RegionFlags.Continent;
        }
    }

    [System.Xml.Serialization.XmlIgnore]
    public string LocalizedName
    {
        get
        {
            // A custom name wins; otherwise Name is used as the localization key and also as its
            // fallback, and it is returned raw when no localization service is registered.
            if (!string.IsNullOrEmpty(this.userDefinedName))
            {
                return this.userDefinedName;
            }
            ILocalizationService service = Cyrotor.Unity.Framework.Services.GetService<ILocalizationService>();
            if (service != null)
            {
                return service.Localize(this.Name, this.Name);
            }
            return this.Name;
        }
    }

    public MinorEmpire MinorEmpire
    {
        get;
        set;
    }

    public NavalEmpire NavalEmpire
    {
        get;
        set;
    }

    public Empire Owner
    {
        get
        {
            // With a pirate council, every fortress in this region must share one non-null
            // occupant: two fortresses held by empire A give A, A and B give null, and any empty
            // fortress gives null. The city is not consulted on this path, so an ocean region
            // without fortresses returns null.
            if (this.IsOcean && this.NavalEmpire != null)
            {
                PirateCouncil agency = this.NavalEmpire.GetAgency<PirateCouncil>();
                if (agency != null)
                {
                    Empire result = null;
                    for (int i = 0; i < agency.Fortresses.Count; i++)
                    {
                        if (agency.Fortresses[i].Region.Index == this.Index)
                        {
                            if (agency.Fortresses[i].Occupant == null)
                            {
                                return null;
                            }
                            if (result == null)
                            {
                                result = agency.Fortresses[i].Occupant;
                            }
                            else if (result != agency.Fortresses[i].Occupant)
                            {
                                return null;
                            }
                        }
                    }
                    return result;
                }
            }
            if (this.City != null && this.City.Empire != null)
            {
                return this.City.Empire;
            }
            return null;
        }
    }

    public Cyrotor.StaticString MinorEmpireFactionName
    {
        get;
        internal set;
    }

    public string Name
    {
        get;
        private set;
    }

    public PointOfInterest[] PointOfInterests
    {
        get;
        set;
    }

    [System.Xml.Serialization.XmlElement(ElementName = "UserDefinedName")]
    public string UserDefinedName
    {
        get
        {
            return this.userDefinedName;
        }
        set
        {
            if (this.userDefinedName != value)
            {
                this.userDefinedName = value;
                this.OnUserDefinedNameChange();
            }
        }
    }

    public WorldPosition[] WorldPositions
    {
        get;
        set;
    }

    public void Dispose()
    {
        this.Dispose(true);
    }

    public void ConvertContinentID(int newContinentID)
    {
        this.ContinentID = newContinentID;
    }

    /// <summary>
    /// Reads empire.Index directly, so empire must not be null.
    /// </summary>
    public bool BelongToEmpire(Empire empire)
    {
        return this.BelongToEmpire(empire.Index);
    }

    public bool BelongToEmpire(int empireIndex)
    {
        // Follows the same fortress rule as Owner, compared by index: true only when at least one
        // fortress lies here and every one of them is held by empireIndex.
        if (this.IsOcean && this.NavalEmpire != null)
        {
            PirateCouncil pirateCouncil = this.NavalEmpire.GetAgency<PirateCouncil>();
            if (pirateCouncil != null)
            {
                int fortressCount = 0;
                for (int i = 0; i < pirateCouncil.Fortresses.Count; i++)
                {
                    if (pirateCouncil.Fortresses[i].Region.Index == this.Index)
                    {
                        fortressCount++;
                        // The || stops at the first test, so Occupant.Index is read only when
                        // IsOccupied is true.
                        if (!pirateCouncil.Fortresses[i].IsOccupied || empireIndex != pirateCouncil.Fortresses[i].Occupant.Index)
                        {
                            return false;
                        }
                    }
                }
                // An ocean region with no fortress is not owned by anyone.
                return fortressCount != 0;
            }
        }
        // Used for land regions, and for ocean regions without a naval empire or pirate council.
        return this.City != null && this.City.Empire != null && this.City.Empire.Index == empireIndex;
    }

    /// <summary>
    /// Fields must be read in exactly the order Serialize writes them.
    /// </summary>
    void IBinarySerializable.Deserialize(BinaryReader reader)
    {
        this.Index = reader.ReadInt16();
        this.Name = reader.ReadString();
        this.MinorEmpireFactionName = (Cyrotor.StaticString)reader.ReadString();
        this.Flags = (RegionFlags)reader.ReadUInt32();
        uint marker = reader.ReadUInt32();
        if (Region.MagicNumber == marker)
        {
            // ContinentID is stored in one byte, so only values 0 to 255 survive a round trip.
            this.ContinentID = reader.ReadByte();
            this.VisualCenter = new WorldPosition(reader.ReadInt16(), reader.ReadInt16());
        }
        else
        {
            // Steps back over the four bytes just read so they are reread as the border count;
            // this needs a seekable stream.
            reader.BaseStream.Position -= 4L;
        }
        int borderCount = reader.ReadInt32();
        this.Borders = new Region.Border[borderCount];
        for (int i = 0; i < this.Borders.Length; i++)
        {
            this.Borders[i] = new Region.Border();
            ((IBinarySerializable)this.Borders[i]).Deserialize(reader);
        }
        // A block of entries, each an Int16 followed by a count of float triples, is read only to
        // skip it; Serialize writes zero entries, so its own output leaves the block empty.
        int discardedEntryCount = reader.ReadInt32();
        for (int j = 0; j < discardedEntryCount; j++)
        {
            reader.ReadInt16();
            int discardedValueCount = reader.ReadInt32();
            for (int k = 0; k < discardedValueCount; k++)
            {
                reader.ReadSingle();
                reader.ReadSingle();
                reader.ReadSingle();
            }
        }
        this.Barycenter = new WorldPosition(reader.ReadInt16(), reader.ReadInt16());
        this.MaximumRadiusFromBarycenter = reader.ReadInt32();
    }

    void IBinarySerializable.Serialize(BinaryWriter writer)
    {
        writer.Write((short)this.Index);
        writer.Write(this.Name);
        writer.Write((string)this.MinorEmpireFactionName);
        writer.Write((uint)this.Flags);
        // Written as int, which gives the same four bytes as the uint because the value is below
        // int.MaxValue, so ReadUInt32 in Deserialize matches it.
        writer.Write((int)Region.MagicNumber);
        writer.Write((byte)this.ContinentID);
        writer.Write(this.VisualCenter.Row);
        writer.Write(this.VisualCenter.Column);
        writer.Write(this.Borders.Length);
        int i = 0;
        while (i < this.Borders.Length)
        {
            ((IBinarySerializable)this.Borders[i]).Serialize(writer);
            i++;
        }
        // Zero entries for the block that Deserialize skips.
        writer.Write(0);
        writer.Write(this.Barycenter.Row);
        writer.Write(this.Barycenter.Column);
        writer.Write(this.MaximumRadiusFromBarycenter);
    }

    /// <summary>
    /// Index is not read back here even though WriteXml writes it; it comes from the binary data.
    /// Each point of interest is linked to this region, refreshed and registered, and null entries
    /// are dropped, so the array can be shorter than Count.
    /// </summary>
    public virtual void ReadXml(XmlReader reader)
    {
        IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
        IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
        this.userDefinedName = reader.GetAttribute("UserDefinedName");
        reader.ReadStartElement();
        // Count is read from the PointsOfInterest element before entering it, since the loop needs
        // it up front.
        int pointOfInterestCount = reader.GetAttribute<int>("Count");
        reader.ReadStartElement("PointsOfInterest");
        List<PointOfInterest> pointsOfInterest = new List<PointOfInterest>();
        for (int i = 0; i < pointOfInterestCount; i++)
        {
            PointOfInterest pointOfInterest = reader.ReadElementSerializable<PointOfInterest>();
            if (pointOfInterest != null)
            {
                pointOfInterest.Region = this;
                pointOfInterest.Refresh(true);
                pointsOfInterest.Add(pointOfInterest);
                gameEntityRepositoryService.Register(pointOfInterest);
            }
        }
        this.PointOfInterests = pointsOfInterest.ToArray();
        reader.ReadEndElement("PointsOfInterest");
        this.EmpireBitsForNeighbourhood = reader.ReadElementString<int>("EmpireBitsForNeighbourhood");
    }

    /// <summary>
    /// Attributes must be written before any child element, which is why Index and UserDefinedName
    /// come first.
    /// </summary>
    public virtual void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString<int>("Index", this.Index);
        if (!string.IsNullOrEmpty(this.userDefinedName))
        {
            writer.WriteAttributeString("UserDefinedName", this.userDefinedName);
        }
        writer.WriteStartElement("PointsOfInterest");
        if (this.PointOfInterests != null)
        {
            writer.WriteAttributeString<int>("Count", this.PointOfInterests.Length);
            for (int i = 0; i < this.PointOfInterests.Length; i++)
            {
                IXmlSerializable value = this.PointOfInterests[i];
                writer.WriteElementSerializable<IXmlSerializable>(ref value);
            }
        }
        else
        {
            // A missing array is saved as an empty list, so ReadXml always finds a Count.
            writer.WriteAttributeString<int>("Count", 0);
        }
        writer.WriteEndElement();
        writer.WriteElementString<int>("EmpireBitsForNeighbourhood", this.EmpireBitsForNeighbourhood);
    }

    /// <summary>
    /// PointOfInterests must already be assigned, because its Length is read. Afterwards it is
    /// reset to an empty array, so a second call loops over nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            this.MinorEmpire = null;
            for (int i = 0; i < this.PointOfInterests.Length; i++)
            {
                this.PointOfInterests[i].Dispose();
            }
            this.PointOfInterests = new PointOfInterest[0];
            this.City = null;
            this.Borders = new Region.Border[0];
        }
    }

    /// <summary>
    /// Sends EventArgs.Empty with this region as sender, and only when there are subscribers.
    /// </summary>
    protected virtual void OnUserDefinedNameChange()
    {
        if (this.eventUserDefinedNameChange != null)
        {
            this.eventUserDefinedNameChange(this, EventArgs.Empty);
        }
    }
}
