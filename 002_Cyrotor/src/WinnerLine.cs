/*
 * Holds the image and label widgets of one winner row and has no logic.
 */
using UnityEngine;

public class WinnerLine : MonoBehaviour
{
	public AgePrimitiveImage	WinnerPortrait;
	public AgePrimitiveImage	WinnerLogoNackground;
	public AgePrimitiveImage	WinnerLogo;
	public AgePrimitiveLabel	WinnerName;
	public AgePrimitiveLabel	WinnerFaction;
	public AgePrimitiveLabel	WinnerCondition;
}
