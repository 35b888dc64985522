/*
 * Drives the GUI engine outside a running game: a label's wrapping and mesh, a toggle's clicks
 * through a fresh AgeManager, anchored layout and table stacking, and the GUI service showing a
 * panel asked for by type. The receiver and panel classes only count what the engine does to them,
 * so the asserts can tell how often a switch message, a load or a show came. Each test builds its
 * own objects; the toggle test also writes back the AgeManager instance it found.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Gui;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	/// <summary>
	/// Receives a toggle's switch message and counts it.
	/// </summary>
	public class GuiTestSwitchReceiver : MonoBehaviour
	{
		public int Calls;

		/// <summary>
		/// Nothing here calls it: the toggle reaches it by the name set in its OnSwitchMethod, on
		/// the object set in its OnSwitchObject.
		/// </summary>
		private void OnSwitch(GameObject toggle)
		{
			this.Calls++;
		}
	}

	/// <summary>
	/// A panel that only counts what the GUI service does with it.
	/// </summary>
	public class GuiTestPanel : Cyrotor.Unity.Gui.GuiPanel
	{
		public int Loads;
		public int Shows;

		protected override IEnumerator OnLoad()
		{
			this.Loads++;
			yield return base.OnLoad();
		}

		protected override IEnumerator OnShow(params object[] parameters)
		{
			this.Shows++;
			yield return base.OnShow(parameters);
		}
	}

	/// <summary>
	/// Tests of one xUnit collection run one at a time; AgeManager's instance is static state.
	/// </summary>
	[Collection("Framework")]
	public class GuiTests
	{
		/// <summary>
		/// A font file of the machine running the tests; the label test needs it there to measure
		/// and draw glyphs.
		/// </summary>
		private const string FontPath = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";

		/// <summary>
		/// Parent null leaves a root; a child goes into its parent's transform and is destroyed
		/// with it.
		/// </summary>
		private static AgeTransform NewTransform(string name, AgeTransform parent, float x, float y, float width, float height)
		{
			GameObject gameObject = new GameObject(name);
			if (parent != null)
			{
				gameObject.transform.SetParent(parent.transform, false);
			}

			AgeTransform ageTransform = gameObject.AddComponent<AgeTransform>();
			ageTransform.Position = new Rect(x, y, width, height);
			return ageTransform;
		}

		[Fact]
		public void LabelTextIsWrappedAtItsWidthAndDrawnAsOneQuadAGlyph()
		{
			AgeFont font = new GameObject("Font").AddComponent<AgeFont>();
			font.FontPath = GuiTests.FontPath;
			font.FontSize = 16u;
			AgeTransform labelTransform = GuiTests.NewTransform("Label", null, 0f, 0f, 120f, 40f);
			AgePrimitiveLabel label = labelTransform.gameObject.AddComponent<AgePrimitiveLabel>();
			label.Font = font;
			label.Text = "The quick brown fox #FF0000#jumps#REVERT# over the lazy dog";

			List<string> lines = label.TextLines;
			Assert.True(lines.Count > 1);
			System.Text.StringBuilder clean = new System.Text.StringBuilder();
			int glyphs = 0;
			foreach (string line in lines)
			{
				// The colour markup takes no width, so each line is measured and counted on its
				// text as drawn.
				AgeUtils.CleanLine(line, ref clean);
				Assert.True(font.ComputeTextWidth(clean, false) <= 120f, line);
				// Spaces too are glyphs of the font (empty ones).
				glyphs += clean.Length;
			}

			// Joining on single spaces gives back the sentence, so wrapping drops one space at
			// each break and loses no word.
			Assert.Equal("The quick brown fox jumps over the lazy dog", string.Join(" ", lines).Replace("#FF0000#", string.Empty).Replace("#REVERT#", string.Empty));

			AgeMeshBuilder meshBuilder = new GameObject("MeshBuilder").AddComponent<AgeMeshBuilder>();
			// A clip image and a clip over the whole 800 by 600 area, so no glyph is cut away
			// before the count.
			meshBuilder.ClipImage = new Texture2D(64, 64);
			AgeRenderInfo renderInfo = new AgeRenderInfo { MeshBuilder = meshBuilder, RenderArea = new Rect(0f, 0f, 800f, 600f), RenderPosition = labelTransform.Position };
			renderInfo.SetClip(renderInfo.RenderArea);
			meshBuilder.Init();
			label.Render(renderInfo, 1f, 0f, 0f);
			meshBuilder.EndMesh();

			AgeMesh mesh = meshBuilder.MeshList[0];
			// Four entries per glyph in both lists: a line of 10 characters adds 40.
			Assert.Equal(glyphs * 4, mesh.QuadList.Count);
			Assert.Equal(glyphs * 4, mesh.VertexList.Count);
			// "jumps" is red, the rest keeps the label's white.
			Assert.Contains(new Color(1f, 0f, 0f, 1f), mesh.ColorList);
			Assert.Contains(Color.white, mesh.ColorList);
			Object.DestroyImmediate(labelTransform.gameObject);
		}

		[Fact]
		public void ToggleClickedSwitchesAndCallsItsTargetOnceUnlessDisabled()
		{
			// Saved before a new AgeManager is added, as the last line writes it back into the
			// static instance field.
			AgeManager programs = AgeManager.Instance;
			AgeManager ageManager = new GameObject("AgeManager").AddComponent<AgeManager>();
			AgeTransform root = GuiTests.NewTransform("Root", null, 0f, 0f, 200f, 200f);
			AgeTransform toggleTransform = GuiTests.NewTransform("Toggle", root, 10f, 10f, 50f, 20f);
			AgeControlToggle toggle = toggleTransform.gameObject.AddComponent<AgeControlToggle>();
			GuiTestSwitchReceiver receiver = new GameObject("Receiver").AddComponent<GuiTestSwitchReceiver>();
			toggle.OnSwitchObject = receiver.gameObject;
			toggle.OnSwitchMethod = "OnSwitch";
			// One flag per mouse button; only the first is set, pressed in one update and released
			// in another.
			bool[] pressed = new bool[] { true, false, false };
			bool[] released = new bool[] { false, true, false };

			// (20, 15) lies inside the toggle, which spans 10 to 60 across and 10 to 30 down.
			ageManager.UpdateMouse(new Vector2(20f, 15f), pressed, null, 0f);
			ageManager.UpdateMouse(new Vector2(20f, 15f), null, released, 0f);
			Assert.True(toggle.State);
			Assert.Equal(1, receiver.Calls);

			// A click beside it reaches nothing; a disabled toggle takes no click.
			ageManager.UpdateMouse(new Vector2(100f, 100f), pressed, released, 0f);
			toggleTransform.Enable = false;
			ageManager.UpdateMouse(new Vector2(20f, 15f), pressed, released, 0f);
			Assert.True(toggle.State);
			Assert.Equal(1, receiver.Calls);
			Object.DestroyImmediate(root.gameObject);
			Object.DestroyImmediate(ageManager.gameObject);
			// The program's GUI engine manager, if another test started the program, is the GUI's again.
			typeof(AgeManager).GetField("instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, programs);
		}

		[Fact]
		public void ChildrenArePlacedFromTheirAnchorsAndTablesStackThem()
		{
			AgeTransform parent = GuiTests.NewTransform("Parent", null, 0f, 0f, 400f, 300f);
			AgeTransform child = GuiTests.NewTransform("Child", parent, 0f, 0f, 50f, 30f);
			child.PixelMarginLeft = 10f;
			child.PixelMarginRight = 30f;
			child.PercentLeft = 25f;
			child.PercentRight = 75f;
			child.AttachLeft = true;
			child.AttachRight = true;
			child.PixelMarginBottom = 20f;
			child.AttachBottom = true;

			// (400 - 10 - 30) = 360 wide between the margins: 25% starts at 10 + 90, 75% ends at 10 + 270.
			Assert.Equal(100f, child.X);
			Assert.Equal(180f, child.Width);
			// Attached to the bottom: 300 - 20 margin - 30 height = 250, so Y counts down from the
			// parent's top.
			Assert.Equal(300f - 20f - 30f, child.Y);

			// The parent's new size moves its attached child.
			parent.Width = 800f;
			// 800 - 10 - 30 = 760 between the margins: X = 10 + 190 = 200, width 380.
			Assert.Equal(10f + 760f * 0.25f, child.X);
			Assert.Equal(760f * 0.5f, child.Width);

			AgeTransform table = GuiTests.NewTransform("Table", parent, 0f, 0f, 100f, 0f);
			table.VerticalMargin = 2f;
			table.VerticalSpacing = 4f;
			// Made with Line1 first, yet the children come out as Line0, Line1, Line2: the order
			// follows the names, not creation.
			AgeTransform second = GuiTests.NewTransform("Line1", table, 0f, 0f, 100f, 30f);
			AgeTransform first = GuiTests.NewTransform("Line0", table, 0f, 0f, 100f, 20f);
			AgeTransform hidden = GuiTests.NewTransform("Line2", table, 0f, 0f, 100f, 50f);
			hidden.Visible = false;
			table.ArrangeChildren();
			Assert.Equal(new List<AgeTransform> { first, second, hidden }, table.GetChildren());
			Assert.Equal(2f, first.Y);
			// 2 + 20 + 4 + 2 = 28; the height 2 * (2 + 4) + 20 + 30 = 62 leaves out the hidden
			// line's 50.
			Assert.Equal(2f + 20f + 4f + 2f, second.Y);
			Assert.Equal(2f * (2f + 4f) + 20f + 30f, table.Height);
			Object.DestroyImmediate(parent.gameObject);
		}

		[Fact]
		public void GuiServiceShowsAPanelAskedForByTypeAndHidesIt()
		{
			GuiManager guiManager = new GameObject("GuiManager").AddComponent<GuiManager>();
			IGuiService guiService = guiManager;

			// Loading and showing both finish within Show: the counts are 1 with no frame run.
			guiService.Show(typeof(GuiTestPanel));
			GuiTestPanel panel = guiService.GetGuiPanel<GuiTestPanel>();
			Assert.NotNull(panel);
			Assert.Same(panel, guiService.GetGuiPanel<GuiTestPanel>());
			Assert.Equal(1, panel.Loads);
			Assert.Equal(1, panel.Shows);
			Assert.True(panel.IsVisible);
			Assert.True(panel.AgeTransform.Visible);

			guiService.Hide(typeof(GuiTestPanel));
			// Hiding shows only after a frame has run.
			PlayerLoop.RunFrame();
			Assert.False(panel.IsVisible);
			Assert.False(panel.AgeTransform.Visible);

			GuiPanel[] unknown;
			Assert.False(guiService.TryGetGuiPanelByType(typeof(string), out unknown));
			Object.DestroyImmediate(guiManager.gameObject);
		}
	}
}
