/*
 * MonoBehaviour declaring no members, so adding it gives a GameObject no behaviour.
 */
using UnityEngine;

public class NetworkSynchronizedClock : MonoBehaviour
{
}
