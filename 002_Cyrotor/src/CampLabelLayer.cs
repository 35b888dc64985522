/*
 * Adds nothing to Layer; only the type tells this layer apart.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class CampLabelLayer : Layer
{
}
