/// <summary>
/// Gives a droppable an integer quantity through a read-only property.
/// </summary>
public interface IDroppableWithQuantity
{
	// Properties
	int Quantity { get; }
}
