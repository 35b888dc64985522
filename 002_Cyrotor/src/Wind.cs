/*
 * Value pair of direction and strength; Wind.Invalid (-1, -1) means no wind, and IsValid compares
 * both fields against it.
 */
using System;

public struct Wind
{
    public int Direction;
    public int Strength;

    public Wind(int direction, int strength)
    {
        this.Direction = direction;
        this.Strength = strength;
    }

    public Wind(Wind other)
    {
        this.Direction = other.Direction;
        this.Strength = other.Strength;
    }

    public static Wind Invalid = new Wind(-1, -1);

    public bool IsValid()
    {
        return !this.Equals(Wind.Invalid);
    }
}
