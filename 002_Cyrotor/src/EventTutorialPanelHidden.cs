/// <summary>
/// Plain Event with no empire that carries the panel together with its type name and panel name;
/// the constructor's panelType parameter is stored as PanelTypeName.
/// </summary>
public class EventTutorialPanelHidden : Cyrotor.Unity.Event.Event
{
	public Cyrotor.StaticString PanelTypeName { get; private set; }
	public Cyrotor.StaticString PanelName { get; private set; }
	public Cyrotor.Unity.Gui.GuiPanel Panel { get; private set; }
	public static Cyrotor.StaticString Name = "EventTutorialPanelHidden";

	public EventTutorialPanelHidden(Cyrotor.StaticString panelType, Cyrotor.StaticString panelName, Cyrotor.Unity.Gui.GuiPanel panel)
		: base(EventTutorialPanelHidden.Name, new object[0])
	{
		this.PanelTypeName = panelType;
		this.PanelName = panelName;
		this.Panel = panel;
	}
}
