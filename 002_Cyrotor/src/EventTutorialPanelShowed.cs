/// <summary>
/// Plain Event with no empire that carries the panel together with its type name and panel name;
/// the constructor's panelType parameter is stored as PanelTypeName.
/// </summary>
public class EventTutorialPanelShowed : Cyrotor.Unity.Event.Event
{
	public Cyrotor.StaticString PanelTypeName { get; private set; }
	public Cyrotor.StaticString PanelName { get; private set; }
	public Cyrotor.Unity.Gui.GuiPanel Panel { get; private set; }
	public static Cyrotor.StaticString Name = "EventTutorialPanelShowed";

	public EventTutorialPanelShowed(Cyrotor.StaticString panelType, Cyrotor.StaticString panelName, Cyrotor.Unity.Gui.GuiPanel panel)
		: base(EventTutorialPanelShowed.Name, new object[0])
	{
		this.PanelTypeName = panelType;
		this.PanelName = panelName;
		this.Panel = panel;
	}
}
