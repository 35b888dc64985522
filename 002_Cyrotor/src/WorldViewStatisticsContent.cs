/*
 * Accumulates how many tiles count toward a named statistic and how many of them are on the left
 * side. These counts are turned into a stereo pan value and a fraction of a given tile total.
 */
using Cyrotor;
using UnityEngine;

public struct WorldViewStatisticsContent
{
    public WorldViewStatisticsContent(StaticString statisticName, int numberOfTiles, int numberOfTilesOnTheLeftSide)
    {
        this.StatisticName = statisticName;
        this.NumberOfTiles = numberOfTiles;
        this.NumberOfTilesOnTheLeftSide = numberOfTilesOnTheLeftSide;
    }

    /// <summary>
    /// Maps the left share to a value from -1 to 1. For example, 3 left out of 4 gives 0.5, all
    /// tiles left gives 1, none gives -1, and no tiles gives 0.
    /// </summary>
    public float Panoramic
    {
        get
        {
            if (this.NumberOfTiles <= 0)
            {
                return 0f;
            }
            return Mathf.Clamp(2f * this.NumberOfTilesOnTheLeftSide / this.NumberOfTiles - 1f, -1f, 1f);
        }
    }

    public void Clear()
    {
        this.NumberOfTiles = 0;
        this.NumberOfTilesOnTheLeftSide = 0;
    }

    public void AddTile(int tile, int left)
    {
        this.NumberOfTiles += tile;
        this.NumberOfTilesOnTheLeftSide += left;
    }

    /// <summary>
    /// Returns a fraction clamped to 0..1, for example 30 of 120 gives 0.25, or 0 when tilesCount
    /// is not positive.
    /// </summary>
    public float GetScreenOccupationPercent(int tilesCount)
    {
        if (tilesCount <= 0)
        {
            return 0f;
        }
        return Mathf.Clamp(this.NumberOfTiles / (float)tilesCount, 0f, 1f);
    }

    public int NumberOfTiles;

    public int NumberOfTilesOnTheLeftSide;

    public StaticString StatisticName;
}
