/*
 * Sound event names a pawn uses when a naval move starts, loops and stops.
 */
using UnityEngine;

public class WorldPawnSfxConstraint : MonoBehaviour
{
    public string EventNameOnNavalMoveStop = "Sfx/Boats/Boat_Stop";

    public string EventNameOnNavalMoveStart = "Sfx/Boats/Boat_Start";

    public string EventNameONavalMove = "Sfx/Boats/Boat_Loop";
}
