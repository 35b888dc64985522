using System;
using System.Collections.Generic;
using Cyrotor;
using UnityEngine;

/// <summary>
/// The rectangle of a GUI element, in pixels relative to its parent's top left corner, and its
/// place in the GUI tree. A side that is attached follows the parent: the parent's size less
/// the margins gives the space in which PercentLeft/Right (Top/Bottom) place the sides, and the
/// offsets move them further (PixelOffsetLeft to the right, PixelOffsetRight to the left). Tables
/// lay their children out with ArrangeChildren, in FirstOrder, each child after its margin and
/// followed by the spacing. Children are kept in the order of their names, or of
/// ChildrenComparer once Sort is called.
/// </summary>
[ExecuteInEditMode]
public class AgeTransform : MonoBehaviour
{
	/// <summary>
	/// Fills one child of a table with the item of a list it stands for.
	/// </summary>
	public delegate void RefreshTableItem<T>(AgeTransform tableItem, T reference, int index);

	/// <summary>
	/// Every transform alive, so that the AgeManager finds the roots of the GUI tree.
	/// </summary>
	internal static readonly List<AgeTransform> Instances = new List<AgeTransform>();

	public float HorizontalSpacing;
	public float VerticalSpacing;
	public float HorizontalMargin;
	public float VerticalMargin;
	public AgeTableSortOrder FirstOrder = AgeTableSortOrder.TOP_TO_BOTTOM;

	private bool tableArrangement = true;

	/// <summary>
	/// A transform that is never found under the mouse (its children still are).
	/// </summary>
	public bool NoOverroll;

	/// <summary>
	/// Whether the mouse over this transform is kept from the world under the GUI.
	/// </summary>
	public bool CoversMouse;

	/// <summary>
	/// Whether the mouse wheel over this transform is kept from the world under the GUI.
	/// </summary>
	public bool GrabsWheel;

	/// <summary>
	/// Whether the search for a tooltip under the mouse stops at this transform.
	/// </summary>
	public bool StopSearchingForTooltips;

	/// <summary>
	/// Whether this transform is drawn through its own matrix (TiltAngle, UniformScale).
	/// </summary>
	public bool LocalMatrix;

	/// <summary>
	/// Whether this transform starts a new mesh when drawn.
	/// </summary>
	public bool StartNewMesh;

	public float TiltAngle;
	public float UniformScale = 1f;
	public AgePivotMode PivotMode = AgePivotMode.Center;

	/// <summary>
	/// Set when the position has to be computed again before the next frame.
	/// </summary>
	public bool DirtyPosition;

	/// <summary>
	/// The order Sort puts the children in; null keeps them as they are.
	/// </summary>
	public IComparer<AgeTransform> ChildrenComparer;

	[SerializeField] private float x;
	[SerializeField] private float y;
	[SerializeField] private float z;
	[SerializeField] private float width;
	[SerializeField] private float height;
	[SerializeField] private bool attachLeft;
	[SerializeField] private bool attachRight;
	[SerializeField] private bool attachTop;
	[SerializeField] private bool attachBottom;
	[SerializeField] private float percentLeft;
	[SerializeField] private float percentRight = 100f;
	[SerializeField] private float percentTop;
	[SerializeField] private float percentBottom = 100f;
	[SerializeField] private float pixelMarginLeft;
	[SerializeField] private float pixelMarginRight;
	[SerializeField] private float pixelMarginTop;
	[SerializeField] private float pixelMarginBottom;
	[SerializeField] private float pixelOffsetLeft;
	[SerializeField] private float pixelOffsetRight;
	[SerializeField] private float pixelOffsetTop;
	[SerializeField] private float pixelOffsetBottom;
	[SerializeField] private bool visible = true;
	[SerializeField] private bool enable = true;
	[SerializeField] private float alpha = 1f;

	private List<AgeTransform> children;
	private AgeTooltip ageTooltip;
	private bool initialized;
	private bool layingOut;

	#region Position and size

	public float X
	{
		get { return this.x; }
		set { this.SetRectangle(value, this.y, this.width, this.height); }
	}

	public float Y
	{
		get { return this.y; }
		set { this.SetRectangle(this.x, value, this.width, this.height); }
	}

