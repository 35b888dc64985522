/*
 * Gives a default class and a sequence of parent simulation descriptor references.
 */
using Cyrotor;
using System.Collections.Generic;

public interface IParentDescriptorProvider
{
  StaticString DefaultClass { get; }

  IEnumerable<ParentSimulationDescriptorReference> GetParentDescriptors();
}
