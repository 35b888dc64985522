using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Unity.AI.Decision;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// Base contract shared by the typed repositories: register and unregister by instance, and
/// enumerate the registered items.
/// </summary>
public interface IRepositoryService<T> : IEnumerable, IEnumerable<T>
{
  void Register(T instance);

  void Unregister(T instance);
}
