using System;
using Cyrotor;
using UnityEngine;

/// <summary>
/// Writes instances into the blocks of the instanced meshes. An instance is a few Color32
/// pixels of a line of instance data, which the instancing shaders decode:
/// - a mesh instance (PositionForwardScaleZPixelsPerInstance pixels): pixel 0 holds X (r high
///   byte, g low byte) and Y (b low byte, a high byte), pixel 1 holds Z (r high, g low) and the
///   forward direction as an angle (b low, a high), pixel 2 holds the scale (r low, g high);
/// - an icon instance (PositionTexCoordWorldScaleTextureScalePixelsPerInstance pixels): pixels 0
///   and 1 as for a mesh, pixel 2 holds the world scale (r low, g high) and the texture scale
///   (b low, a high), pixel 3 holds the texture coordinates (r, g) and two bytes of custom data
///   (b, a).
/// An object made of several meshes takes one entry for each of its meshes, next to each other,
/// all at the same place.
/// Positions are absolute world positions, in fixed steps: X and Z in steps of
/// PositionXZEncodingStep from 0, Y in steps of PositionYEncodingStep from PositionYEncodingMin.
/// </summary>
public static class InstanciedMeshHelpers
{
	public const int PositionForwardScaleZPixelsPerInstance = 3;

	public const int PositionTexCoordWorldScaleTextureScalePixelsPerInstance = 4;

	/// <summary>
	/// The world distance between two encoded values of X or Z.
	/// </summary>
	public const float PositionXZEncodingStep = 1f / 64f;

	/// <summary>
	/// The world distance between two encoded values of Y.
	/// </summary>
	public const float PositionYEncodingStep = 1f / 256f;

	/// <summary>
	/// The lowest altitude that can be encoded (encoded as 0).
	/// </summary>
	public const float PositionYEncodingMin = -64f;

	/// <summary>
	/// The scale between two encoded values of a scale (mesh scale or icon world scale).
	/// </summary>
	public const float ScaleEncodingStep = 1f / 256f;

	/// <summary>
	/// The scale between two encoded values of an icon's texture scale.
	/// </summary>
	public const float TextureScaleEncodingStep = 1f / 4096f;

	private const int MaxEncodedValue = ushort.MaxValue;

	/// <summary>
	/// Adds an instance of a mesh object: its position, its forward direction on the ground
	/// plane (x, z) and its scale.
	/// </summary>
	public static void AddInstance(InstanciedMeshHolders instanciedMeshHolders, InstanciedMeshBlock instanciedMeshBlock, Vector3 position, Vector2 forward2D, float scale, int meshIndex)
	{
		if (!InstanciedMeshHelpers.CheckBlock(instanciedMeshHolders, instanciedMeshBlock, InstanciedMeshHelpers.PositionForwardScaleZPixelsPerInstance, meshIndex))
		{
			return;
		}

		Color32 pixel0 = InstanciedMeshHelpers.EncodeXY(position);
		Color32 pixel1 = InstanciedMeshHelpers.EncodeZForward(position, forward2D);
		int encodedScale = InstanciedMeshHelpers.Encode(scale, 0f, InstanciedMeshHelpers.ScaleEncodingStep);
		Color32 pixel2 = new Color32((byte)(encodedScale & 255), (byte)(encodedScale >> 8), 0, 0);
		int partCount = instanciedMeshHolders.GetObjectInfosMeshCount(meshIndex);
		for (int part = 0; part < partCount; part++)
		{
			instanciedMeshBlock.MeshIndices.Add(meshIndex);
			instanciedMeshBlock.MeshColors.Add(pixel0);
			instanciedMeshBlock.MeshColors.Add(pixel1);
			instanciedMeshBlock.MeshColors.Add(pixel2);
		}
	}

	/// <summary>
	/// Adds an instance of an icon: its position, its direction on the ground plane, the
	/// coordinates of its picture in the texture, its world and texture scales and two bytes the
	/// icon's shader reads as it likes.
	/// </summary>
	public static void AddIconInstance(InstanciedMeshHolders instanciedMeshHolders, InstanciedMeshBlock instanciedMeshBlock, Vector3 position, Vector2 direction2D, Vector2 texCoord, float worldScale, float textureScale, int meshIndex, byte customData0 = 0, byte customData1 = 0)
	{
		if (!InstanciedMeshHelpers.CheckBlock(instanciedMeshHolders, instanciedMeshBlock, InstanciedMeshHelpers.PositionTexCoordWorldScaleTextureScalePixelsPerInstance, meshIndex))
		{
			return;
		}

		Color32 pixel0 = InstanciedMeshHelpers.EncodeXY(position);
		Color32 pixel1 = InstanciedMeshHelpers.EncodeZForward(position, direction2D);
		int encodedWorldScale = InstanciedMeshHelpers.Encode(worldScale, 0f, InstanciedMeshHelpers.ScaleEncodingStep);
		int encodedTextureScale = InstanciedMeshHelpers.Encode(textureScale, 0f, InstanciedMeshHelpers.TextureScaleEncodingStep);
		Color32 pixel2 = new Color32((byte)(encodedWorldScale & 255), (byte)(encodedWorldScale >> 8), (byte)(encodedTextureScale & 255), (byte)(encodedTextureScale >> 8));
		Color32 pixel3 = new Color32(InstanciedMeshHelpers.EncodeUnit(texCoord.x), InstanciedMeshHelpers.EncodeUnit(texCoord.y), customData0, customData1);
		int partCount = instanciedMeshHolders.GetObjectInfosMeshCount(meshIndex);
		for (int part = 0; part < partCount; part++)
		{
			instanciedMeshBlock.MeshIndices.Add(meshIndex);
			instanciedMeshBlock.MeshColors.Add(pixel0);
			instanciedMeshBlock.MeshColors.Add(pixel1);
			instanciedMeshBlock.MeshColors.Add(pixel2);
			instanciedMeshBlock.MeshColors.Add(pixel3);
		}
	}