	public float Z
	{
		get { return this.z; }
		set { this.z = value; }
	}

	public float Width
	{
		get { return this.width; }
		set { this.SetRectangle(this.x, this.y, value, this.height); }
	}

	public float Height
	{
		get { return this.height; }
		set { this.SetRectangle(this.x, this.y, this.width, value); }
	}

	/// <summary>
	/// The rectangle relative to the parent.
	/// </summary>
	public Rect Position
	{
		get { return new Rect(this.x, this.y, this.width, this.height); }
		set { this.SetRectangle(value.x, value.y, value.width, value.height); }
	}

	#endregion

	#region Anchors

	public bool AttachLeft
	{
		get { return this.attachLeft; }
		set { this.attachLeft = value; this.ComputeOwnPosition(); }
	}

	public bool AttachRight
	{
		get { return this.attachRight; }
		set { this.attachRight = value; this.ComputeOwnPosition(); }
	}

	public bool AttachTop
	{
		get { return this.attachTop; }
		set { this.attachTop = value; this.ComputeOwnPosition(); }
	}

	public bool AttachBottom
	{
		get { return this.attachBottom; }
		set { this.attachBottom = value; this.ComputeOwnPosition(); }
	}

	public float PercentLeft
	{
		get { return this.percentLeft; }
		set { this.percentLeft = value; this.ComputeOwnPosition(); }
	}

	public float PercentRight
	{
		get { return this.percentRight; }
		set { this.percentRight = value; this.ComputeOwnPosition(); }
	}

	public float PercentTop
	{
		get { return this.percentTop; }
		set { this.percentTop = value; this.ComputeOwnPosition(); }
	}

	public float PercentBottom
	{
		get { return this.percentBottom; }
		set { this.percentBottom = value; this.ComputeOwnPosition(); }
	}

	public float PixelMarginLeft
	{
		get { return this.pixelMarginLeft; }
		set { this.pixelMarginLeft = value; this.ComputeOwnPosition(); }
	}

	public float PixelMarginRight
	{
		get { return this.pixelMarginRight; }
		set { this.pixelMarginRight = value; this.ComputeOwnPosition(); }
	}

	public float PixelMarginTop
	{
		get { return this.pixelMarginTop; }
		set { this.pixelMarginTop = value; this.ComputeOwnPosition(); }
	}

	public float PixelMarginBottom
	{
		get { return this.pixelMarginBottom; }
		set { this.pixelMarginBottom = value; this.ComputeOwnPosition(); }
	}

	public float PixelOffsetLeft
	{
		get { return this.pixelOffsetLeft; }
		set { this.pixelOffsetLeft = value; this.ComputeOwnPosition(); }
	}

	public float PixelOffsetRight
	{
		get { return this.pixelOffsetRight; }
		set { this.pixelOffsetRight = value; this.ComputeOwnPosition(); }
	}

	public float PixelOffsetTop
	{
		get { return this.pixelOffsetTop; }
		set { this.pixelOffsetTop = value; this.ComputeOwnPosition(); }
	}

	public float PixelOffsetBottom
	{
		get { return this.pixelOffsetBottom; }
		set { this.pixelOffsetBottom = value; this.ComputeOwnPosition(); }
	}

	#endregion

	#region State

	/// <summary>
	/// Whether the transform is shown; it is drawn only if its ancestors are shown too.
	/// </summary>
	public bool Visible
	{
		get
		{
			return this.visible;
		}

		set
		{
			if (this.visible != value)
			{
				this.visible = value;
				AgeTransform parent = this.GetParent();
				this.NotifyVisible(value && (parent == null || parent.IsVisibleInHierarchy()));
			}
		}
	}

	/// <summary>
	/// Whether the transform takes the mouse; it does only if its ancestors do too.
	/// </summary>
	public bool Enable
	{
		get { return this.enable; }
		set { this.enable = value; }
	}

	/// <summary>
	/// Opacity, multiplied with the ancestors' when drawn.
	/// </summary>
	public float Alpha
	{
		get { return this.alpha; }
		set { this.alpha = value; }
	}

