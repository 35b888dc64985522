/*
 * Game-specific subclass of the framework's Bink background movie bootstrapper, with no changes.
 */
using Cyrotor.Unity.Framework;

public class BackgroundMovieBootstrapper : BackgroundBinkMovieBootstrapper
{
  public BackgroundMovieBootstrapper()
  {
  }
}
