/*
 * Declares a subclass of EventTriggerListener that adds and overrides no members.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class DynamicEventTriggerListener : EventTriggerListener
{
}