	/// <summary>
	/// The tooltip of this element, if it has one.
	/// </summary>
	public AgeTooltip AgeTooltip
	{
		get
		{
			if (this.ageTooltip == null)
			{
				this.ageTooltip = this.GetComponent<AgeTooltip>();
			}

			return this.ageTooltip;
		}
	}

	/// <summary>
	/// The primitive of this element, if it has one.
	/// </summary>
	public AgePrimitive AgePrimitive
	{
		get { return this.GetComponent<AgePrimitive>(); }
	}

	public bool HasModifiers
	{
		get { return this.GetComponents<AgeModifier>().Length > 0; }
	}

	/// <summary>
	/// Whether one of the modifiers of this transform or of its children is animating.
	/// </summary>
	public bool ModifiersRunning
	{
		get
		{
			AgeModifier[] modifiers = this.GetComponents<AgeModifier>();
			for (int index = 0; index < modifiers.Length; index++)
			{
				if (modifiers[index].IsRunning)
				{
					return true;
				}
			}

			List<AgeTransform> list = this.GetChildren();
			for (int index = 0; index < list.Count; index++)
			{
				if (list[index].ModifiersRunning)
				{
					return true;
				}
			}

			return false;
		}
	}

	#endregion

	/// <summary>
	/// Places this transform from its parent, then its children from it.
	/// </summary>
	public void Init()
	{
		this.initialized = true;
		this.ComputeOwnPosition();
		this.ComputeChildrenPositions();
	}

	public AgeTransform GetParent()
	{
		Transform parent = this.transform.parent;
		return (parent != null) ? parent.GetComponent<AgeTransform>() : null;
	}

	public bool IsChildOf(AgeTransform ancestor)
	{
		for (AgeTransform parent = this.GetParent(); parent != null; parent = parent.GetParent())
		{
			if (parent == ancestor)
			{
				return true;
			}
		}

		return false;
	}

	public bool IsVisibleInHierarchy()
	{
		for (AgeTransform current = this; current != null; current = current.GetParent())
		{
			if (!current.visible)
			{
				return false;
			}
		}

		return true;
	}

	public bool IsEnabledInHierarchy()
	{
		for (AgeTransform current = this; current != null; current = current.GetParent())
		{
			if (!current.enable)
			{
				return false;
			}
		}

		return true;
	}

	#region Children

	/// <summary>
	/// The children that are GUI elements, in their order: by name, unless sorted since.
	/// </summary>
	public List<AgeTransform> GetChildren()
	{
		this.SynchronizeChildren();
		return this.children;
	}

	/// <summary>
	/// The components of type T on the children (and, if recursive, on all descendants), in the
	/// children's order.
	/// </summary>
	public List<T> GetChildren<T>(bool recursive) where T : Component
	{
		List<T> result = new List<T>();
		this.CollectChildren<T>(result, recursive);
		return result;
	}

	/// <summary>
	/// As ReserveChildren with a name, the children named after the prefab.
	/// </summary>
	public void ReserveChildren(int count, Transform prefab)
	{
		this.ReserveChildren(count, prefab, (prefab != null) ? prefab.name : this.name);
	}

	/// <summary>
	/// Makes sure the table has at least count children, instantiating the missing ones from the
	/// prefab; they are named after name and their index, which keeps them in order.
	/// </summary>
	public void ReserveChildren(int count, Transform prefab, string name)
	{
		List<AgeTransform> list = this.GetChildren();
		if (list.Count >= count)
		{
			return;
		}

		if (prefab == null)
		{
			Diagnostics.LogWarning("Can't reserve children of '{0}': no prefab.", this.name);
			return;
		}

		for (int index = list.Count; index < count; index++)
		{
			this.InstanciateChild(prefab, name + index.ToString("D3"));
		}
	}

	/// <summary>
	/// Instantiates the prefab as the last child of this transform, under the given name, and
	/// places it.
	/// </summary>
	public AgeTransform InstanciateChild(Transform prefab, string name)
	{
		if (prefab == null)
		{
			Diagnostics.LogWarning("Can't instantiate a child of '{0}': no prefab.", this.name);
			return null;
		}

		Transform instance = UnityEngine.Object.Instantiate<Transform>(prefab);
		instance.name = name;
		instance.SetParent(this.transform, false);
		AgeTransform child = instance.GetComponent<AgeTransform>();
		if (child == null)
		{
			child = instance.gameObject.AddComponent<AgeTransform>();
		}

		this.SynchronizeChildren();
		child.Init();
		child.NotifyVisible(child.IsVisibleInHierarchy());
		return child;
	}

