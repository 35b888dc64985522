/*
 * Per-pawn heights for the army label and the selector effect.
 */
using UnityEngine;

public class WorldPawnInterfaceConstraint : MonoBehaviour
{
    public float ArmyLabelHeightDisplacement;

    public float SelectorFXHeight = 0.8f;
}
