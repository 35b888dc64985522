/*
 * Gives an infiltration action a settable array of named XML booster references and an integer
 * duration.
 */
using Cyrotor.Unity.Xml;
using UnityEngine;

public interface IInfiltrationActionWithBooster
{
	XmlNamedReference[] BoosterReferences { get; set; }

	int Duration { get; set; }
}