	/// <summary>
	/// Destroys every child.
	/// </summary>
	public void DestroyAllChildren()
	{
		List<AgeTransform> list = this.GetChildren();
		for (int index = 0; index < list.Count; index++)
		{
			if (list[index] != null)
			{
				list[index].transform.SetParent(null, false);
				UnityEngine.Object.Destroy(list[index].gameObject);
			}
		}

		list.Clear();
	}

	/// <summary>
	/// Binds the first children to the items of the list, one each, through the delegate. With
	/// commitVisibility the bound children are shown and the others hidden; with forceEnable the
	/// bound children are enabled.
	/// </summary>
	public void RefreshChildrenIList<T>(IList<T> list, AgeTransform.RefreshTableItem<T> refreshDelegate, bool commitVisibility = true, bool forceEnable = false)
	{
		List<AgeTransform> tableItems = this.GetChildren();
		int count = (list != null) ? list.Count : 0;
		if (count > tableItems.Count)
		{
			Diagnostics.LogWarning("Table '{0}' has {1} children for {2} items.", this.name, tableItems.Count, count);
		}

		for (int index = 0; index < tableItems.Count; index++)
		{
			AgeTransform tableItem = tableItems[index];
			if (index < count)
			{
				if (commitVisibility)
				{
					tableItem.Visible = true;
				}

				if (forceEnable)
				{
					tableItem.Enable = true;
				}

				if (refreshDelegate != null)
				{
					refreshDelegate(tableItem, list[index], index);
				}
			}
			else if (commitVisibility)
			{
				tableItem.Visible = false;
			}
		}
	}

	public void RefreshChildrenArray<T>(T[] array, AgeTransform.RefreshTableItem<T> refreshDelegate, bool commitVisibility = true, bool forceEnable = false)
	{
		this.RefreshChildrenIList<T>(array, refreshDelegate, commitVisibility, forceEnable);
	}

	/// <summary>
	/// Number of children that are shown.
	/// </summary>
	public int ComputeVisibleChildren()
	{
		int count = 0;
		List<AgeTransform> list = this.GetChildren();
		for (int index = 0; index < list.Count; index++)
		{
			if (list[index].Visible)
			{
				count++;
			}
		}

		return count;
	}

	/// <summary>
	/// Puts the children in the order of ChildrenComparer.
	/// </summary>
	public void Sort()
	{
		List<AgeTransform> list = this.GetChildren();
		if (this.ChildrenComparer != null && list.Count > 1)
		{
			// A stable sort: children the comparer finds equal keep their order.
			AgeTransform[] sorted = list.ToArray();
			int[] order = new int[sorted.Length];
			for (int index = 0; index < order.Length; index++)
			{
				order[index] = index;
			}

			Array.Sort(order, (left, right) =>
			{
				int comparison = this.ChildrenComparer.Compare(sorted[left], sorted[right]);
				return (comparison != 0) ? comparison : left.CompareTo(right);
			});
			list.Clear();
			for (int index = 0; index < order.Length; index++)
			{
				list.Add(sorted[order[index]]);
			}
		}
	}

	/// <summary>
	/// Whether the table lays its children out: turned off while its children are filled in, it
	/// arranges them once, with their final sizes, when it is turned back on.
	/// </summary>
	public bool TableArrangement
	{
		get
		{
			return this.tableArrangement;
		}

		set
		{
			bool turnedOn = value && !this.tableArrangement;
			this.tableArrangement = value;
			if (turnedOn)
			{
				this.ArrangeChildren();
			}
		}
	}

