namespace Cyrotor.Path
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// A path through a tree of nodes, written as levels separated by "/". Each level is either a
	/// list of tags (PathTokens) that a node must match, "." (Current: the node itself), ".."
	/// (FirstParent: go to the parent) or "..." (Root: go up through the node and its ancestors, to
	/// any of them). The first level is checked against the node the path starts from; each
	/// following tag level is checked against the children of the node the previous level matched
	/// (or, after "..", against the parent).
	/// E.g. "ClassEmpire/ClassCity" leads from an empire to its cities, "../ClassEmpire" from a
	/// city to its empire.
	/// </summary>
	public class Path<T> where T : class, IPathCompliant<T>
	{
		public const char LevelSeparator = '/';

		public static readonly StaticString Current = ".";

		public static readonly StaticString FirstParent = "..";

		public static readonly StaticString Root = "...";

		private readonly string text;

		public Path(string path)
		{
			this.text = path ?? string.Empty;
			List<PathTokens> levels = new List<PathTokens>();
			foreach (string part in this.text.Split(Path<T>.LevelSeparator))
			{
				string level = part.Trim();
				if (level.Length == 0)
				{
					continue;
				}

				PathTokens tokens = new PathTokens();
				tokens.Parse(level);
				levels.Add(tokens);
			}

			this.Levels = levels.ToArray();
		}

		/// <summary>
		/// The levels of the path, in order.
		/// </summary>
		public PathTokens[] Levels { get; private set; }

		public int Length
		{
			get
			{
				return this.Levels.Length;
			}
		}

		/// <summary>
		/// Tells whether the level at this index names the tag ("..", "..." included).
		/// </summary>
		public bool ContainsAt(StaticString tag, int index)
		{
			if (index < 0 || index >= this.Levels.Length)
			{
				return false;
			}

			return this.Levels[index].Contains(tag);
		}

		public bool IsCurrentAt(int index)
		{
			return this.ContainsAt(Path<T>.Current, index);
		}

		public bool IsFirstParentAt(int index)
		{
			return this.ContainsAt(Path<T>.FirstParent, index);
		}

		public bool IsRootAt(int index)
		{
			return this.ContainsAt(Path<T>.Root, index);
		}

		/// <summary>
		/// Tells whether the tags match the level at this index: every tag of the level is there
		/// (an inverted one is not), a global one among the global tags.
		/// </summary>
		public bool ValidateTagsAt(Tags tags, int index)
		{
			if (index < 0 || index >= this.Levels.Length)
			{
				return false;
			}

			PathTokens level = this.Levels[index];
			for (int token = 0; token < level.Length; token++)
			{
				bool result = level.IsGlobal(token) ? this.GlobalTagsContains(level[token]) : (tags != null && tags.Contains(level[token]));
				if (level.IsInverted(token))
				{
					result = !result;
				}

				if (!result)
				{
					return false;
				}
			}

			return true;
		}

		public override string ToString()
		{
			return this.text;
		}

		/// <summary>
		/// The global tags that a "#" token is checked against; none here.
		/// </summary>
		protected virtual bool GlobalTagsContains(StaticString tag)
		{
			return false;
		}
	}
}
