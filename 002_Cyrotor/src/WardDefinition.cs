/// <summary>
/// A PillarDefinition filed under the "Ward" category instead of "Pillar".
/// </summary>
public class WardDefinition : PillarDefinition
{
    public static readonly string ReadOnlyCategory = "Ward";

    public WardDefinition()
    {
        this.Category = ReadOnlyCategory;
    }
}
