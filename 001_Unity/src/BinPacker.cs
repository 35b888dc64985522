/*
 * Packs rectangles into a fixed-size area using a binary tree of free regions. Placing a slot in
 * an empty node marks that node filled and splits what is left into two children. One is a right
 * strip as tall as the slot; the other is a down region spanning the node's full width. Search is
 * depth-first, checking right before down, and takes the first node large enough. Grow enlarges
 * the area and the free regions along its edges without moving slots already placed.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;

/// <summary>
///		This class implements a bin packing algorithm. 
///	</summary>
public class BinPacker<Slot> where Slot : class, IBinPackerSlot
{
	public BinPacker(uint width, uint height)
	{
		root = new BinPacker<Slot>.Node(0, 0, width, height);
	}

	public bool Add(IBinPackerSlot slot)
	{
		return TryInsert(slot);
	}

	public bool AddRange(IEnumerable slots)
	{
		foreach (IBinPackerSlot binPackerSlot in slots)
		{
			// Stops at the first slot that does not fit; slots placed before it remain placed.
			if (!Add(binPackerSlot))
			{
				return false;
			}
		}
		return true;
	}

	public void Grow(uint newWidth, uint newHeight)
	{
		GrowNode(root, newWidth, newHeight);
	}

	private void GrowNode(Node node, uint newWidth, uint newHeight)
	{
		Diagnostics.Assert(newWidth >= node.Width);
		Diagnostics.Assert(newHeight >= node.Height);
		if (node.Filled)
		{
			Diagnostics.Assert(node.Width >= node.Right.Width);
			Diagnostics.Assert(node.Height >= node.Down.Height);
			// Width taken by the slot in this node; Right's height equals the slot's height.
			uint usedWidth = node.Width - node.Right.Width;
			uint height = node.Right.Height;

			node.Width = newWidth;
			node.Height = newHeight;

			// The right strip grows in width only and stays as tall as the slot, while Down takes
			// all the extra width and height. For example, a 100x100 node holding a 30x20 slot,
			// grown to 200x150, gives Right 170x20 and Down 200x130.
			GrowNode(node.Right, newWidth - usedWidth, height);
			GrowNode(node.Down, newWidth, newHeight - height);
		}
		else
		{
			node.Width = newWidth;
			node.Height = newHeight;
		}
	}

	private bool TryInsert(IBinPackerSlot slot)
	{
		Node node = this.FindNode(this.root, slot);
		if (node != null)
		{
			this.Assign(slot, node);
			return true;
		}

		return false;
	}

	private void Assign(IBinPackerSlot slot, Node node)
	{
		Diagnostics.Assert(slot != null);
		Diagnostics.Assert(node != null);
		Diagnostics.Assert(!node.Filled);

		node.Filled = true;
		// For example, a 40x30 slot in a 100x100 node at the origin gives Right at (40,0) sized
		// 60x30 and Down at (0,30) sized 100x70.
		node.Right = new Node(node.X + slot.Width, node.Y, node.Width - slot.Width, slot.Height);
		node.Down = new Node(node.X, node.Y + slot.Height, node.Width, node.Height - slot.Height);

		slot.SetPosition(node.X, node.Y);
	}

	private Node FindNode(Node node, IBinPackerSlot slot)
	{
		Node foundNode = null;
		if (node.Filled)
		{
			Diagnostics.Assert(node.Right != null);
			Diagnostics.Assert(node.Down != null);

			foundNode = this.FindNode(node.Right, slot);
			if (foundNode == null)
			{
				foundNode = this.FindNode(node.Down, slot);
			}
		}
		else if (slot.Width <= node.Width && slot.Height <= node.Height)
		{
			// The first empty node that fits is used; sizes are not compared to find a best fit.
			foundNode = node;
		}
		return foundNode;
	}

	private class Node
	{
		public Node(uint x, uint y, uint width, uint height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		/// <summary>
		/// X and Y are fixed when the node is created, while Width and Height can change through
		/// Grow.
		/// </summary>
		public readonly uint X;
		public readonly uint Y;
		public uint Width;
		public uint Height;
		public bool Filled;

		public Node Down;
		public Node Right;
	}

	private readonly Node root;
}
