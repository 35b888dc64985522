using System.Collections.Generic;
using System.IO;
using Cyrotor;
using UnityEngine;

/// <summary>
/// Runs the GUI each frame: lays the roots of the GUI tree out on the screen, finds the element
/// under the mouse and sends the mouse and keyboard events to the controls, and has the
/// primitives of the shown elements build their meshes. It also keeps the textures loaded on
/// demand by name (dynamic textures), counting their users.
/// </summary>
public class AgeManager : MonoBehaviour
{
	/// <summary>
	/// The number of mouse buttons followed: left, right, middle.
	/// </summary>
	public const int MouseButtonCount = 3;

	public AgeMeshBuilder MeshBuilder;

	public FontAtlasRenderer FontAtlasRenderer;

	private static AgeManager instance;

	private readonly Dictionary<string, DynamicTexture> dynamicTextures = new Dictionary<string, DynamicTexture>();
	private readonly AgeControl[] pressedControls = new AgeControl[AgeManager.MouseButtonCount];
	private readonly AgeRenderInfo renderInfo = new AgeRenderInfo();
	private readonly List<AgeTransform> roots = new List<AgeTransform>();
	private AgeControl focusedControl;
	private bool structureChanged = true;

	private class DynamicTexture
	{
		public Texture2D Texture;
		public int ReferenceCount;
	}

	public static AgeManager Instance
	{
		get { return AgeManager.instance; }
	}

	/// <summary>
	/// Whether the mouse is over an element that keeps it from the world under the GUI.
	/// </summary>
	public static bool IsMouseCovered
	{
		get { return AgeManager.instance != null && AgeManager.instance.MouseCovered; }
	}

	/// <summary>
	/// Whether the mouse is over an element that keeps the wheel from the world under the GUI.
	/// </summary>
	public static bool IsWheelGrabbed
	{
		get { return AgeManager.instance != null && AgeManager.instance.WheelGrabbed; }
	}

	public bool IsInitialized { get; private set; }

	/// <summary>
	/// The mouse position in GUI pixels, from the top left of the screen.
	/// </summary>
	public Vector2 Cursor { get; private set; }

	/// <summary>
	/// The control under the mouse.
	/// </summary>
	public AgeControl ActiveControl { get; private set; }

	/// <summary>
	/// The topmost element under the mouse.
	/// </summary>
	public AgeTransform OverrolledTransform { get; set; }

	public bool MouseCovered { get; set; }

	public bool WheelGrabbed { get; private set; }

	/// <summary>
	/// The control the keyboard goes to; setting it tells the old one it lost the focus and the
	/// new one it gained it.
	/// </summary>
	public AgeControl FocusedControl
	{
		get
		{
			return this.focusedControl;
		}

		set
		{
			if (this.focusedControl != value)
			{
				AgeControl previous = this.focusedControl;
				this.focusedControl = value;
				if (previous != null)
				{
					previous.FocusLoss();
				}

				if (value != null)
				{
					value.FocusGain();
				}
			}
		}
	}

	/// <summary>
	/// The texture at the path (under the resources), loaded once and shared; with
	/// keepReferenceOnTexture each call counts a user that ReleaseDynamicTexture gives back.
	/// </summary>
	public Texture2D FindDynamicTexture(string path, bool _keepReferenceOnTexture = true)
	{
		if (string.IsNullOrEmpty(path))
		{
			return null;
		}

		string name = Path.GetFileName(path);
		DynamicTexture dynamicTexture;
		if (!this.dynamicTextures.TryGetValue(name, out dynamicTexture) || dynamicTexture.Texture == null)
		{
			Texture2D texture = Resources.Load(path, typeof(Texture2D)) as Texture2D;
			if (texture == null)
			{
				Diagnostics.LogWarning("Dynamic texture '{0}' not found.", path);
				return null;
			}

			dynamicTexture = new DynamicTexture { Texture = texture };
			this.dynamicTextures[name] = dynamicTexture;
		}

		if (_keepReferenceOnTexture)
		{
			dynamicTexture.ReferenceCount++;
		}

		return dynamicTexture.Texture;
	}

