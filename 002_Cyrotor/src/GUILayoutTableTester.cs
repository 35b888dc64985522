/*
 * Holds an inspector-editable string array and has no behavior.
 */
using UnityEngine;

public class GUILayoutTableTester : MonoBehaviour
{
    public string[] TestData;
}
