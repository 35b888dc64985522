/// <summary>
/// Game event carrying a village and an instigating empire; the one-empire constructor uses the
/// receiving empire as instigator and leaves the self-dissent flag false.
/// </summary>
public class EventVillageDissent : Cyrotor.Unity.Event.GameEvent
{
	public Cyrotor.Unity.Game.Empire Instigator { get; private set; }
	public Village Village { get; private set; }
	public bool IsSecondEventAsSelfDissent { get; set; }
	public static Cyrotor.StaticString Name = "EventVillageDissent";

	public EventVillageDissent(Cyrotor.Unity.Game.Empire empire, Village village)
		: base(empire, EventVillageDissent.Name, new object[0])
	{
		this.Instigator = empire;
		this.Village = village;
		this.IsSecondEventAsSelfDissent = false;
	}

	public EventVillageDissent(Cyrotor.Unity.Game.Empire empire, Village village, Cyrotor.Unity.Game.Empire instigator)
		: base(empire, EventVillageDissent.Name, new object[0])
	{
		this.Instigator = instigator;
		this.Village = village;
		// Compares the empires by Index, so if both have index 3 the flag is true, and any
		// differing index makes it false; instigator must be non-null.
		this.IsSecondEventAsSelfDissent = (empire.Index == instigator.Index);
	}
}
