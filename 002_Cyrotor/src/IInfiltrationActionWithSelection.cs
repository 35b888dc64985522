/*
 * Exposes a settable System.Type, so a modal panel is named by its class rather than by an
 * instance.
 */
using System;
using UnityEngine;

public interface IInfiltrationActionWithSelection
{
	Type ModalPanelType { get; set; }
}
