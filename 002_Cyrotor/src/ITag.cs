/// <summary>
/// Exposes a Tag that can be read and replaced.
/// </summary>
public interface ITag
{
  Tag Tag { get; set; }
}
