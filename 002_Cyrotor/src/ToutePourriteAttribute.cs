/// <summary>
/// Attribute whose only data is a settable Author string.
/// </summary>
public class ToutePourriteAttribute : System.Attribute
{
    public string Author { get; set; }
}
