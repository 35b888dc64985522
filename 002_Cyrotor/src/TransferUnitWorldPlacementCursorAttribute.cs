/*
 * Attribute whose Type property names TransferUnitWorldPlacementCursor as the cursor class.
 */
using System;

public class TransferUnitWorldPlacementCursorAttribute : WorldPlacementCursorAttribute
{
  public override Type Type
  {
    get
    {
      return typeof (TransferUnitWorldPlacementCursor);
    }
  }
}
