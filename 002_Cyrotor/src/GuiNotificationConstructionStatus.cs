/*
 * Base for construction notifications. It holds constructible elements keyed by context GUID and
 * routes LoadEvent to AddEvent, which derived notifications override to fill the dictionary.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;

public class GuiNotificationConstructionStatus : GuiStackableNotification
{
	protected Dictionary<GameEntityGUID, List<ConstructibleElement>> constructibleByContext = new Dictionary<GameEntityGUID, List<ConstructibleElement>>();

	public GuiNotificationConstructionStatus()
	{
	}

	public Dictionary<GameEntityGUID, List<ConstructibleElement>> ConstructibleByContext
	{
		get
		{
			return this.constructibleByContext;
		}
	}

	public override bool LoadEvent(global::Cyrotor.Unity.Event.Event notification)
	{
		return this.AddEvent(notification);
	}
}
