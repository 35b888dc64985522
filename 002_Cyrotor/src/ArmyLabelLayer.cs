/*
 * Adds nothing to Layer; only the type tells this layer apart.
 */
using Cyrotor;
using Cyrotor.Unity.Lsrl;
using UnityEngine;

public class ArmyLabelLayer : Layer
{
}
