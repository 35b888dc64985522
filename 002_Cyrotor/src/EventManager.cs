/*
 * Subclasses the framework event manager without adding any members.
 */
using Cyrotor.Unity.Event;
using UnityEngine;

public class EventManager : Cyrotor.Unity.Event.EventManager
{
}
