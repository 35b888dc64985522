/*
 * Holds one score's value and its rank; both can be changed after construction.
 */
using Cyrotor.Unity.Game;

public class GameScore
{
    public GameScore(float value, int rank)
    {
        this.Rank = rank;
        this.Value = value;
    }

    public int Rank { get; set; }

    public float Value { get; set; }
}
