/*
 * Holds the logo, logo background, name and score widgets of one participant's row.
 */
using UnityEngine;

public class ParticipantScoreLine : MonoBehaviour
{
    public AgePrimitiveImage ParticipantLogoBackground;
    public AgePrimitiveImage ParticipantLogo;
    public AgePrimitiveLabel ParticipantName;
    public AgePrimitiveLabel ParticipantScore;
}