	/// <summary>
	/// Lays the shown children out in FirstOrder: each one after the margin, followed by the
	/// spacing. Horizontal tables wrap to a new row at their width, if they have one. The table
	/// grows to hold them (a size of 0 is thus set to fit).
	/// </summary>
	public void ArrangeChildren()
	{
		List<AgeTransform> list = this.GetChildren();
		bool horizontal = this.FirstOrder == AgeTableSortOrder.LEFT_TO_RIGHT || this.FirstOrder == AgeTableSortOrder.RIGHT_TO_LEFT;
		bool reversed = this.FirstOrder == AgeTableSortOrder.RIGHT_TO_LEFT || this.FirstOrder == AgeTableSortOrder.BOTTOM_TO_TOP;
		float availableWidth = this.width;
		float pen = 0f;
		float row = 0f;
		float rowSize = 0f;
		float extent = 0f;
		List<AgeTransform> placed = new List<AgeTransform>(list.Count);
		for (int index = 0; index < list.Count; index++)
		{
			AgeTransform child = list[index];
			if (!child.Visible)
			{
				continue;
			}

			if (horizontal)
			{
				float step = this.HorizontalMargin + child.Width + this.HorizontalSpacing;
				if (availableWidth > 0f && pen > 0f && pen + this.HorizontalMargin + child.Width > availableWidth)
				{
					row += rowSize + this.VerticalSpacing;
					pen = 0f;
					rowSize = 0f;
				}

				child.SetRectangle(pen + this.HorizontalMargin, row + this.VerticalMargin, child.width, child.height);
				pen += step;
				rowSize = Mathf.Max(rowSize, child.Height + this.VerticalMargin);
				extent = Mathf.Max(extent, pen);
			}
			else
			{
				child.SetRectangle(child.x, pen + this.VerticalMargin, child.width, child.height);
				pen += this.VerticalMargin + child.Height + this.VerticalSpacing;
				extent = pen;
			}

			placed.Add(child);
		}

		float newWidth = this.width;
		float newHeight = this.height;
		if (horizontal)
		{
			newWidth = Mathf.Max(this.width, extent);
			newHeight = Mathf.Max(this.height, row + rowSize);
		}
		else
		{
			newHeight = Mathf.Max(this.height, extent);
		}

		this.SetRectangle(this.x, this.y, newWidth, newHeight);
		if (reversed)
		{
			for (int index = 0; index < placed.Count; index++)
			{
				AgeTransform child = placed[index];
				if (horizontal)
				{
					child.SetRectangle(this.width - child.x - child.width, child.y, child.width, child.height);
				}
				else
				{
					child.SetRectangle(child.x, this.height - child.y - child.height, child.width, child.height);
				}
			}
		}
	}

	/// <summary>
	/// Asks for the GUI's meshes to be built again, after children were added, moved or sorted.
	/// </summary>
	public void ApplyDirtyStructure()
	{
		this.DirtyPosition = true;
		AgeManager ageManager = AgeManager.Instance;
		if (ageManager != null)
		{
			ageManager.NotifyStructureChange();
		}
	}

	#endregion

	#region Global position

	/// <summary>
	/// The rectangle in GUI pixels from the top left of the screen.
	/// </summary>
	public void ComputeGlobalPosition(out Rect position)
	{
		float globalX = this.x;
		float globalY = this.y;
		for (AgeTransform parent = this.GetParent(); parent != null; parent = parent.GetParent())
		{
			globalX += parent.x;
			globalY += parent.y;
		}

		position = new Rect(globalX, globalY, this.width, this.height);
	}

	/// <summary>
	/// The rectangle as drawn on screen: the global rectangle scaled by UniformScale around the
	/// pivot.
	/// </summary>
	public Rect GetRenderedPosition()
	{
		Rect position;
		this.ComputeGlobalPosition(out position);
		if (this.UniformScale != 1f)
		{
			Vector2 pivot = this.ComputePivot(position);
			position = new Rect(pivot.x + (position.x - pivot.x) * this.UniformScale, pivot.y + (position.y - pivot.y) * this.UniformScale, position.width * this.UniformScale, position.height * this.UniformScale);
		}

		return position;
	}