	/// <summary>
	/// Gives back one user of the texture of that name; the last one unloads it.
	/// </summary>
	public void ReleaseDynamicTexture(string name)
	{
		DynamicTexture dynamicTexture;
		if (name == null || !this.dynamicTextures.TryGetValue(name, out dynamicTexture))
		{
			Diagnostics.LogWarning("Dynamic texture '{0}' is not loaded.", name);
			return;
		}

		dynamicTexture.ReferenceCount--;
		if (dynamicTexture.ReferenceCount <= 0)
		{
			this.dynamicTextures.Remove(name);
			if (dynamicTexture.Texture != null)
			{
				if (this.MeshBuilder != null)
				{
					this.MeshBuilder.ReleaseDynamicTexture(dynamicTexture.Texture);
				}

				Resources.UnloadAsset(dynamicTexture.Texture);
			}
		}
	}

	/// <summary>
	/// Like ReleaseDynamicTexture, but silent for a texture that is not loaded.
	/// </summary>
	public void SafeReleaseDynamicTexture(string name)
	{
		if (name != null && this.dynamicTextures.ContainsKey(name))
		{
			this.ReleaseDynamicTexture(name);
		}
	}

	/// <summary>
	/// The meshes are built again from scratch on the next frame.
	/// </summary>
	public void NotifyStructureChange()
	{
		this.structureChanged = true;
	}

	/// <summary>
	/// Finds what is under the cursor and sends the mouse events: enter and leave as the control
	/// under it changes, a press to the control under it (which takes the focus if it takes the
	/// keyboard), a release to the control the press went to, the wheel to the control under it.
	/// Hidden or disabled elements get nothing.
	/// </summary>
	public void UpdateMouse(Vector2 cursor, bool[] buttonsDown, bool[] buttonsUp, float wheel)
	{
		this.Cursor = cursor;
		this.ComputeRoots();
		AgeTransform overrolled = null;
		for (int index = 0; index < this.roots.Count; index++)
		{
			AgeTransform hit = this.FindOverrolled(this.roots[index], 0f, 0f, cursor);
			if (hit != null)
			{
				overrolled = hit;
			}
		}

		this.OverrolledTransform = overrolled;
		AgeControl control = null;
		bool covered = false;
		bool wheelGrabbed = false;
		for (AgeTransform current = overrolled; current != null; current = current.GetParent())
		{
			covered |= current.CoversMouse;
			wheelGrabbed |= current.GrabsWheel;
			if (control == null)
			{
				AgeControl candidate = current.GetComponent<AgeControl>();
				if (candidate != null && candidate.enabled && candidate.Contains(this.ToParentSpace(current, cursor)))
				{
					control = candidate;
				}
			}
		}

		this.MouseCovered = covered;
		this.WheelGrabbed = wheelGrabbed;
		if (control != this.ActiveControl)
		{
			AgeControl previous = this.ActiveControl;
			this.ActiveControl = control;
			if (previous != null)
			{
				previous.MouseLeave(cursor);
			}

			if (control != null)
			{
				control.MouseEnter(cursor);
			}
		}

		for (int button = 0; button < AgeManager.MouseButtonCount; button++)
		{
			if (buttonsDown != null && button < buttonsDown.Length && buttonsDown[button])
			{
				if (button == 0)
				{
					this.FocusedControl = (control != null && control.IsKeyExclusive) ? control : null;
				}

				this.pressedControls[button] = control;
				if (control != null)
				{
					control.MouseDown(new AgeMouseEventData { MouseButtonIndex = button, Cursor = cursor });
				}
			}

			if (buttonsUp != null && button < buttonsUp.Length && buttonsUp[button])
			{
				AgeControl pressed = this.pressedControls[button];
				this.pressedControls[button] = null;
				if (pressed != null)
				{
					pressed.MouseUp(new AgeMouseEventData { MouseButtonIndex = button, Cursor = cursor });
				}
			}
		}

		if (wheel != 0f && control != null)
		{
			control.MouseWheel(wheel);
		}
	}

