/*
 * Keeps scores by name. The dictionary is created on the first Set, and setting an existing name
 * updates that entry in place instead of replacing it.
 */
using Cyrotor;
using System.Collections.Generic;

public class GameScores
{
    public static class Names
    {
        public static readonly StaticString GlobalScore = new StaticString("GlobalScore");
    }

    private Dictionary<StaticString, GameScore> scores;

    public void Set(StaticString name, float value, int rank)
    {
        // A null or empty name is ignored without any error.
        if (StaticString.IsNullOrEmpty(name) == false)
        {
            if (scores == null)
            {
                // A newly created dictionary cannot already hold the name, so control falls
                // through to Add.
                scores = new Dictionary<StaticString, GameScore>();
            }
            else if (scores.ContainsKey(name))
            {
                // Mutating the stored GameScore means an instance already returned by TryGetValue
                // sees the new rank and value.
                scores[name].Rank = rank;
                scores[name].Value = value;
                return;
            }

            scores.Add(name, new GameScore(value, rank));
        }
    }

    public bool TryGetValue(StaticString name, out GameScore score)
    {
        if (scores != null)
        {
            return scores.TryGetValue(name, out score);
        }

        // Before any Set, every lookup fails with a null score.
        score = null;
        return false;
    }
}
