namespace Cyrotor.Unity.Gui
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Reflection;
	using Cyrotor.Unity.Framework;
	using Cyrotor.Unity.Runtime;
	using UnityEngine;

	/// <summary>
	/// The GUI service: each panel asked for by type is found under the GUI's root element, or,
	/// if the scene has none, created on a game object of its own (without a prefab, with the
	/// placeholder that stands for it: see GuiPlaceholder), loaded once and kept; the service shows
	/// and hides them.
	/// </summary>
	public class GuiManager : Manager, IGuiService
	{
		private readonly Dictionary<Type, GuiPanel> panelsByType = new Dictionary<Type, GuiPanel>();
		private readonly IGuiPanelHelper guiPanelHelper = new GuiPanelHelper();
		private AgeTransform root;

		public event EventHandler<GuiSceneStateChangedEventArgs> GuiSceneStateChange;

		public IGuiPanelHelper GuiPanelHelper
		{
			get { return this.guiPanelHelper; }
		}

		public GuiSceneStateChangedEventArgs.GuiSceneState LastGuiSceneState { get; private set; }

		public override IEnumerator BindServices()
		{
			yield return base.BindServices();
			Services.AddService<IGuiService>(this);
			this.StartCoroutine(this.LoadGuiScene());
		}

		public T GetGuiPanel<T>() where T : GuiPanel
		{
			return this.GetOrCreateGuiPanel(typeof(T)) as T;
		}

		public bool TryGetGuiPanelByType<T>(Type type, out T[] guiPanels) where T : GuiPanel
		{
			T guiPanel = this.GetOrCreateGuiPanel(type) as T;
			guiPanels = (guiPanel != null) ? new T[] { guiPanel } : null;
			return guiPanel != null;
		}

		public bool TryGetGuiPanelByName<T>(string name, out T guiPanel) where T : GuiPanel
		{
			this.CollectSceneGuiPanels();
			foreach (GuiPanel panel in this.panelsByType.Values)
			{
				if (panel != null && panel.name == name && panel is T)
				{
					guiPanel = (T)panel;
					return true;
				}
			}

			guiPanel = null;
			return false;
		}

		public void Show(Type type, params object[] parameters)
		{
			GuiPanel guiPanel = this.GetOrCreateGuiPanel(type);
			if (guiPanel != null)
			{
				guiPanel.Show(parameters);
			}
		}

		public void Hide(Type type)
		{
			GuiPanel guiPanel;
			if (type != null && this.panelsByType.TryGetValue(type, out guiPanel) && guiPanel != null)
			{
				guiPanel.Hide(false);
			}
		}

		public string FormatSymbol(StaticString name)
		{
			string text = null;
			if (this.TryFormatSymbol(name, ref text, true))
			{
				return text;
			}

			return (name != null) ? name.ToString() : string.Empty;
		}

		public bool TryFormatSymbol(StaticString name, ref string text, bool replace)
		{
			GuiElement guiElement;
			ExtendedGuiElement extendedGuiElement;
			if (!this.guiPanelHelper.TryGetGuiElement(name, out guiElement) || (extendedGuiElement = guiElement as ExtendedGuiElement) == null || string.IsNullOrEmpty(extendedGuiElement.SymbolString))
			{
				return false;
			}

			text = replace ? extendedGuiElement.SymbolString : (text + extendedGuiElement.SymbolString);
			return true;
		}

		protected override void Releasing()
		{
			this.ChangeGuiSceneState(GuiSceneStateChangedEventArgs.GuiSceneState.Unloading);
			foreach (GuiPanel guiPanel in this.panelsByType.Values)
			{
				if (guiPanel != null)
				{
					guiPanel.Unload();
				}
			}

			this.panelsByType.Clear();
			this.ChangeGuiSceneState(GuiSceneStateChangedEventArgs.GuiSceneState.Unloaded);
			base.Releasing();
		}

		/// <summary>
		/// Loads the GUI scene: the GUI engine's manager (unless the scene has one already) and
		/// the panels the scene holds under the GUI's root, and those reached through a static
		/// instance, once the managers are ignited and the runtime is loaded (the panels load with
		/// the services they ask for and read its databases).
		/// </summary>
		protected virtual IEnumerator LoadGuiScene()
		{
			this.ChangeGuiSceneState(GuiSceneStateChangedEventArgs.GuiSceneState.Loading);
			if (AgeManager.Instance == null)
			{
				AgeManager ageManager = this.gameObject.AddComponent<AgeManager>();
				ageManager.MeshBuilder = this.gameObject.AddComponent<AgeMeshBuilder>();
				// The model of the images' materials is an asset of the scene; a blank one draws each texture as it is.
				ageManager.MeshBuilder.DynamicMaterialModel = new Material(Shader.Find("Unlit/Transparent"));
			}

			while (!AgeManager.Instance.IsInitialized || !Bootloader.HasIgnitedManagers)
			{
				yield return null;
			}

			IRuntimeService runtimeService = Services.GetService<IRuntimeService>();
			while (runtimeService.Runtime == null || !runtimeService.Runtime.HasBeenLoaded)
			{
				yield return null;
			}

			this.CollectSceneGuiPanels();
			foreach (Type type in this.GetType().Assembly.GetTypes())
			{
				// The scene holds from the start the panels that the code reaches through the static instance each sets as it wakes.
				if (typeof(GuiPanel).IsAssignableFrom(type) && type.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly) != null)
				{
					this.GetOrCreateGuiPanel(type);
				}
			}

			this.ChangeGuiSceneState(GuiSceneStateChangedEventArgs.GuiSceneState.Loaded);
		}

		private void ChangeGuiSceneState(GuiSceneStateChangedEventArgs.GuiSceneState state)
		{
			this.LastGuiSceneState = state;
			if (this.GuiSceneStateChange != null)
			{
				this.GuiSceneStateChange(this, new GuiSceneStateChangedEventArgs(state));
			}
		}

		/// <summary>
		/// The panel of the type, loaded: the one known, else one of the scene, else a new one
		/// (for a type that is a panel and can be created).
		/// </summary>
		private GuiPanel GetOrCreateGuiPanel(Type type)
		{
			if (type == null || !typeof(GuiPanel).IsAssignableFrom(type))
			{
				return null;
			}

			GuiPanel guiPanel;
			if (this.panelsByType.TryGetValue(type, out guiPanel) && guiPanel != null)
			{
				return guiPanel;
			}

			this.CollectSceneGuiPanels();
			if (this.panelsByType.TryGetValue(type, out guiPanel) && guiPanel != null)
			{
				return guiPanel;
			}

			if (type.IsAbstract || type.ContainsGenericParameters)
			{
				return null;
			}

			// Without a prefab, the panel gets its placeholder before it wakes (its game object is inactive meanwhile);
			// the panels created under it are taken in after it, as those of the scene are.
			GameObject panelObject = new GameObject(type.Name);
			panelObject.SetActive(false);
			panelObject.transform.SetParent(this.GetRoot().transform, false);
			AgeTransform panelTransform = panelObject.AddComponent<AgeTransform>();
			panelTransform.Visible = false;
			panelTransform.AttachLeft = true;
			panelTransform.AttachRight = true;
			panelTransform.AttachTop = true;
			panelTransform.AttachBottom = true;
			guiPanel = (GuiPanel)panelObject.AddComponent(type);
			List<GuiPanel> createdPanels = new List<GuiPanel>();
			createdPanels.Add(guiPanel);
			this.panelsByType[type] = guiPanel;
			GuiPlaceholder placeholder = new GuiPlaceholder(this.FindGuiPanel, delegate(GuiPanel created)
			{
				this.panelsByType[created.GetType()] = created;
				createdPanels.Add(created);
			});
			placeholder.Fill(guiPanel);
			panelObject.SetActive(true);
			foreach (GuiPanel created in createdPanels)
			{
				this.Register(created);
			}

			return guiPanel;
		}

		/// <summary>
		/// The panel of the type that the service holds (or is creating), or null.
		/// </summary>
		private GuiPanel FindGuiPanel(Type type)
		{
			GuiPanel guiPanel;
			return (this.panelsByType.TryGetValue(type, out guiPanel) && guiPanel != null) ? guiPanel : null;
		}

		/// <summary>
		/// Takes in the panels that the scene holds under the GUI's root.
		/// </summary>
		private void CollectSceneGuiPanels()
		{
			GuiPanel[] panels = this.GetRoot().GetComponentsInChildren<GuiPanel>(true);
			for (int index = 0; index < panels.Length; index++)
			{
				GuiPanel known;
				if (!this.panelsByType.TryGetValue(panels[index].GetType(), out known) || known == null)
				{
					this.Register(panels[index]);
				}
			}
		}

		private void Register(GuiPanel guiPanel)
		{
			this.panelsByType[guiPanel.GetType()] = guiPanel;
			// The panels hold the game's GUI service: this manager as the game's GuiManager.
			guiPanel.AttachGuiService(this as global::IGuiService);
			guiPanel.Initialize();
		}

		/// <summary>
		/// The element all panels are children of, as big as the screen.
		/// </summary>
		private AgeTransform GetRoot()
		{
			if (this.root == null)
			{
				this.root = this.GetComponent<AgeTransform>();
				if (this.root == null)
				{
					this.root = this.gameObject.AddComponent<AgeTransform>();
				}

				this.root.Position = new Rect(0f, 0f, Screen.width, Screen.height);
			}

			return this.root;
		}
	}
}