	protected virtual void Awake()
	{
		AgeManager.instance = this;
	}

	protected virtual void Start()
	{
		this.IsInitialized = true;
	}

	protected virtual void Update()
	{
		this.LayoutRoots();
		Vector3 mousePosition = Input.mousePosition;
		bool[] buttonsDown = new bool[AgeManager.MouseButtonCount];
		bool[] buttonsUp = new bool[AgeManager.MouseButtonCount];
		for (int button = 0; button < AgeManager.MouseButtonCount; button++)
		{
			buttonsDown[button] = Input.GetMouseButtonDown(button);
			buttonsUp[button] = Input.GetMouseButtonUp(button);
		}

		this.UpdateMouse(new Vector2(mousePosition.x, Screen.height - mousePosition.y), buttonsDown, buttonsUp, Input.GetAxis("Mouse ScrollWheel"));
		if (this.focusedControl != null)
		{
			if (Input.anyKeyDown)
			{
				this.focusedControl.KeyDown();
			}

			if (!string.IsNullOrEmpty(Input.inputString))
			{
				this.focusedControl.KeyInput();
			}
		}
	}

	protected virtual void LateUpdate()
	{
		this.Render();
	}

	protected virtual void OnDestroy()
	{
		if (AgeManager.instance == this)
		{
			AgeManager.instance = null;
		}
	}

	/// <summary>
	/// Has the primitives of the shown elements put their geometry into the mesh builder, the
	/// roots in their Z order and each element before its children.
	/// </summary>
	private void Render()
	{
		if (this.MeshBuilder == null)
		{
			return;
		}

		if (this.MeshBuilder.ClipImage == null)
		{
			// The clip mask is an asset of the scene; a plain white one clips nothing.
			this.MeshBuilder.ClipImage = new Texture2D(64, 64);
		}

		this.ComputeRoots();
		this.renderInfo.MeshBuilder = this.MeshBuilder;
		this.renderInfo.RenderArea = new Rect(0f, 0f, Screen.width, Screen.height);
		this.renderInfo.LocalMatrix = false;
		this.renderInfo.MatrixList.Clear();
		if (this.structureChanged)
		{
			this.MeshBuilder.NotifyStructureChange();
			this.structureChanged = false;
		}

		this.MeshBuilder.Init();
		for (int index = 0; index < this.roots.Count; index++)
		{
			this.RenderTransform(this.roots[index], 0f, 0f, 1f, this.renderInfo.RenderArea);
		}

		this.MeshBuilder.EndMesh();
		if (this.FontAtlasRenderer != null)
		{
			this.FontAtlasRenderer.RepackGlyphs(false);
			this.FontAtlasRenderer.PrepareGlyphs();
		}
	}