	/// <summary>
	/// The encoded value of an absolute altitude, as pixel 0 of an instance holds it.
	/// </summary>
	public static int ConvertAbsoluteWorldPosYToEncodingValues(InstanciedMeshHolders instanciedMeshHolders, float absoluteWorldPosY)
	{
		Diagnostics.Assert(instanciedMeshHolders != null);
		return InstanciedMeshHelpers.Encode(absoluteWorldPosY, InstanciedMeshHelpers.PositionYEncodingMin, InstanciedMeshHelpers.PositionYEncodingStep);
	}

	/// <summary>
	/// The centre and the size of a mesh's bounds, in encoding steps (relative to the instance's
	/// encoded position, so with no origin): X and Z in PositionXZEncodingStep, Y in
	/// PositionYEncodingStep.
	/// </summary>
	public static void ConvertBoundsToEncodingValues(InstanciedMeshHolders instanciedMeshHolders, Bounds bounds, out Hx.Geometry.Int3 encodedOrigin, out Hx.Geometry.Int3 encodedSize)
	{
		Diagnostics.Assert(instanciedMeshHolders != null);
		Vector3 center = bounds.center;
		Vector3 size = bounds.size;
		encodedOrigin = new Hx.Geometry.Int3(InstanciedMeshHelpers.Round(center.x / InstanciedMeshHelpers.PositionXZEncodingStep), InstanciedMeshHelpers.Round(center.y / InstanciedMeshHelpers.PositionYEncodingStep), InstanciedMeshHelpers.Round(center.z / InstanciedMeshHelpers.PositionXZEncodingStep));
		encodedSize = new Hx.Geometry.Int3(InstanciedMeshHelpers.Round(size.x / InstanciedMeshHelpers.PositionXZEncodingStep), InstanciedMeshHelpers.Round(size.y / InstanciedMeshHelpers.PositionYEncodingStep), InstanciedMeshHelpers.Round(size.z / InstanciedMeshHelpers.PositionXZEncodingStep));
	}

	/// <summary>
	/// Whether the instance can go into the block: an open block of that kind of instance (an
	/// instance of the other kind would shift every instance after it, so it is left out).
	/// </summary>
	private static bool CheckBlock(InstanciedMeshHolders instanciedMeshHolders, InstanciedMeshBlock instanciedMeshBlock, int pixelsPerInstance, int meshIndex)
	{
		if (instanciedMeshHolders == null)
		{
			throw new ArgumentNullException("instanciedMeshHolders");
		}

		if (instanciedMeshBlock == null)
		{
			throw new ArgumentNullException("instanciedMeshBlock");
		}

		if (meshIndex < 0)
		{
			throw new ArgumentOutOfRangeException("meshIndex");
		}

		Diagnostics.Assert(!instanciedMeshBlock.Closed);
		if (instanciedMeshBlock.PixelsPerInstance != pixelsPerInstance)
		{
			Diagnostics.LogError("An instance of {0} pixels can't go into a block of instances of {1} pixels.", pixelsPerInstance, instanciedMeshBlock.PixelsPerInstance);
			return false;
		}

		return true;
	}

	private static Color32 EncodeXY(Vector3 position)
	{
		int x = InstanciedMeshHelpers.Encode(position.x, 0f, InstanciedMeshHelpers.PositionXZEncodingStep);
		int y = InstanciedMeshHelpers.Encode(position.y, InstanciedMeshHelpers.PositionYEncodingMin, InstanciedMeshHelpers.PositionYEncodingStep);
		return new Color32((byte)(x >> 8), (byte)(x & 255), (byte)(y & 255), (byte)(y >> 8));
	}

	private static Color32 EncodeZForward(Vector3 position, Vector2 forward2D)
	{
		int z = InstanciedMeshHelpers.Encode(position.z, 0f, InstanciedMeshHelpers.PositionXZEncodingStep);
		int angle = InstanciedMeshHelpers.EncodeAngle(forward2D);
		return new Color32((byte)(z >> 8), (byte)(z & 255), (byte)(angle & 255), (byte)(angle >> 8));
	}

	/// <summary>
	/// The direction's angle from the X axis, in 65536ths of a turn; a null direction is the X
	/// axis.
	/// </summary>
	private static int EncodeAngle(Vector2 direction)
	{
		if (direction.x == 0f && direction.y == 0f)
		{
			return 0;
		}

		double turn = Math.Atan2(direction.y, direction.x) / (2.0 * Math.PI);
		if (turn < 0.0)
		{
			turn += 1.0;
		}

		return (int)Math.Round(turn * 65536.0) & MaxEncodedValue;
	}

	private static int Encode(float value, float min, float step)
	{
		int encoded = InstanciedMeshHelpers.Round((value - min) / step);
		return Math.Max(0, Math.Min(InstanciedMeshHelpers.MaxEncodedValue, encoded));
	}

	private static byte EncodeUnit(float value)
	{
		return (byte)Math.Max(0, Math.Min(255, InstanciedMeshHelpers.Round(value * 255f)));
	}

	private static int Round(float value)
	{
		return (int)Math.Round((double)value, MidpointRounding.AwayFromZero);
	}
}
