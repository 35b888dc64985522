/*
 * Holds one image primitive, assigned in the inspector, for credits.
 */
using UnityEngine;

public class CreditImageItem : MonoBehaviour
{
    #region Public inspector fields

    public AgePrimitiveImage ImagePrimitive;

    #endregion
}
