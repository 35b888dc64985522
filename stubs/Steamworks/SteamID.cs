// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the 64-bit id of a Steam user,
// lobby or game server. No Steam runs here, so the only id the stand-in hands out is Zero.
namespace Cyrotor.Interop.Steamworks
{
	using System;
	using System.Globalization;

	/// <summary>
	/// A Steam id: the account number in the low 32 bits, the instance, account type and universe
	/// above it.
	/// </summary>
	public class SteamID : IEquatable<SteamID>
	{
		/// <summary>
		/// The id of nobody.
		/// </summary>
		public static readonly SteamID Zero = new SteamID(0UL);

		private readonly ulong value;

		public SteamID(ulong value)
		{
			this.value = value;
		}

		/// <summary>
		/// The account number, the low 32 bits of the id.
		/// </summary>
		public uint AccountID
		{
			get
			{
				return (uint)(this.value & 0xFFFFFFFFUL);
			}
		}

		/// <summary>
		/// False for Zero and for any id without an account number or a universe.
		/// </summary>
		public bool IsValid
		{
			get
			{
				return this.AccountID != 0U && (this.value >> 56) != 0UL;
			}
		}

		public static explicit operator ulong(SteamID steamID)
		{
			return steamID == null ? 0UL : steamID.value;
		}

		public static bool operator ==(SteamID left, SteamID right)
		{
			if (ReferenceEquals(left, right))
			{
				return true;
			}

			if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
			{
				return false;
			}

			return left.value == right.value;
		}

		public static bool operator !=(SteamID left, SteamID right)
		{
			return !(left == right);
		}

		public bool Equals(SteamID other)
		{
			return this == other;
		}

		public override bool Equals(object obj)
		{
			return this.Equals(obj as SteamID);
		}

		public override int GetHashCode()
		{
			return this.value.GetHashCode();
		}

		public override string ToString()
		{
			return this.value.ToString(CultureInfo.InvariantCulture);
		}
	}
}
