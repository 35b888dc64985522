/*
 * Holds one label, assigned in the inspector, for credits paragraph text.
 */
using UnityEngine;

public class CreditParagraphItem : MonoBehaviour
{
    #region Public inspector fields

    public AgePrimitiveLabel ParagraphContent;

    #endregion
}
