namespace Cyrotor.Path
{
	using System;
	using System.Collections.Generic;
	using System.Text;

	/// <summary>
	/// The tags of one level of a path, as written "A,!B,#C": a tag the node must have, "!" for a
	/// tag it must not have, "#" for a global tag (checked against the global tags instead of the
	/// node's). The inverted and global flags are packed eight tokens a byte.
	/// </summary>
	public class PathTokens
	{
		public const char Separator = ',';

		public const char InvertedPrefix = '!';

		public const char GlobalPrefix = '#';

		private static readonly StaticString[] NoTokens = new StaticString[0];

		private static readonly byte[] NoFlags = new byte[0];

		public PathTokens()
		{
			this.InternalPathTokens = PathTokens.NoTokens;
			this.InternalInvertedTokens = PathTokens.NoFlags;
			this.InternalGlobalTokens = PathTokens.NoFlags;
		}

		public StaticString[] InternalPathTokens { get; private set; }

		public byte[] InternalInvertedTokens { get; private set; }

		public byte[] InternalGlobalTokens { get; private set; }

		public int InternalLength
		{
			get
			{
				return this.InternalPathTokens.Length;
			}
		}

		public int Length
		{
			get
			{
				return this.InternalPathTokens.Length;
			}
		}

		public StaticString this[int index]
		{
			get
			{
				return this.InternalPathTokens[index];
			}
		}

		/// <summary>
		/// Reads the tokens of a level (replacing those it held).
		/// </summary>
		public void Parse(string text)
		{
			List<StaticString> tokens = new List<StaticString>();
			List<bool> inverted = new List<bool>();
			List<bool> global = new List<bool>();
			if (!string.IsNullOrEmpty(text))
			{
				foreach (string part in text.Split(PathTokens.Separator))
				{
					string token = part.Trim();
					bool isInverted = false;
					bool isGlobal = false;
					while (token.Length > 0 && (token[0] == PathTokens.InvertedPrefix || token[0] == PathTokens.GlobalPrefix))
					{
						isInverted |= token[0] == PathTokens.InvertedPrefix;
						isGlobal |= token[0] == PathTokens.GlobalPrefix;
						token = token.Substring(1).TrimStart();
					}

					if (token.Length == 0)
					{
						continue;
					}

					tokens.Add(token);
					inverted.Add(isInverted);
					global.Add(isGlobal);
				}
			}

			this.InternalPathTokens = tokens.ToArray();
			this.InternalInvertedTokens = PathTokens.Pack(inverted);
			this.InternalGlobalTokens = PathTokens.Pack(global);
		}

		public bool GetInvertedBit(int bitIndex, int byteIndex)
		{
			return (this.InternalInvertedTokens[byteIndex] & (1 << bitIndex)) != 0;
		}

		public bool GetGlobalBit(int bitIndex, int byteIndex)
		{
			return (this.InternalGlobalTokens[byteIndex] & (1 << bitIndex)) != 0;
		}

		public bool IsInverted(int index)
		{
			return this.GetInvertedBit(index & 7, index >> 3);
		}

		public bool IsGlobal(int index)
		{
			return this.GetGlobalBit(index & 7, index >> 3);
		}

		/// <summary>
		/// Tells whether the level names this tag (inverted or not).
		/// </summary>
		public bool Contains(StaticString tag)
		{
			return Array.IndexOf(this.InternalPathTokens, tag) >= 0;
		}

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			for (int index = 0; index < this.InternalPathTokens.Length; index++)
			{
				if (index > 0)
				{
					builder.Append(PathTokens.Separator);
				}

				if (this.IsInverted(index))
				{
					builder.Append(PathTokens.InvertedPrefix);
				}

				if (this.IsGlobal(index))
				{
					builder.Append(PathTokens.GlobalPrefix);
				}

				builder.Append((string)this.InternalPathTokens[index]);
			}

			return builder.ToString();
		}

		private static byte[] Pack(List<bool> flags)
		{
			byte[] bytes = new byte[(flags.Count + 7) / 8];
			for (int index = 0; index < flags.Count; index++)
			{
				if (flags[index])
				{
					bytes[index >> 3] |= (byte)(1 << (index & 7));
				}
			}

			return bytes;
		}
	}
}