	/// <summary>
	/// The point of the rectangle around which it is scaled and tilted.
	/// </summary>
	public Vector2 ComputePivot(Rect position)
	{
		switch (this.PivotMode)
		{
		case AgePivotMode.Left:
			return new Vector2(position.xMin, position.center.y);
		case AgePivotMode.Right:
			return new Vector2(position.xMax, position.center.y);
		case AgePivotMode.Top:
			return new Vector2(position.center.x, position.yMin);
		case AgePivotMode.Bottom:
			return new Vector2(position.center.x, position.yMax);
		case AgePivotMode.TopLeft:
			return new Vector2(position.xMin, position.yMin);
		default:
			return position.center;
		}
	}

	#endregion

	#region Modifiers

	/// <summary>
	/// Starts the modifiers of this transform (and of its descendants if recursive), forward or
	/// in reverse.
	/// </summary>
	public void StartAllModifiers(bool forward = true, bool recursive = true)
	{
		AgeModifier[] modifiers = this.GetComponents<AgeModifier>();
		for (int index = 0; index < modifiers.Length; index++)
		{
			if (forward)
			{
				modifiers[index].StartAnimation();
			}
			else
			{
				modifiers[index].StartAnimationReverse();
			}
		}

		if (recursive)
		{
			List<AgeTransform> list = this.GetChildren();
			for (int index = 0; index < list.Count; index++)
			{
				list[index].StartAllModifiers(forward, true);
			}
		}
	}

	/// <summary>
	/// Stops the modifiers of this transform (and of its descendants if recursive) at their start,
	/// or at their end.
	/// </summary>
	public void ResetAllModifiers(bool toStart = true, bool recursive = true)
	{
		AgeModifier[] modifiers = this.GetComponents<AgeModifier>();
		for (int index = 0; index < modifiers.Length; index++)
		{
			if (toStart)
			{
				modifiers[index].Reset();
			}
			else
			{
				modifiers[index].ResetToEnd();
			}
		}

		if (recursive)
		{
			List<AgeTransform> list = this.GetChildren();
			for (int index = 0; index < list.Count; index++)
			{
				list[index].ResetAllModifiers(toStart, true);
			}
		}
	}

	#endregion

	#region Layout

	/// <summary>
	/// Lays the element out again in a parent of the given rectangle: its attached sides are
	/// placed in it, and its children in the element.
	/// </summary>
	public void ComputeExtents(Rect parentPosition)
	{
		this.ComputeOwnPosition(parentPosition.width, parentPosition.height);
		this.ComputeChildrenPositions();
		this.NotifyPositionRecomputed();
	}

	/// <summary>
	/// Sets the rectangle; a new size places the children again, and the primitives and controls
	/// of this element are told.
	/// </summary>
	internal void SetRectangle(float newX, float newY, float newWidth, float newHeight)
	{
		bool moved = newX != this.x || newY != this.y;
		bool resized = newWidth != this.width || newHeight != this.height;
		if (!moved && !resized)
		{
			return;
		}

		this.x = newX;
		this.y = newY;
		this.width = newWidth;
		this.height = newHeight;
		this.DirtyPosition = true;
		if (resized)
		{
			this.ComputeChildrenPositions();
		}

		this.NotifyPositionRecomputed();
	}

	/// <summary>
	/// Places the attached sides from the parent's size, margins, percents and offsets.
	/// </summary>
	private void ComputeOwnPosition()
	{
		AgeTransform parent = this.GetParent();
		if (parent != null)
		{
			this.ComputeOwnPosition(parent.width, parent.height);
		}
	}

