/*
 * Effect service in which Get returns a ulong for a named effect, optionally with an AudioEmitter,
 * and every other method takes that ulong as fxID.
 */
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Cyrotor.Unity.FX;

public interface IFxService : IService
{
	// Methods

	ulong Get(string fxName, AudioEmitter audioEmitter = null);

	bool IsLooping(ulong fxID);

	void Play(ulong fxID, float speedScale = 1);

	void ScaleSpeed(ulong fxID, float speedScale);

	void SetSoundEventName(ulong fxID, string soundEventName);

	void Stop(ulong fxID);

	bool TryGetTransform(ulong fxID, out Transform transform);
}
