/*
 * Describes a request made through infiltration of a city to start leeches, each given as a
 * definition name and a duration, and serializes it to a binary stream.
 * IOrderByInfiltrationExtension writes and reads the shared infiltration fields between the base
 * fields and the leech data, so the two halves must stay in step. Counts here are 32-bit ints, and
 * Unpack rejects negative ones before reading any element.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderStartLeechByInfiltration : Order, IOrderByInfiltration
{
	public OrderStartLeechByInfiltration(int empireIndex, GameEntityGUID garrisonGuid, LeechDescription[] leechDescriptions, StaticString infiltrationActionName) : 
        base(empireIndex)
	{
		// The garrison GUID is stored as the infiltrated city's GUID. LeechGuid stays null until
		// it is set or unpacked.
		this.InfiltratedCityGUID = garrisonGuid;
		this.InfiltrationActionName = infiltrationActionName;
		this.LeechDescriptions = leechDescriptions;
	}

	public static StaticString AuthenticationPath = "DepartmentOfIntelligence/OrderStartLeechByInfiltration";

    public GameEntityGUID InfiltratedCityGUID { get; set; }

    public string InfiltrationActionName { get; set; }

    public ConstructionCost[] InfiltrationCosts { get; set; }

    public DepartmentOfIntelligence.AntiSpyResult AntiSpyResult { get; set; }

    public float AntiSpyParameter { get; set; }

    public GameEntityGUID[] LeechGuid { get; set; }

    public LeechDescription[] LeechDescriptions { get; set; }

    public override StaticString Path
    {
        get { return AuthenticationPath; }
    }

    /// <summary>
    /// Duration defaults to -1 when not given. The string property lets XmlSerializer read and
    /// write the name as an attribute, while the StaticString property itself is ignored.
    /// </summary>
    public class LeechDescription
	{
		public LeechDescription()
		{
			this.Duration = -1;
		}

		[XmlIgnore]
		public StaticString LeechDefinitionName { get; set; }
		public int Duration { get; set; }

		[XmlAttribute("LeechDefinitionName")]
		public string XmlSerializableLeechDefinitionName
		{
			get { return this.LeechDefinitionName; }
			set { this.LeechDefinitionName = value; }
		}
	}

    public override void Pack(System.IO.BinaryWriter writer)
    {
        base.Pack(writer);
        IOrderByInfiltrationExtension.Pack(this, writer);
        // Unlike the Int16 counts in the other orders, this count is a full Int32.
        // LeechDescriptions must not be null, since its Length is read directly.
        writer.Write(this.LeechDescriptions.Length);
        for (int i = 0; i < this.LeechDescriptions.Length; i++)
        {
            writer.Write(this.LeechDescriptions[i].LeechDefinitionName);
            writer.Write(this.LeechDescriptions[i].Duration);
        }
        // A null GUID array is written as count 0, so after Unpack it comes back as an empty
        // array, not null.
        if (this.LeechGuid == null)
        {
            writer.Write(0);
        }
        else
        {
            writer.Write(this.LeechGuid.Length);
            for (int i = 0; i < this.LeechGuid.Length; i++)
            {
                writer.Write((ulong)this.LeechGuid[i]);
            }
        }
    }

    public override void Unpack(System.IO.BinaryReader reader)
    {
        base.Unpack(reader);
        IOrderByInfiltrationExtension.Unpack(this, reader);
        // ReadCount throws on a negative count, where the loop alone would just run zero times and
        // leave the stream misaligned.
        int length = ReadCount(reader);
        List<LeechDescription> leechDescriptions = new List<LeechDescription>();
        for (int i = 0; i < length; i++)
        {
            LeechDescription leechDescription = new LeechDescription();
            leechDescription.LeechDefinitionName = reader.ReadString();
            leechDescription.Duration = reader.ReadInt32();
            leechDescriptions.Add(leechDescription);
        }
        this.LeechDescriptions = leechDescriptions.ToArray();
        length = ReadCount(reader);
        List<GameEntityGUID> leechGuid = new List<GameEntityGUID>();
        for (int i = 0; i < length; i++)
        {
            leechGuid.Add((GameEntityGUID)reader.ReadUInt64());
        }
        this.LeechGuid = leechGuid.ToArray();
    }

    /// <summary>
    /// Reads one Int32 count: -1 throws InvalidDataException, 0 yields an empty array, and 3 makes
    /// the caller read three elements.
    /// </summary>
    private static int ReadCount(System.IO.BinaryReader reader)
    {
        int count = reader.ReadInt32();
        if (count < 0)
        {
            throw new System.IO.InvalidDataException("Negative element count.");
        }
        return count;
    }
}
