/*
 * Subclasses the framework audio receiver, adding only an empty constructor.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public class AudioReceiver : Cyrotor.Unity.Audio.AudioReceiver
{
    public AudioReceiver()
    {
    }
}
