/// <summary>
/// Reference droppable whose target is a Droplist entry; only ToString differs.
/// </summary>
public class DroppableReferenceList : DroppableReference<Droplist>
{
    public DroppableReferenceList()
    {
    }

    public override string ToString()
    {
        return string.Format("Droppable List (Name: {0})", Name);
    }
}
