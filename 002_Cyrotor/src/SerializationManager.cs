/*
 * Subclass of the framework serialization manager that adds nothing beyond an empty constructor.
 */
using UnityEngine;

using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Serialization;

public class SerializationManager : Cyrotor.Unity.Serialization.SerializationManager
{
    public SerializationManager()
    {
    }
}
