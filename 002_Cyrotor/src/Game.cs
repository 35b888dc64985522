using System;
using System.Diagnostics;
using Cyrotor;
using UnityEngine;

/// <summary>
/// The game in progress: its empires (majors first, then the minor, naval and lesser ones), its
/// world, its turn and the settings it was created with (difficulty, speed...). Game.Time is the
/// clock that dates the game's events (arrivals, encounter phases...), in seconds.
/// </summary>
public class Game : Cyrotor.Unity.Game.Game
{
	/// <summary>
	/// The color under which privateer armies show to other empires.
	/// </summary>
	public static readonly Color PrivateersColor = new Color(0.25f, 0.25f, 0.25f, 1f);

	private static readonly Stopwatch Clock = Stopwatch.StartNew();

	public Game()
	{
		this.Empires = new Empire[0];
		this.GameDifficulty = StaticString.Empty;
		this.GameSpeed = StaticString.Empty;
		this.MinorFactionDifficulty = StaticString.Empty;
	}

	/// <summary>
	/// Seconds since the game's clock started.
	/// </summary>
	public static double Time
	{
		get
		{
			return Game.Clock.Elapsed.TotalSeconds;
		}
	}

	public Empire[] Empires { get; set; }

	public StaticString GameDifficulty { get; set; }

	public StaticString GameSpeed { get; set; }

	public StaticString MinorFactionDifficulty { get; set; }

	public int Turn { get; set; }

	public World World { get; set; }

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.Empires != null)
		{
			for (int index = 0; index < this.Empires.Length; index++)
			{
				if (this.Empires[index] != null)
				{
					this.Empires[index].Dispose();
				}
			}
			this.Empires = new Empire[0];
		}
		this.World = null;
		base.Dispose(disposing);
	}
}
