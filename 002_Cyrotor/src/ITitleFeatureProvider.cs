/// <summary>
/// Exposes a string Title.
/// </summary>
public interface ITitleFeatureProvider
{
  string Title { get; }
}
