/// <summary>
/// Game event describing a wonder's state for an empire through EventWonderType, with an optional
/// builder empire and dust refund.
/// </summary>
public class EventWonder : Cyrotor.Unity.Event.GameEvent
{
    public Empire BuilderEmpire { get; private set; }
    public float DustRefund { get; private set; }
    public EventWonder.EventWonderType Type { get; private set; }
    public ConstructibleElement Wonder { get; private set; }
    public static Cyrotor.StaticString Name = "EventWonder";

    /// <summary>
    /// This overload leaves Type at CanBuild, the enum's default value.
    /// </summary>
    public EventWonder(Cyrotor.Unity.Game.Empire empire)
        : base(empire, EventWonder.Name, new object[0])
    {
    }

    /// <summary>
    /// Chains to the one-argument constructor so that the base is set up there first, then fills in
    /// the payload; builderEmpire defaults to null and refund to 0f.
    /// </summary>
    public EventWonder(Cyrotor.Unity.Game.Empire empire, ConstructibleElement wonder, EventWonder.EventWonderType type, Empire builderEmpire = null, float refund = 0f)
        : this(empire)
    {
        this.Type = type;
        this.Wonder = wonder;
        this.BuilderEmpire = builderEmpire;
        this.DustRefund = refund;
    }
    /// <summary>
    /// Members take the implicit values 0 through 3 in declaration order.
    /// </summary>
    public enum EventWonderType
    {
        CanBuild,
        Building,
        Completed,
        Failed
    }
}
