/*
 * Draws a simulation object and its subtree with Unity's immediate-mode GUILayout, so OnGUI has to
 * run during a GUI pass on every frame. Layout recurses through the children under
 * SimulationObject.SyncObject. Foldout draws each toggle and records its new state in one of three
 * sets, one per kind of section.
 */
namespace Cyrotor.Unity.Simulation
{
	using System.Collections.Generic;
	using UnityEngine;

	/// <summary>
	/// Immediate-mode debug panel of a simulation object: its name, then foldable lists of its
	/// descriptors, its properties (value and base value) and its children, each child foldable in
	/// turn. What is unfolded is kept on this instance, by object, from frame to frame.
	/// </summary>
	public class SimulationObjectGUILayoutDebugger
	{
		/// <summary>
		/// Pixels of horizontal space per depth step.
		/// </summary>
		private const float IndentWidth = 16f;

		private readonly HashSet<SimulationObject> expandedObjects = new HashSet<SimulationObject>();

		private readonly HashSet<SimulationObject> expandedDescriptors = new HashSet<SimulationObject>();

		private readonly HashSet<SimulationObject> expandedChildren = new HashSet<SimulationObject>();

		/// <summary>
		/// One buffer shared by every Layout call, the recursive ones included.
		/// </summary>
		private readonly List<SimulationProperty> properties = new List<SimulationProperty>();

		private GUIStyle titleStyle;

		private Vector2 scrollPosition;

		/// <summary>
		/// With fancyLayout, the panel scrolls and the object's name is drawn in its color; without,
		/// everything is plain labels.
		/// </summary>
		public SimulationObjectGUILayoutDebugger(bool fancyLayout)
		{
			this.IsFancyLayoutMode = fancyLayout;
		}

		public bool IsFancyLayoutMode { get; private set; }

		public void OnGUI(SimulationObject simulationObject, Color color)
		{
			if (simulationObject == null)
			{
				GUILayout.Label("No simulation object.");
				return;
			}

			if (this.IsFancyLayoutMode)
			{
				// The style is created on the first fancy call. In plain mode it stays null, and
				// the root's foldout uses the default toggle.
				if (this.titleStyle == null)
				{
					this.titleStyle = new GUIStyle();
					this.titleStyle.fontStyle = FontStyle.Bold;
				}

				this.titleStyle.normal.textColor = color;
				this.scrollPosition = GUILayout.BeginScrollView(this.scrollPosition);
			}

			// The root is unfolded from the start.
			this.expandedObjects.Add(simulationObject);
			// The root is added again on every call, so folding it closed lasts a single frame.
			// The tree is then read under the lock that guards changes to it.
			lock (SimulationObject.SyncObject)
			{
				this.Layout(simulationObject, 0);
			}

			if (this.IsFancyLayoutMode)
			{
				GUILayout.EndScrollView();
			}
		}

		private void Layout(SimulationObject simulationObject, int depth)
		{
			GUILayout.BeginHorizontal();
			GUILayout.Space(depth * SimulationObjectGUILayoutDebugger.IndentWidth);
			// The title style applies at depth 0 only, and " (dirty)" is appended while
			// IsPropertiesDirty is set.
			bool expanded = this.Foldout(this.expandedObjects, simulationObject, string.Format("{0}{1}", simulationObject.Name, simulationObject.IsPropertiesDirty ? " (dirty)" : string.Empty), depth == 0 ? this.titleStyle : null);
			GUILayout.EndHorizontal();
			if (!expanded)
			{
				return;
			}

			// At depth 0 the sections sit at 16 pixels, and descriptor names and property lines
			// sit at 32.
			float indent = (depth + 1) * SimulationObjectGUILayoutDebugger.IndentWidth;
			GUILayout.BeginHorizontal();
			GUILayout.Space(indent);
			bool descriptorsExpanded = this.Foldout(this.expandedDescriptors, simulationObject, string.Format("Descriptors ({0})", simulationObject.DescriptorHolders.Count), null);
			GUILayout.EndHorizontal();
			if (descriptorsExpanded)
			{
				for (int index = 0; index < simulationObject.DescriptorHolders.Count; index++)
				{
					this.Line(indent + SimulationObjectGUILayoutDebugger.IndentWidth, (string)simulationObject.DescriptorHolders[index].Descriptor.Name);
				}
			}

			// The buffer is cleared before Fill and read in full before the children are laid out,
			// because the recursive Layout calls clear it again.
			this.properties.Clear();
			List<SimulationProperty> properties = this.properties;
			simulationObject.Properties.Fill(ref properties);
			this.Line(indent, string.Format("Properties ({0})", properties.Count));
			for (int index = 0; index < properties.Count; index++)
			{
				SimulationProperty property = properties[index];
				this.Line(indent + SimulationObjectGUILayoutDebugger.IndentWidth, string.Format("{0} = {1} (base {2})", property.Name, property.Value, property.BaseValue));
			}

			List<SimulationObject> children = simulationObject.Children;
			GUILayout.BeginHorizontal();
			GUILayout.Space(indent);
			bool childrenExpanded = this.Foldout(this.expandedChildren, simulationObject, string.Format("Children ({0})", children.Count), null);
			GUILayout.EndHorizontal();
			if (childrenExpanded)
			{
				for (int index = 0; index < children.Count; index++)
				{
					// Children are laid out at depth + 2 so that their names sit one step under
					// the Children toggle. At depth 0 that toggle is at 16 and a child's name is
					// at 32.
					this.Layout(children[index], depth + 2);
				}
			}
		}

		private bool Foldout(HashSet<SimulationObject> expandedSet, SimulationObject simulationObject, string text, GUIStyle style)
		{
			bool expanded = expandedSet.Contains(simulationObject);
			// Returns the new state, so a section opened by this click is drawn in the same frame.
			bool toggled = style != null ? GUILayout.Toggle(expanded, text, style) : GUILayout.Toggle(expanded, text);
			if (toggled)
			{
				expandedSet.Add(simulationObject);
			}
			else
			{
				expandedSet.Remove(simulationObject);
			}

			return toggled;
		}

		private void Line(float indent, string text)
		{
			GUILayout.BeginHorizontal();
			GUILayout.Space(indent);
			GUILayout.Label(text);
			GUILayout.EndHorizontal();
		}
	}
}
