/*
 * A serializable zoom level: a name, bounds stored as strings, and an optional flag.
 */
using System;

[Serializable]
public class ZoomDescriptor
{
    public string Name;

    public string MinimumValue;

    public string MaximumValue;

    public bool IsOptional;
}
