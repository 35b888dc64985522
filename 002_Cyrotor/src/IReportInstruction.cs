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

public interface IReportInstruction
{
  /// <summary>
  /// Pack and Unpack operate on the same stream layout, so every field written in Pack must be read
  /// in Unpack in the same order.
  /// </summary>
  void Pack(System.IO.BinaryWriter writer);

  void Unpack(System.IO.BinaryReader reader);
}
