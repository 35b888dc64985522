/*
 * Base repository contract: enumerable over T, with Register and Unregister for single instances.
 */
using System.Collections;
using System.Collections.Generic;

public interface IRepositoryService<T> : IEnumerable, IEnumerable<T>
{
  void Register(T instance);

  void Unregister(T instance);
}
