/*
 * Holds the transform, background image and rank label for an infiltration level display; it has
 * no behaviour of its own.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System.Runtime.CompilerServices;
using UnityEngine;

public class InfiltrationLevel : MonoBehaviour
{
	public AgeTransform AgeTransform;

	public AgePrimitiveImage Background;

	public AgePrimitiveLabel Rank;
}
