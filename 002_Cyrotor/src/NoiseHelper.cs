/*
 * Computes layered 2D simplex-style gradient noise on the CPU for map generation.
 * BufferGenerationData carries four layer settings, which ApplyRandomOffsetToBufferGenerationData
 * can re-seed. GetOneNoise turns a map UV into a sample point and calls SNoise, GetNoise sums the
 * layers, and GetNoiseCyclicMap blends across the left and right edges so the map wraps
 * horizontally. SNoise is built from the Mod289, Permute and Frac vector helpers. The only shared
 * state is the static offset range.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.WorldGenerator;
using Cyrotor.WorldGenerator.Embedded;
using UnityEngine;

public class NoiseHelper
{
	/// <summary>
	/// Four noise layers; in each, x and y are a coordinate offset, z the frequency and w the
	/// cyrotor.
	/// </summary>
	public struct BufferGenerationData
	{
		public Vector4 F0Settings;

		public Vector4 F1Settings;

		public Vector4 F2Settings;

		public Vector4 F3Settings;
	}

	private static int minOffset;

	/// <summary>
	/// Random.Next excludes this bound, so with minOffset at 0 the offsets fall in 0..99.
	/// </summary>
	private static int maxOffset = 100;

	public static float Saturate(float x)
	{
		// Clamps to [0,1]. Because the comparisons are negated, NaN gives 0, since NaN > 0 is
		// false.
		return (!(x > 0f)) ? 0f : ((!(x < 1f)) ? 1f : x);
	}

	public static float Frac(float x)
	{
		// Floors toward negative infinity, so negative input still gives a result in [0,1):
		// Frac(-0.25) = -0.25 - (-1) = 0.75.
		return x - (float)Math.Floor(x);
	}

	public static Vector2 Frac(Vector2 x)
	{
		return new Vector2(Frac(x.x), Frac(x.y));
	}

	public static Vector3 Frac(Vector3 x)
	{
		return new Vector3(Frac(x.x), Frac(x.y), Frac(x.z));
	}

	public static Vector4 Frac(Vector4 x)
	{
		return new Vector4(Frac(x.x), Frac(x.y), Frac(x.z), Frac(x.w));
	}

	public static Vector2 Mod289(Vector2 x)
	{
		// 0.0034602077 is about 1/289, so this computes x - floor(x/289)*289. Mod289(300) = 11 and
		// Mod289(-1) = 288.
		Vector2 scaled = x * 0.0034602077f;
		Vector2 floored = new Vector2((float)Math.Floor(scaled.x), (float)Math.Floor(scaled.y));
		return x - floored * 289f;
	}

	public static Vector3 Mod289(Vector3 x)
	{
		Vector3 scaled = x * 0.0034602077f;
		Vector3 floored = new Vector3((float)Math.Floor(scaled.x), (float)Math.Floor(scaled.y), (float)Math.Floor(scaled.z));
		return x - floored * 289f;
	}

	public static Vector4 Mod289(Vector4 x)
	{
		Vector4 scaled = x * 0.0034602077f;
		Vector4 floored = new Vector4((float)Math.Floor(scaled.x), (float)Math.Floor(scaled.y), (float)Math.Floor(scaled.z), (float)Math.Floor(scaled.w));
		return x - floored * 289f;
	}

	public static Vector2 Permute(Vector2 x)
	{
		// Computes (34x + 1) * x modulo 289. For integer inputs in [0,289) the product stays below
		// 2^24, so it is exact in float.
		Vector2 factor = x * 34f + Vector2.one;
		return Mod289(new Vector2(factor.x * x.x, factor.y * x.y));
	}

	public static Vector3 Permute(Vector3 x)
	{
		Vector3 factor = x * 34f + Vector3.one;
		return Mod289(new Vector3(factor.x * x.x, factor.y * x.y, factor.z * x.z));
	}

	public static Vector4 Permute(Vector4 x)
	{
		Vector4 factor = x * 34f + Vector4.one;
		return Mod289(new Vector4(factor.x * x.x, factor.y * x.y, factor.z * x.z, factor.w * x.w));
	}

	public static float SNoise(Vector2 v)
	{
		// x and y are the unskew and skew factors used below. z equals 2*x - 1 and gives the
		// offset to the far corner. w scales hashes before Frac.
		Vector4 constants = new Vector4(0.21132487f, 0.36602542f, -0.57735026f, 0.024390243f);
		float skew = Vector2.Dot(v, new Vector2(constants.y, constants.y));
		// Skewing maps the point onto a square grid whose floor is the cell's first corner;
		// unskewing gives the offset from that corner.
		Vector2 cellCorner = new Vector2((float)Math.Floor(v.x + skew), (float)Math.Floor(v.y + skew));
		float unskew = Vector2.Dot(cellCorner, new Vector2(constants.x, constants.x));
		Vector2 cornerOffset0 = v - cellCorner + new Vector2(unskew, unskew);
		// Chooses the middle corner by the triangle the point lies in: x > y gives (1,0),
		// otherwise (0,1).
		Vector2 middleCorner = ((!(cornerOffset0.x > cornerOffset0.y)) ? new Vector2(0f, 1f) : new Vector2(1f, 0f));
		Vector4 cornerOffsets12 = new Vector4(cornerOffset0.x, cornerOffset0.y, cornerOffset0.x, cornerOffset0.y) + new Vector4(constants.x, constants.x, constants.z, constants.z);
		cornerOffsets12.x -= middleCorner.x;
		cornerOffsets12.y -= middleCorner.y;
		// Wrapped only for hashing, so Permute sees small integers; the corner offsets keep the
		// unwrapped values.
		cellCorner = Mod289(cellCorner);
		Vector3 cornerRows = Vector3.one * cellCorner.y + new Vector3(0f, middleCorner.y, 1f);
		Vector3 cornerColumns = Vector3.one * cellCorner.x + new Vector3(0f, middleCorner.x, 1f);
		Vector3 cornerHashes = Permute(Permute(cornerRows) + cornerColumns);
		float distanceSquared0 = cornerOffset0.sqrMagnitude;
		float distanceSquared1 = new Vector2(cornerOffsets12.x, cornerOffsets12.y).sqrMagnitude;
		float distanceSquared2 = new Vector2(cornerOffsets12.z, cornerOffsets12.w).sqrMagnitude;
		// Each corner weighs max(0.5 - d², 0)^4, squared twice below, so corners farther than
		// sqrt(0.5) add nothing.
		Vector3 falloffBase = Vector3.one * 0.5f - new Vector3(distanceSquared0, distanceSquared1, distanceSquared2);
		Vector3 falloff = new Vector3(Math.Max(falloffBase.x, 0f), Math.Max(falloffBase.y, 0f), Math.Max(falloffBase.z, 0f));
		falloff.x *= falloff.x;
		falloff.y *= falloff.y;
		falloff.z *= falloff.z;
		falloff.x *= falloff.x;
		falloff.y *= falloff.y;
		falloff.z *= falloff.z;
		Vector3 scaledHashes = cornerHashes * constants.w;
		Vector3 ringPosition = Frac(scaledHashes) * 2f - Vector3.one;
		Vector3 gradientY = new Vector3(Math.Abs(ringPosition.x), Math.Abs(ringPosition.y), Math.Abs(ringPosition.z)) - Vector3.one * 0.5f;
		Vector3 roundedRingPosition = new Vector3((float)Math.Floor(ringPosition.x + 0.5), (float)Math.Floor(ringPosition.y + 0.5), (float)Math.Floor(ringPosition.z + 0.5));
		Vector3 gradientX = ringPosition - roundedRingPosition;
		Vector3 gradientLengthSquared = new Vector3(gradientX.x * gradientX.x, gradientX.y * gradientX.y, gradientX.z * gradientX.z) + new Vector3(gradientY.x * gradientY.x, gradientY.y * gradientY.y, gradientY.z * gradientY.z);
		// A linear approximation of 1/length, applied to the weights instead of normalizing the
		// gradients.
		Vector3 inverseGradientLength = Vector3.one * 1.7928429f - gradientLengthSquared * 0.85373473f;
		falloff.x *= inverseGradientLength.x;
		falloff.y *= inverseGradientLength.y;
		falloff.z *= inverseGradientLength.z;
		Vector3 gradientDots = new Vector3(gradientX.x * cornerOffset0.x + gradientY.x * cornerOffset0.y, gradientX.y * cornerOffsets12.x + gradientY.y * cornerOffsets12.y, gradientX.z * cornerOffsets12.z + gradientY.z * cornerOffsets12.w);
		return 130f * Vector3.Dot(falloff, gradientDots);
	}

	/// <summary>
	/// Divides by the texel size to get hex cells, shifts x back by floor(y/2) when compensating,
	/// then recenters and shears. (0.5,0.5) with texel (0.1,0.1) gives (5,5), then (3,5), then
	/// (2.5,4.5), and returns about (5.33,5.17).
	/// </summary>
	private Vector2 GetHexaCenterIn01(Vector2 hexaTexCoord, Vector2 hexaLookupTexelSize, bool compensateDemiColumn)
	{
		Vector2 hexCoord = new Vector2(hexaTexCoord.x / hexaLookupTexelSize.x, hexaTexCoord.y / hexaLookupTexelSize.y);
		if (compensateDemiColumn)
		{
			float rowShift = (float)Math.Floor(hexCoord.y * 0.5f);
			hexCoord.x -= rowShift;
		}
		hexCoord -= Vector2.one * 0.5f;
		Vector2 hexBasis = new Vector2(0.5f, 0.8660254f);
		float centerY = hexCoord.y + 0.6666667f;
		float centerX = hexCoord.x + centerY * hexBasis.x + 0.25f;
		return new Vector2(centerX, centerY);
	}

	/// <summary>
	/// The same seed always gives the same offsets. Every layer gets the same offset, and frequency
	/// and cyrotor are kept.
	/// </summary>
	public static void ApplyRandomOffsetToBufferGenerationData(int seed, ref BufferGenerationData buffer)
	{
		// X is drawn before Y from one generator, so both depend on the seed and on that draw
		// order.
		System.Random random = new System.Random(seed);
		float offsetX = random.Next(minOffset, maxOffset);
		float offsetY = random.Next(minOffset, maxOffset);
		buffer.F0Settings = new Vector4(offsetX, offsetY, buffer.F0Settings.z, buffer.F0Settings.w);
		buffer.F1Settings = new Vector4(offsetX, offsetY, buffer.F1Settings.z, buffer.F1Settings.w);
		buffer.F2Settings = new Vector4(offsetX, offsetY, buffer.F2Settings.z, buffer.F2Settings.w);
		buffer.F3Settings = new Vector4(offsetX, offsetY, buffer.F3Settings.z, buffer.F3Settings.w);
	}

	public static float GetOneNoise(Vector2 uv, Vector4 settings, Vector2 mapSize)
	{
		// The point is frequency * uv * mapSize * 0.01 plus offset * 0.01, and the offset is not
		// scaled by frequency. Take uv (0.5,0.25), mapSize (200,100), frequency 2 and offset
		// (50,0): the point is (2.5,0.5), and the result is w times SNoise there.
		float frequency = settings.z;
		Vector2 mapPosition = new Vector2(uv.x * mapSize.x, uv.y * mapSize.y) * 0.01f;
		return settings.w * NoiseHelper.SNoise(frequency * mapPosition + new Vector2(settings.x, settings.y) * 0.01f);
	}

	/// <summary>
	/// Sum of the four layers; the range grows with the summed cyrotors.
	/// </summary>
	public static float GetNoise(Vector2 uv, BufferGenerationData bufferGenerationData, Vector2 mapSize)
	{
		return NoiseHelper.GetOneNoise(uv, bufferGenerationData.F0Settings, mapSize) + NoiseHelper.GetOneNoise(uv, bufferGenerationData.F1Settings, mapSize) + NoiseHelper.GetOneNoise(uv, bufferGenerationData.F2Settings, mapSize) + NoiseHelper.GetOneNoise(uv, bufferGenerationData.F3Settings, mapSize);
	}

	public static float GetNoiseCyclicMap(Vector2 uv, BufferGenerationData bufferGenerationData, Vector2 mapSize)
	{
		float noise = NoiseHelper.GetNoise(uv, bufferGenerationData, mapSize);
		// The weight is 1 at either edge and reaches 0 at 0.1 inside it. A uv.x outside [0,1]
		// gives a negative distance and full weight.
		float edgeDistance = Math.Min(uv.x, 1f - uv.x);
		float blendWidth = 0.1f;
		float edgeWeight = 1f - NoiseHelper.Saturate(edgeDistance / blendWidth);
		float result = noise;
		if (edgeWeight > 0f)
		{
			// Samples one map width away on the other side. At uv.x = 1 the result is 0.5*N(1) +
			// 0.5*N(0), and at uv.x = 0 it is 0.5*N(0) + 0.5*N(1), so the edges match.
			int wrapDirection = ((!(uv.x > 0.5)) ? (-1) : 1);
			Vector2 wrappedUv = new Vector2(uv.x - wrapDirection, uv.y);
			float wrappedNoise = NoiseHelper.GetNoise(wrappedUv, bufferGenerationData, mapSize);
			float blendFactor = 0.5f * edgeWeight;
			result = (1f - blendFactor) * noise + blendFactor * wrappedNoise;
		}
		return result;
	}
}
