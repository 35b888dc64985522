/*
 * Holds references to a grid line and its text label; it has no behaviour of its own.
 */
using UnityEngine;

public class ScoreGridLabel : MonoBehaviour
{
	public AgePrimitiveLineRectilinear GridImage;
	public AgePrimitiveLabel GridLabel;
}
