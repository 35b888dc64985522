/*
 * Holds references to one participant's logo, logo background, name and score widgets.
 */
using UnityEngine;

public class ParticipantScoreLine : MonoBehaviour
{
	public AgePrimitiveImage ParticipantLogoBackground;

	public AgePrimitiveImage ParticipantLogo;

	public AgePrimitiveLabel ParticipantName;

	public AgePrimitiveLabel ParticipantScore;
}
