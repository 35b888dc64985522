/// <summary>
/// How an image fills its rectangle: stretched over it, centred at its own size, cropped to keep
/// its ratio, or repeated.
/// </summary>
public enum AgeImageStretchMode
{
	STRETCH,
	CENTERED,
	PRESERVE_RATIO,
	Tile
}