	private void RenderTransform(AgeTransform ageTransform, float parentX, float parentY, float parentAlpha, Rect clip)
	{
		if (!ageTransform.Visible)
		{
			return;
		}

		float alpha = parentAlpha * ageTransform.Alpha;
		Rect position = new Rect(parentX + ageTransform.X, parentY + ageTransform.Y, ageTransform.Width, ageTransform.Height);
		bool pushedMatrix = false;
		if (ageTransform.LocalMatrix && (ageTransform.TiltAngle != 0f || ageTransform.UniformScale != 1f))
		{
			// The matrix works in GL space (y up), around the pivot.
			Vector2 pivot = ageTransform.ComputePivot(position);
			pivot.y = this.renderInfo.RenderArea.height + 1f - pivot.y;
			Matrix4x4 matrix = Matrix4x4.TRS(new Vector3(pivot.x, pivot.y, 0f), Quaternion.Euler(0f, 0f, -ageTransform.TiltAngle), new Vector3(ageTransform.UniformScale, ageTransform.UniformScale, 1f)) * Matrix4x4.TRS(new Vector3(-pivot.x, -pivot.y, 0f), Quaternion.identity, Vector3.one);
			this.renderInfo.MatrixList.Add(matrix);
			this.renderInfo.LocalMatrix = true;
			pushedMatrix = true;
		}

		if (ageTransform.StartNewMesh)
		{
			this.MeshBuilder.RequestNewMesh();
		}

		if (alpha > 0f)
		{
			AgePrimitive[] primitives = ageTransform.GetComponents<AgePrimitive>();
			for (int index = 0; index < primitives.Length; index++)
			{
				if (primitives[index].enabled)
				{
					this.renderInfo.RenderPosition = position;
					this.renderInfo.SetClip(clip);
					primitives[index].Render(this.renderInfo, alpha, ageTransform.Z, 0f);
				}
			}

			List<AgeTransform> children = ageTransform.GetChildren();
			for (int index = 0; index < children.Count; index++)
			{
				this.RenderTransform(children[index], position.x, position.y, alpha, clip);
			}
		}

		if (pushedMatrix)
		{
			this.renderInfo.MatrixList.RemoveAt(this.renderInfo.MatrixList.Count - 1);
			this.renderInfo.LocalMatrix = this.renderInfo.MatrixList.Count > 0;
		}
	}

	/// <summary>
	/// The deepest shown and enabled element under the cursor, the last child on top.
	/// </summary>
	private AgeTransform FindOverrolled(AgeTransform ageTransform, float parentX, float parentY, Vector2 cursor)
	{
		if (!ageTransform.Visible || !ageTransform.Enable)
		{
			return null;
		}

		Rect position = new Rect(parentX + ageTransform.X, parentY + ageTransform.Y, ageTransform.Width, ageTransform.Height);
		AgeTransform found = null;
		List<AgeTransform> children = ageTransform.GetChildren();
		for (int index = children.Count - 1; index >= 0 && found == null; index--)
		{
			found = this.FindOverrolled(children[index], position.x, position.y, cursor);
		}

		if (found == null && !ageTransform.NoOverroll && position.Contains(cursor))
		{
			found = ageTransform;
		}

		return found;
	}

	/// <summary>
	/// The cursor relative to the top left corner of the element's parent.
	/// </summary>
	private Vector2 ToParentSpace(AgeTransform ageTransform, Vector2 cursor)
	{
		AgeTransform parent = ageTransform.GetParent();
		if (parent == null)
		{
			return cursor;
		}

		Rect parentPosition;
		parent.ComputeGlobalPosition(out parentPosition);
		return new Vector2(cursor.x - parentPosition.x, cursor.y - parentPosition.y);
	}

	/// <summary>
	/// The elements without a parent element, in their Z order (the lowest drawn last, on top).
	/// </summary>
	private void ComputeRoots()
	{
		this.roots.Clear();
		for (int index = 0; index < AgeTransform.Instances.Count; index++)
		{
			AgeTransform ageTransform = AgeTransform.Instances[index];
			if (ageTransform != null && ageTransform.GetParent() == null)
			{
				this.roots.Add(ageTransform);
			}
		}

		List<AgeTransform> ordered = new List<AgeTransform>(System.Linq.Enumerable.OrderByDescending(this.roots, root => root.Z));
		this.roots.Clear();
		this.roots.AddRange(ordered);
	}

	/// <summary>
	/// The roots attached to the screen follow its size.
	/// </summary>
	private void LayoutRoots()
	{
		this.ComputeRoots();
		for (int index = 0; index < this.roots.Count; index++)
		{
			this.roots[index].ComputeOwnPosition(Screen.width, Screen.height);
		}
	}
}
