/// <summary>
/// A primitive that shows a text.
/// </summary>
public abstract class AgePrimitiveWithTextField : AgePrimitive
{
	public abstract string Text { get; set; }
}
