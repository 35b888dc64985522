/// <summary>
/// Holds a continent's ID and its ocean and wasteland flags, fixed at construction, plus
/// replaceable region and coastal-region arrays; the parameterless constructor gives ID -1 and null
/// arrays.
/// </summary>
public class Continent
{
    public Continent()
    {
        this.ID = -1;
        this.IsOcean = false;
        this.IsWasteland = false;
    }

    public Continent(int id, bool isOcean, bool isWasteland)
    {
        this.ID = id;
        this.IsOcean = isOcean;
        this.IsWasteland = isWasteland;
    }

    public int[] CostalRegionList { get; set; }

    public int ID { get; private set; }

    public bool IsOcean { get; private set; }

    public bool IsWasteland { get; private set; }

    public int[] RegionList { get; set; }
}
