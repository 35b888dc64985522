/*
 * Tutorial active flag plus a StaticString-keyed value store. Values are read as a string or as T,
 * with a default or in Try form, and written as a string or as T.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

public interface ITutorialService : IService
{
  bool IsActive { get; set; }

  string GetValue(StaticString key);

  T GetValue<T>(StaticString key);

  T GetValue<T>(StaticString key, T defaultValue);

  void SetValue<T>(StaticString key, T value);

  void SetValue(StaticString key, string value);

  bool TryGetValue(StaticString key, out string value);

  bool TryGetValue<T>(StaticString key, out T value);
}
