/*
 * Holds one label, assigned in the inspector, for a credits header.
 */
using UnityEngine;

public class CreditHeaderItem : MonoBehaviour
{
    #region Public inspector fields

    public AgePrimitiveLabel HeaderTitle;

    #endregion
}
