using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Order sent for one empire about an infiltrated city. It carries the check's result and a float
/// parameter.
/// </summary>
public class OrderAntiSpyCheck : Order
{
	#region Private fields

	public static StaticString AuthenticationPath = new StaticString("DepartmentOfIntelligence/OrderAntiSpyCheck");

	#endregion

	#region Constructor

    public OrderAntiSpyCheck(int empireIndex, GameEntityGUID cityGuid)
        : base(empireIndex)
	{
        this.InfiltratedCityGUID = cityGuid;
    }

	#endregion

    #region Properties 
    public GameEntityGUID InfiltratedCityGUID { get; set; }

    public DepartmentOfIntelligence.AntiSpyResult AntiSpyResult { get; set; }

    public float AntiSpyParameter { get; set; }
    #endregion

    #region Order implementation

    /// <summary>
    /// Get the path corresponding to the authentication rule.
    /// </summary>
    public override StaticString Path
	{
		get
		{
			return OrderAntiSpyCheck.AuthenticationPath;
		}
	}

    /// <summary>
    /// Use this method to serialize the order.
    /// </summary>
    /// <param name="writer">Writer to use.</param>
    public override void Pack(BinaryWriter writer)
	{
        base.Pack(writer);
        writer.Write((ulong)this.InfiltratedCityGUID);
        // The enum is sent as its Int32 value, so renumbering AntiSpyResult members changes what
        // the other side reads.
        writer.Write((int)this.AntiSpyResult);
        writer.Write(this.AntiSpyParameter);
	}

    /// <summary>
    /// Use this method to deserialize the order.
    /// </summary>
    /// <param name="reader">Reader to use.</param>
    public override void Unpack(BinaryReader reader)
	{
        base.Unpack(reader);
        // Fields are read in the order Pack writes them: GUID, result, then parameter.
        this.InfiltratedCityGUID = (GameEntityGUID)reader.ReadUInt64();
        // The cast does not validate the value, so an unknown integer becomes an undefined enum
        // value.
        this.AntiSpyResult = (DepartmentOfIntelligence.AntiSpyResult)reader.ReadInt32();
        this.AntiSpyParameter = reader.ReadSingle();
	}

    #endregion
}
