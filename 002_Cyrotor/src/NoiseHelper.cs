using System;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.WorldGenerator;
using Cyrotor.WorldGenerator.Embedded;
using UnityEngine;

/// <summary>
/// Seeded layered simplex noise evaluated on the CPU, with helpers mirroring shader intrinsics
/// (saturate, frac, mod289).
/// </summary>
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

	/// <summary>
	/// Random offsets are drawn from [minOffset, maxOffset), so with these values each offset is 0
	/// to 99.
	/// </summary>
	private static int minOffset;

	private static int maxOffset = 100;

	/// <summary>
	/// Clamps to [0, 1]; a NaN fails both comparisons and maps to 0.
	/// </summary>
	public static float Saturate(float x)
	{
		return (!(x > 0f)) ? 0f : ((!(x < 1f)) ? 1f : x);
	}

	/// <summary>
	/// Always returns a value in [0, 1), also for negatives: Frac(-0.25) is 0.75.
	/// </summary>
	public static float Frac(float x)
	{
		return x - (float)Math.Floor((double)x);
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

	/// <summary>
	/// 0.0034602077 is 1/289, so this is x - floor(x/289)*289, keeping values in [0, 289) to hold
	/// float precision in Permute.
	/// </summary>
	public static Vector2 Mod289(Vector2 x)
	{
		Vector2 vector = x * 0.0034602077f;
		Vector2 vector2 = new Vector2((float)Math.Floor(vector.x), (float)Math.Floor(vector.y));
		return x - vector2 * 289f;
	}

	public static Vector3 Mod289(Vector3 x)
	{
		Vector3 vector = x * 0.0034602077f;
		Vector3 vector2 = new Vector3((float)Math.Floor(vector.x), (float)Math.Floor(vector.y), (float)Math.Floor(vector.z));
		return x - vector2 * 289f;
	}

	public static Vector4 Mod289(Vector4 x)
	{
		Vector4 vector = x * 0.0034602077f;
		Vector4 vector2 = new Vector4((float)Math.Floor(vector.x), (float)Math.Floor(vector.y), (float)Math.Floor(vector.z), (float)Math.Floor(vector.w));
		return x - vector2 * 289f;
	}

	/// <summary>
	/// Computes (34x + 1) * x mod 289, the hash used to pick gradients.
	/// </summary>
	public static Vector2 Permute(Vector2 x)
	{
		Vector2 vector = x * 34f + Vector2.one;
		return Mod289(new Vector2(vector.x * x.x, vector.y * x.y));
	}

	public static Vector3 Permute(Vector3 x)
	{
		Vector3 vector = x * 34f + Vector3.one;
		return Mod289(new Vector3(vector.x * x.x, vector.y * x.y, vector.z * x.z));
	}

	public static Vector4 Permute(Vector4 x)
	{
		Vector4 vector = x * 34f + Vector4.one;
		return Mod289(new Vector4(vector.x * x.x, vector.y * x.y, vector.z * x.z, vector.w * x.w));
	}

	/// <summary>
	/// 2D simplex noise, roughly in [-1, 1]. The constants are (3 - sqrt 3)/6, (sqrt 3 - 1)/2, -1 +
	/// 2*(3 - sqrt 3)/6 and 1/41.
	/// </summary>
	public static float SNoise(Vector2 v)
	{
		Vector4 vector = new Vector4(0.21132487f, 0.36602542f, -0.57735026f, 0.024390243f);
		float num = Vector2.Dot(v, new Vector2(vector.y, vector.y));
		// Skews the input so the simplex grid becomes square cells, then takes the cell corner.
		Vector2 vector2 = new Vector2((float)Math.Floor(v.x + num), (float)Math.Floor(v.y + num));
		float num2 = Vector2.Dot(vector2, new Vector2(vector.x, vector.x));
		Vector2 vector3 = v - vector2 + new Vector2(num2, num2);
		// Picks the middle corner of the triangle: lower triangle when x > y, upper otherwise.
		Vector2 vector4 = ((!(vector3.x > vector3.y)) ? new Vector2(0f, 1f) : new Vector2(1f, 0f));
		Vector4 vector5 = new Vector4(vector3.x, vector3.y, vector3.x, vector3.y) + new Vector4(vector.x, vector.x, vector.z, vector.z);
		vector5.x -= vector4.x;
		vector5.y -= vector4.y;
		// Wraps the cell index before hashing so Permute stays in its exact float range.
		vector2 = Mod289(vector2);
		Vector3 x = Vector3.one * vector2.y + new Vector3(0f, vector4.y, 1f);
		Vector3 x2 = Vector3.one * vector2.x + new Vector3(0f, vector4.x, 1f);
		Vector3 vector6 = Permute(Permute(x) + x2);
		float sqrMagnitude = vector3.sqrMagnitude;
		float sqrMagnitude2 = new Vector2(vector5.x, vector5.y).sqrMagnitude;
		float sqrMagnitude3 = new Vector2(vector5.z, vector5.w).sqrMagnitude;
		// Radial falloff (0.5 - d^2), clamped at 0 and raised to the fourth power, so each corner
		// only contributes within its radius.
		Vector3 vector7 = Vector3.one * 0.5f - new Vector3(sqrMagnitude, sqrMagnitude2, sqrMagnitude3);
		Vector3 vector8 = new Vector3(Math.Max(vector7.x, 0f), Math.Max(vector7.y, 0f), Math.Max(vector7.z, 0f));
		vector8.x *= vector8.x;
		vector8.y *= vector8.y;
		vector8.z *= vector8.z;
		vector8.x *= vector8.x;
		vector8.y *= vector8.y;
		vector8.z *= vector8.z;
		Vector3 x3 = vector6 * vector.w;
		// Maps each hash to a gradient on a 41-point ring across [-1, 1].
		Vector3 vector9 = Frac(x3) * 2f - Vector3.one;
		Vector3 a = new Vector3(Math.Abs(vector9.x), Math.Abs(vector9.y), Math.Abs(vector9.z)) - Vector3.one * 0.5f;
		Vector3 vector10 = new Vector3((float)Math.Floor(vector9.x + 0.5), (float)Math.Floor(vector9.y + 0.5), (float)Math.Floor(vector9.z + 0.5));
		Vector3 vector11 = vector9 - vector10;
		Vector3 vector12 = new Vector3(vector11.x * vector11.x, vector11.y * vector11.y, vector11.z * vector11.z) + new Vector3(a.x * a.x, a.y * a.y, a.z * a.z);
		// Approximates 1/sqrt of the gradient's squared length to normalize it without a square
		// root.
		Vector3 x4 = Vector3.one * 1.7928429f - vector12 * 0.85373473f;
		vector8.x *= x4.x;
		vector8.y *= x4.y;
		vector8.z *= x4.z;
		Vector3 p = new Vector3(vector11.x * vector3.x + a.x * vector3.y, vector11.y * vector5.x + a.y * vector5.y, vector11.z * vector5.z + a.z * vector5.w);
		// 130 scales the summed contributions to about [-1, 1].
		return 130f * Vector3.Dot(vector8, p);
	}

	/// <summary>
	/// Converts a lookup texture coordinate to a hex center; with compensateDemiColumn, every
	/// second row shifts x back by one column.
	/// </summary>
	private Vector2 GetHexaCenterIn01(Vector2 hexaTexCoord, Vector2 hexaLookupTexelSize, bool compensateDemiColumn)
	{
		Vector2 vector = new Vector2(hexaTexCoord.x / hexaLookupTexelSize.x, hexaTexCoord.y / hexaLookupTexelSize.y);
		if (compensateDemiColumn)
		{
			float num = (float)Math.Floor(vector.y * 0.5f);
			vector.x -= num;
		}
		vector -= Vector2.one * 0.5f;
		Vector2 vector2 = new Vector2(0.5f, 0.8660254f);
		float num2 = vector.y + 0.6666667f;
		float num3 = vector.x + num2 * vector2.x + 0.25f;
		return new Vector2(num3, num2);
	}

	/// <summary>
	/// The same seed always gives the same offsets. Every layer gets the same offset, and frequency
	/// and cyrotor are kept.
	/// </summary>
	public static void ApplyRandomOffsetToBufferGenerationData(int seed, ref BufferGenerationData buffer)
	{
		System.Random random = new System.Random(seed);
		float num = random.Next(minOffset, maxOffset);
		float num2 = random.Next(minOffset, maxOffset);
		buffer.F0Settings = new Vector4(num, num2, buffer.F0Settings.z, buffer.F0Settings.w);
		buffer.F1Settings = new Vector4(num, num2, buffer.F1Settings.z, buffer.F1Settings.w);
		buffer.F2Settings = new Vector4(num, num2, buffer.F2Settings.z, buffer.F2Settings.w);
		buffer.F3Settings = new Vector4(num, num2, buffer.F3Settings.z, buffer.F3Settings.w);
	}

	public static float GetOneNoise(Vector2 uv, Vector4 settings, Vector2 mapSize)
	{
		float z = settings.z;
		// Scales uv to map units, then by 0.01, so one noise unit spans 100 map units at frequency
		// 1.
		Vector2 vector = new Vector2(uv.x * mapSize.x, uv.y * mapSize.y) * 0.01f;
		return settings.w * NoiseHelper.SNoise(z * vector + new Vector2(settings.x, settings.y) * 0.01f);
	}

	/// <summary>
	/// Sum of the four layers; the range grows with the summed cyrotors.
	/// </summary>
	public static float GetNoise(Vector2 uv, BufferGenerationData bufferGenerationData, Vector2 mapSize)
	{
		return NoiseHelper.GetOneNoise(uv, bufferGenerationData.F0Settings, mapSize) + NoiseHelper.GetOneNoise(uv, bufferGenerationData.F1Settings, mapSize) + NoiseHelper.GetOneNoise(uv, bufferGenerationData.F2Settings, mapSize) + NoiseHelper.GetOneNoise(uv, bufferGenerationData.F3Settings, mapSize);
	}

	/// <summary>
	/// Blends in noise sampled one map width away near the left and right edges, so the result
	/// matches across the horizontal wrap.
	/// </summary>
	public static float GetNoiseCyclicMap(Vector2 uv, BufferGenerationData bufferGenerationData, Vector2 mapSize)
	{
		float noise = NoiseHelper.GetNoise(uv, bufferGenerationData, mapSize);
		float f = Math.Min(uv.x, 1f - uv.x);
		float t = 0.1f;
		// Weight is 1 at an edge and falls to 0 at 10% of the width in; for example uv.x = 0.05
		// gives 0.5.
		float num = 1f - NoiseHelper.Saturate(f / t);
		float result = noise;
		if (num > 0f)
		{
			// Samples the point past the opposite edge: uv.x = 0.95 samples at -0.05, just left of
			// the left edge.
			int num2 = ((!((double)uv.x > 0.5)) ? (-1) : 1);
			Vector2 uv2 = new Vector2(uv.x - (float)num2, uv.y);
			float noise2 = NoiseHelper.GetNoise(uv2, bufferGenerationData, mapSize);
			// Blending is capped at 50/50, so at uv.x = 0 and uv.x = 1 both sides give the same
			// mix.
			float num3 = 0.5f * num;
			result = (1f - num3) * noise + num3 * noise2;
		}
		return result;
	}
}
