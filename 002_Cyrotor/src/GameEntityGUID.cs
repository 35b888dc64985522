/// <summary>
/// Wraps a ulong identifier as a value type that converts implicitly to and from ulong, orders by
/// its number, and hashes and prints as that raw number. IsValid compares against Zero, which
/// starts as 0, so a freshly defaulted identifier reads as invalid. Equals accepts a boxed
/// GameEntityGUID or a boxed ulong holding the same value. For example, new
/// GameEntityGUID(5).Equals((object)5UL) is true, while a boxed int 5 or null gives false.
/// </summary>
public struct GameEntityGUID : System.IComparable<GameEntityGUID>
{
    public static GameEntityGUID Zero = (GameEntityGUID)0UL;

    private readonly ulong guid;

    public GameEntityGUID(ulong guid)
    {
        this.guid = guid;
    }

    public GameEntityGUID(GameEntityGUID guid)
    {
        this.guid = guid.guid;
    }

    public bool IsValid
    {
        get { return this.guid != Zero.guid; }
    }

    public int CompareTo(GameEntityGUID x)
    {
        return guid.CompareTo(x.guid);
    }

    public override bool Equals(object x)
    {
        if (object.ReferenceEquals(x, null))
        {
            return false;
        }

        if (x.GetType() == typeof(GameEntityGUID))
        {
            return (((GameEntityGUID)x).guid == this.guid);
        }
        else if (x.GetType() == typeof(ulong))
        {
            return ((ulong)x == this.guid);
        }

        return false;
    }

    public override int GetHashCode()
    {
        return this.guid.GetHashCode();
    }

    public override string ToString()
    {
        return this.guid.ToString();
    }

    #region Operators

    public static implicit operator ulong(GameEntityGUID guid)
    {
        return guid.guid;
    }

    public static implicit operator GameEntityGUID(ulong x)
    {
        return new GameEntityGUID(x);
    }

    public static bool operator ==(GameEntityGUID x, GameEntityGUID y)
    {
        return x.guid == y.guid;
    }

    public static bool operator !=(GameEntityGUID x, GameEntityGUID y)
    {
        return x.guid != y.guid;
    }


    #endregion
}