	/// <summary>
	/// Places the attached sides in a parent of the given size (the screen, for a root).
	/// </summary>
	internal void ComputeOwnPosition(float parentWidth, float parentHeight)
	{
		if (this.layingOut)
		{
			return;
		}

		this.layingOut = true;
		float newX = this.x;
		float newY = this.y;
		float newWidth = this.width;
		float newHeight = this.height;
		if (this.attachLeft || this.attachRight)
		{
			float available = parentWidth - this.pixelMarginLeft - this.pixelMarginRight;
			float left = this.pixelMarginLeft + available * this.percentLeft * 0.01f + this.pixelOffsetLeft;
			float right = this.pixelMarginLeft + available * this.percentRight * 0.01f - this.pixelOffsetRight;
			if (this.attachLeft && this.attachRight)
			{
				newX = left;
				newWidth = Mathf.Max(0f, right - left);
			}
			else if (this.attachLeft)
			{
				newX = left;
			}
			else
			{
				newX = right - this.width;
			}
		}

		if (this.attachTop || this.attachBottom)
		{
			float available = parentHeight - this.pixelMarginTop - this.pixelMarginBottom;
			float top = this.pixelMarginTop + available * this.percentTop * 0.01f + this.pixelOffsetTop;
			float bottom = this.pixelMarginTop + available * this.percentBottom * 0.01f - this.pixelOffsetBottom;
			if (this.attachTop && this.attachBottom)
			{
				newY = top;
				newHeight = Mathf.Max(0f, bottom - top);
			}
			else if (this.attachTop)
			{
				newY = top;
			}
			else
			{
				newY = bottom - this.height;
			}
		}

		this.SetRectangle(newX, newY, newWidth, newHeight);
		this.layingOut = false;
	}

	private void ComputeChildrenPositions()
	{
		List<AgeTransform> list = this.GetChildren();
		for (int index = 0; index < list.Count; index++)
		{
			if (list[index] != null)
			{
				list[index].ComputeOwnPosition();
			}
		}
	}

	private void NotifyPositionRecomputed()
	{
		AgePrimitive[] primitives = this.GetComponents<AgePrimitive>();
		for (int index = 0; index < primitives.Length; index++)
		{
			primitives[index].OnPositionRecomputed(false);
		}

		AgeControl[] controls = this.GetComponents<AgeControl>();
		for (int index = 0; index < controls.Length; index++)
		{
			controls[index].OnPositionRecomputed();
		}
	}

	/// <summary>
	/// Tells the primitives of this element and of its shown descendants whether they are now
	/// shown.
	/// </summary>
	private void NotifyVisible(bool shown)
	{
		AgePrimitive[] primitives = this.GetComponents<AgePrimitive>();
		for (int index = 0; index < primitives.Length; index++)
		{
			primitives[index].OnVisible(shown);
		}

		List<AgeTransform> list = this.GetChildren();
		for (int index = 0; index < list.Count; index++)
		{
			if (list[index] != null && list[index].visible)
			{
				list[index].NotifyVisible(shown);
			}
		}
	}

	/// <summary>
	/// Brings the children list up to the engine's hierarchy: children gone are dropped, new
	/// ones are added, and the list is then in the order of the names.
	/// </summary>
	private void SynchronizeChildren()
	{
		if (this.children == null)
		{
			this.children = new List<AgeTransform>();
		}

		this.children.RemoveAll(child => child == null || child.transform.parent != this.transform);
		bool added = false;
		int childCount = this.transform.childCount;
		for (int index = 0; index < childCount; index++)
		{
			AgeTransform child = this.transform.GetChild(index).GetComponent<AgeTransform>();
			if (child != null && !this.children.Contains(child))
			{
				this.children.Add(child);
				added = true;
			}
		}

		if (added && this.ChildrenComparer == null)
		{
			AgeTransform[] sorted = this.children.ToArray();
			string[] names = new string[sorted.Length];
			for (int index = 0; index < sorted.Length; index++)
			{
				names[index] = sorted[index].name;
			}

			// Array.Sort on keys is not stable; names are unique enough among siblings here, and
			// equal names keep no particular order in the engine either.
			Array.Sort(names, sorted, StringComparer.Ordinal);
			this.children.Clear();
			this.children.AddRange(sorted);
		}
	}

	private void CollectChildren<T>(List<T> result, bool recursive) where T : Component
	{
		List<AgeTransform> list = this.GetChildren();
		for (int index = 0; index < list.Count; index++)
		{
			T component = list[index].GetComponent<T>();
			if (component != null)
			{
				result.Add(component);
			}

			if (recursive)
			{
				list[index].CollectChildren<T>(result, true);
			}
		}
	}

	#endregion

	protected virtual void Awake()
	{
		AgeTransform.Instances.Add(this);
	}

	protected virtual void Start()
	{
		if (!this.initialized)
		{
			this.Init();
		}
	}

	protected virtual void OnDestroy()
	{
		AgeTransform.Instances.Remove(this);
	}
}
