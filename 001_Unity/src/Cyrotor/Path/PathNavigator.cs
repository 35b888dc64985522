namespace Cyrotor.Path
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Walks a Path from a node and calls the found function for each node the path leads to
	/// (with the index of the last level). Before it goes down to the children of a node, and
	/// before it goes up to the parent, it calls the matching function with the node and the
	/// index of the level to come: after "..", the level checked against the parent (a walk
	/// from the parent resumes there); for "...", the "..." level itself.
	/// </summary>
	public class PathNavigator<T> where T : class, IPathCompliant<T>
	{
		private readonly Func<T, int, Result> foundFunction;

		private readonly Action<T, int> beforeMoveToChildrenFunction;

		private readonly Action<T, int> beforeMoveToParentFunction;

		public PathNavigator(Func<T, int, Result> foundFunction, PathNavigatorSemantic semantic) : this(foundFunction, null, null, semantic)
		{
		}

		public PathNavigator(Func<T, int, Result> foundFunction, Action<T, int> beforeMoveToChildrenFunction, Action<T, int> beforeMoveToParentFunction, PathNavigatorSemantic semantic)
		{
			if (foundFunction == null)
			{
				throw new ArgumentNullException("foundFunction");
			}

			this.foundFunction = foundFunction;
			this.beforeMoveToChildrenFunction = beforeMoveToChildrenFunction;
			this.beforeMoveToParentFunction = beforeMoveToParentFunction;
			this.Semantic = semantic;
		}

		public enum Result
		{
			/// <summary>Goes on with the other nodes.</summary>
			Continue,

			/// <summary>Ends the traversal.</summary>
			Stop,
		}

		public PathNavigatorSemantic Semantic { get; private set; }

		/// <summary>
		/// Walks the path from the node, starting with the level at this index. False if the
		/// found function stopped the traversal.
		/// </summary>
		public bool Traverse(T current, Path<T> path, int pathIndex)
		{
			// A walk resumed from the parent reached by a last ".." level has no level left: the
			// parent is what the path leads to.
			if (current != null && path != null && pathIndex > 0 && pathIndex == path.Length && path.IsFirstParentAt(pathIndex - 1))
			{
				return this.foundFunction(current, pathIndex - 1) == Result.Continue;
			}

			if (current == null || path == null || pathIndex < 0 || pathIndex >= path.Length)
			{
				return true;
			}

			return this.Visit(current, path, pathIndex);
		}

		private bool Visit(T current, Path<T> path, int index)
		{
			if (path.IsFirstParentAt(index))
			{
				if (this.beforeMoveToParentFunction != null)
				{
					this.beforeMoveToParentFunction(current, index + 1);
				}

				T parent = current.Parent;
				if (parent == null)
				{
					return true;
				}

				return this.Moved(parent, path, index);
			}

			if (path.IsRootAt(index))
			{
				// The node itself and each of its ancestors, the nearest first.
				for (T node = current; node != null; node = node.Parent)
				{
					if (!this.Moved(node, path, index))
					{
						return false;
					}

					if (node.Parent != null && this.beforeMoveToParentFunction != null)
					{
						this.beforeMoveToParentFunction(node, index);
					}
				}

				return true;
			}

			if (!path.IsCurrentAt(index) && !path.ValidateTagsAt(current.Tags, index))
			{
				return true;
			}

			return this.Next(current, path, index);
		}

		// Goes on from the node reached by the ".." or "..." level at index: the next level is
		// checked against that node itself.
		private bool Moved(T node, Path<T> path, int index)
		{
			int next = index + 1;
			if (next >= path.Length)
			{
				return this.foundFunction(node, index) == Result.Continue;
			}

			return this.Visit(node, path, next);
		}

		// Goes on from the node that matched the tag level at index.
		private bool Next(T current, Path<T> path, int index)
		{
			int next = index + 1;
			if (next >= path.Length)
			{
				return this.foundFunction(current, index) == Result.Continue;
			}

			if (path.IsFirstParentAt(next) || path.IsRootAt(next))
			{
				return this.Visit(current, path, next);
			}

			if (this.beforeMoveToChildrenFunction != null)
			{
				this.beforeMoveToChildrenFunction(current, next);
			}

			List<T> children = current.Children;
			if (children == null)
			{
				return true;
			}

			// A copy, since a found function may change the children.
			T[] snapshot = children.ToArray();
			for (int child = 0; child < snapshot.Length; child++)
			{
				if (!this.Visit(snapshot[child], path, next))
				{
					return false;
				}
			}

			return true;
		}
	}
}
