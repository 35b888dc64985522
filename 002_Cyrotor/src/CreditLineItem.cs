/*
 * Holds two labels, a title and a name, for a credits line.
 */
using UnityEngine;

public class CreditLineItem : MonoBehaviour
{
    #region Public inspector fields

    public AgePrimitiveLabel Title;
    public AgePrimitiveLabel Name;

    #endregion
}
