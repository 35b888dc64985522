/*
 * Serializable camera clip-plane distances and field of view, with defaults.
 */
using System;
using UnityEngine;

[Serializable]
public class CameraSettings
{
	public float NearClipPlane = 0.1f;
	public float FarClipPlane = 1000f;
	public float FieldOfView = 40f;
}
