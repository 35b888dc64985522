namespace Cyrotor.Unity.Gui
{
	using System;
	using System.Collections.Generic;
	using System.Reflection;
	using System.Reflection.Emit;
	using UnityEngine;

	/// <summary>
	/// What the GUI service gives a panel that it creates without a prefab (the prefab is the engine's
	/// asset: none exists here), so that the panel's own code runs: each serialized field whose type is
	/// a component gets a blank element of that type under its owner, with the AgeTransform it needs
	/// (a field of a panel type gets the service's panel of that type if it holds one, and a game object
	/// field that the code sends messages to by name the service's panel that receives them, and a label named
	/// after a text field beside it the text field's own label); a template (a
	/// field whose object the code copies, to make a table's items or a panel's parts) gets a blank
	/// item, kept out of the scene, holding the components that the code asks of its copies (where the
	/// code picks the template after a test of an object's type, the kind of the component asked whose
	/// code tests that type), and so does a prefab that the code loads by its path from Resources and
	/// copies (Resources.Load answers its path with the item; the components that the engine adds with
	/// those of an item are filled too), and so does the art that the code loads by a
	/// fixed path (a material: a blank one); an element gets the components that the
	/// code asks of it too. What is asked is read from the code: the types' compiled methods, followed
	/// value by value. The elements and items are filled the same way. No layout and no other art is set: the
	/// labels share one
	/// blank font (it has no file: it measures and draws nothing); a list of elements is empty, as the
	/// engine reads an unset one, but for an array that the code reads at fixed indexes, which holds as
	/// many. The world view's placeholders are filled the same way, in the world's form (see the constructor).
	/// </summary>
	internal class GuiPlaceholder
	{
		private const BindingFlags DeclaredMembers = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		private static readonly Dictionary<short, OpCode> OpCodesByValue = new Dictionary<short, OpCode>();

		/// <summary>
		/// The components that the code of a type asks of the copies of each of its templates (null: not a template).
		/// </summary>
		private static readonly Dictionary<Type, Dictionary<FieldInfo, List<Type>>> TemplatesByType = new Dictionary<Type, Dictionary<FieldInfo, List<Type>>>();

		/// <summary>
		/// The prefabs that the code of a type loads by their paths from Resources and copies, with the components
		/// that it asks of their copies.
		/// </summary>
		private static readonly Dictionary<Type, Dictionary<string, List<Type>>> PrefabsByType = new Dictionary<Type, Dictionary<string, List<Type>>>();

		/// <summary>
		/// The blank items that stand for those prefabs, by their paths: what Resources.Load gives for them.
		/// </summary>
		private static readonly Dictionary<string, GameObject> PrefabsByPath = new Dictionary<string, GameObject>();

		/// <summary>
		/// The art that the code of a type loads by a fixed path from Resources (a material), by its path, with the type
		/// that the code asks.
		/// </summary>
		private static readonly Dictionary<Type, Dictionary<string, Type>> AssetsByType = new Dictionary<Type, Dictionary<string, Type>>();

		/// <summary>
		/// The blank assets that stand for that art, by their paths: what Resources.Load gives for them.
		/// </summary>
		private static readonly Dictionary<string, UnityEngine.Object> AssetsByPath = new Dictionary<string, UnityEngine.Object>();

		/// <summary>
		/// A field set is noted as a call of the field's SetValue, made on the field's value with the value set.
		/// </summary>
		private static readonly MethodInfo FieldSetValue = typeof(FieldInfo).GetMethod("SetValue", new Type[] { typeof(object), typeof(object) });

		/// <summary>
		/// An array's element read is noted as a call of the array's GetValue, made on the array with the index.
		/// </summary>
		private static readonly MethodInfo ArrayGetValue = typeof(Array).GetMethod("GetValue", new Type[] { typeof(int) });

		/// <summary>
		/// The components that the code of a type asks of its object ("A0") and of its fields' objects (by their
		/// keys): of the object itself, and of its children.
		/// </summary>
		private static readonly Dictionary<Type, Dictionary<string, List<Type>[]>> ComponentsAskedByType = new Dictionary<Type, Dictionary<string, List<Type>[]>>();

		/// <summary>
		/// The components that an accessor (a property of a component) gets from its object.
		/// </summary>
		private static readonly Dictionary<MethodBase, List<Type>> ComponentsByAccessor = new Dictionary<MethodBase, List<Type>>();

		/// <summary>
		/// The types of the attributes that the project's types and members carry.
		/// </summary>
		private static HashSet<Type> carriedAttributes;

		private static Type[] projectTypes;

		/// <summary>
		/// The rows that the code of a type reads by index of its tables that it does not fill (by the tables' keys).
		/// </summary>
		private static readonly Dictionary<Type, Dictionary<string, int>> RowsByType = new Dictionary<Type, Dictionary<string, int>>();

		/// <summary>
		/// The messages that the code of a type sends by their names to the objects of its fields (by the fields' keys).
		/// </summary>
		private static readonly Dictionary<Type, Dictionary<string, List<string>>> MessagesByType = new Dictionary<Type, Dictionary<string, List<string>>>();

		/// <summary>
		/// The components that the code of a type adds itself to its own object (read for the world's objects).
		/// </summary>
		private static readonly Dictionary<Type, List<Type>> ComponentsAddedByType = new Dictionary<Type, List<Type>>();

		/// <summary>
		/// Holds the templates' items out of the scene: it is inactive, so that they neither wake nor draw, while
		/// their copies are active.
		/// </summary>
		private static GameObject templates;

		/// <summary>
		/// The material of the renderers of the world's placeholders.
		/// </summary>
		private static Material blankMaterial;

		private readonly Func<Type, GuiPanel> findGuiPanel;
		private readonly Action<GuiPanel> addGuiPanel;
		private readonly Stack<Type> filling = new Stack<Type>();

		/// <summary>
		/// Fills an object of the world rather than of the GUI (see the constructor).
		/// </summary>
		private readonly bool inWorld;

		static GuiPlaceholder()
		{
			foreach (FieldInfo field in typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				OpCode opCode = (OpCode)field.GetValue(null);
				GuiPlaceholder.OpCodesByValue[opCode.Value] = opCode;
			}

			ResourcesAPI.overrideAPI = new PrefabResources();
		}

		/// <param name="findGuiPanel">The panel of a type that the GUI service holds, or null.</param>
		/// <param name="addGuiPanel">Hands the service a panel created under another one (not under a template).</param>
		public GuiPlaceholder(Func<Type, GuiPanel> findGuiPanel, Action<GuiPanel> addGuiPanel)
		{
			this.findGuiPanel = findGuiPanel;
			this.addGuiPanel = addGuiPanel;
		}

		/// <param name="inWorld">Fills an object of the world (a prefab of the world view): its elements have no
		/// AgeTransform, and what the code asks of its children is left to the code, which makes them from the
		/// world's prefabs.</param>
		public GuiPlaceholder(Func<Type, GuiPanel> findGuiPanel, Action<GuiPanel> addGuiPanel, bool inWorld)
			: this(findGuiPanel, addGuiPanel)
		{
			this.inWorld = inWorld;
		}

		/// <summary>
		/// Gives each unset serialized field of the component its placeholder.
		/// </summary>
		public void Fill(Component component)
		{
			this.Fill(component, false);
		}

		private static bool IsSerialized(FieldInfo field)
		{
			return !field.IsInitOnly && !field.IsLiteral && (field.Attributes & FieldAttributes.NotSerialized) == 0 && (field.IsPublic || field.IsDefined(typeof(SerializeField), true));
		}

		private static bool IsUnset(object value)
		{
			UnityEngine.Object engineObject = value as UnityEngine.Object;
			return value == null || ((object)engineObject != null && engineObject == null);
		}

		private void Fill(Component component, bool inTemplate)
		{
			Type type = component.GetType();
			if (this.filling.Contains(type))
			{
				return;
			}

			this.filling.Push(type);
			Renderer renderer = component as Renderer;
			if (this.inWorld && renderer != null && renderer.sharedMaterial == null)
			{
				// A renderer's material is art that the world's prefab holds: the renderers share one blank material,
				// with a blank shader, as an engine material always has one.
				if (GuiPlaceholder.blankMaterial == null)
				{
					GuiPlaceholder.blankMaterial = new Material(Shader.Find("Blank"));
					GuiPlaceholder.blankMaterial.name = "Blank";
				}

				renderer.sharedMaterial = GuiPlaceholder.blankMaterial;
			}

			for (Type declaringType = type; declaringType != null && declaringType != typeof(MonoBehaviour) && declaringType != typeof(Component); declaringType = declaringType.BaseType)
			{
				foreach (FieldInfo field in declaringType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					this.FillField(component, component, field, inTemplate);
				}
			}

			this.CreatePrefabs(type);
			GuiPlaceholder.CreateAssets(type);
			this.AddAskedComponents(component, type, "A0", inTemplate);
			this.filling.Pop();
		}

		/// <summary>
		/// Gives the serialized field of the target (the component, or an object of a serializable class that the
		/// component holds) its placeholder if it is unset; an object of a serializable class of the project (or an
		/// array of them) that it holds is filled too, as the engine's serializer creates them (never null).
		/// </summary>
		private void FillField(Component owner, object target, FieldInfo field, bool inTemplate)
		{
			if (!GuiPlaceholder.IsSerialized(field))
			{
				return;
			}

			object value = field.GetValue(target);
			if (GuiPlaceholder.IsUnset(value))
			{
				value = this.CreatePlaceholder(owner, field, inTemplate);
				if (value != null)
				{
					field.SetValue(target, value);
				}
			}

			Type elementType = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType;
			if (value == null || !GuiPlaceholder.IsSerializableClass(elementType) || this.filling.Contains(elementType))
			{
				return;
			}

			this.filling.Push(elementType);
			Array array = value as Array;
			for (int index = 0; index < ((array != null) ? array.Length : 1); index++)
			{
				object element = (array != null) ? (array.GetValue(index) ?? Activator.CreateInstance(elementType)) : value;
				for (Type declaringType = element.GetType(); declaringType != null && declaringType != typeof(object); declaringType = declaringType.BaseType)
				{
					foreach (FieldInfo elementField in declaringType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						this.FillField(owner, element, elementField, inTemplate);
					}
				}

				if (array != null)
				{
					array.SetValue(element, index);
				}
			}

			this.filling.Pop();
		}

		/// <summary>
		/// A class of the project that the engine serializes by value in a component's fields.
		/// </summary>
		private static bool IsSerializableClass(Type type)
		{
			return type.IsClass && !type.IsAbstract && (type.Attributes & TypeAttributes.Serializable) != 0 && type.Assembly == typeof(GuiPlaceholder).Assembly && !typeof(UnityEngine.Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null;
		}

		/// <summary>
		/// Gives each prefab that the code of the type loads by its path from Resources and copies the blank item
		/// that a template gets (called for the types whose objects are filled, and for those that the world's code
		/// makes itself: its cursors, and the components that a world object's code adds to it).
		/// </summary>
		public void CreatePrefabs(Type type)
		{
			GuiPlaceholder.GetTemplates(type);
			foreach (KeyValuePair<string, List<Type>> prefab in GuiPlaceholder.PrefabsByType[type])
			{
				GameObject item;
				if (!GuiPlaceholder.PrefabsByPath.TryGetValue(prefab.Key, out item) || item == null)
				{
					item = new GameObject(prefab.Key.Substring(prefab.Key.LastIndexOf('/') + 1));
					GuiPlaceholder.PrefabsByPath[prefab.Key] = item;
				}

				this.FillItem(item, prefab.Value);
			}
		}

		/// <summary>
		/// Gives the art that the code of the type loads by a fixed path from Resources a blank asset of the type asked:
		/// a material with no shader (no shader runs here).
		/// </summary>
		public static void CreateAssets(Type type)
		{
			GuiPlaceholder.GetTemplates(type);
			foreach (KeyValuePair<string, Type> asset in GuiPlaceholder.AssetsByType[type])
			{
				UnityEngine.Object blank;
				if (!GuiPlaceholder.AssetsByPath.TryGetValue(asset.Key, out blank) || blank == null)
				{
					blank = new Material((Shader)null);
					blank.name = asset.Key.Substring(asset.Key.LastIndexOf('/') + 1);
					GuiPlaceholder.AssetsByPath[asset.Key] = blank;
				}
			}
		}

		/// <summary>
		/// Gives an element the components that the code of the type asks of the value of that key (the element):
		/// on its object, and on a child of its own for those asked of its children.
		/// </summary>
		private void AddAskedComponents(Component element, Type type, string key, bool inTemplate)
		{
			GuiPlaceholder.GetTemplates(type);
			List<Type>[] asked;
			if (!GuiPlaceholder.ComponentsAskedByType[type].TryGetValue(key, out asked))
			{
				return;
			}

			foreach (Type askedType in asked[0])
			{
				if (this.inWorld && key == "A0" && GuiPlaceholder.GetComponentsAdded(type).Contains(askedType))
				{
					// An object of the world gets from its code what its code adds itself (its prefab has none); the
					// prefabs that those load by their paths are the world's too.
					this.CreatePrefabs(askedType);
					continue;
				}

				if (element.GetComponent(askedType) == null && !this.filling.Contains(askedType))
				{
					this.AddGuiPanel(element.gameObject.AddComponent(askedType), inTemplate);
					this.Fill(element.GetComponent(askedType), inTemplate);
				}
			}

			foreach (Type askedType in asked[1])
			{
				if (!this.inWorld && element.GetComponentInChildren(askedType, true) == null && !this.filling.Contains(askedType))
				{
					this.AddGuiPanel(this.CreateElement(element.transform, askedType.Name, askedType, inTemplate), inTemplate);
				}
			}
		}

		private object CreatePlaceholder(Component owner, FieldInfo field, bool inTemplate)
		{
			Type fieldType = field.FieldType;
			List<Type> components;
			if ((fieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(fieldType)) && GuiPlaceholder.GetTemplates(owner.GetType()).TryGetValue(field, out components))
			{
				return this.CreateTemplate(field, components);
			}

			if (fieldType == typeof(AgeFont))
			{
				// A font is art that the labels share, not an element: they all get the one blank font.
				return GuiPlaceholder.GetTemplateHolder().GetComponent<AgeFont>() ?? GuiPlaceholder.GetTemplateHolder().AddComponent<AgeFont>();
			}

			List<string> messages;
			if (fieldType == typeof(GameObject) && GuiPlaceholder.MessagesByType[owner.GetType()].TryGetValue(GuiPlaceholder.GetKey(field), out messages))
			{
				// An object that the code sends messages to by their names is the GUI service's panel that receives them.
				foreach (Type receiverType in GuiPlaceholder.GetProjectTypes())
				{
					if (typeof(GuiPanel).IsAssignableFrom(receiverType) && messages.Exists((string message) => receiverType.GetMember(message, GuiPlaceholder.DeclaredMembers).Length > 0))
					{
						GuiPanel receiver = this.findGuiPanel(receiverType);
						if (receiver != null)
						{
							return receiver.gameObject;
						}
					}
				}
			}

			if (typeof(Component).IsAssignableFrom(fieldType))
			{
				if (fieldType.IsAbstract || fieldType.ContainsGenericParameters || this.filling.Contains(fieldType))
				{
					return null;
				}

				if (typeof(GuiPanel).IsAssignableFrom(fieldType))
				{
					GuiPanel guiPanel = this.findGuiPanel(fieldType);
					if (guiPanel != null)
					{
						return guiPanel;
					}
				}

				// A label named after a text field of its owner (the console's InputLabel beside its InputTextfield) is
				// that text field's label: the one that the text field finds among its children and types into.
				FieldInfo textField = null;
				if (fieldType == typeof(AgePrimitiveLabel) && field.Name.EndsWith("Label", StringComparison.Ordinal))
				{
					textField = owner.GetType().GetField(field.Name.Substring(0, field.Name.Length - "Label".Length) + "TextField", BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
				}

				if (textField != null && typeof(AgeControlTextArea).IsAssignableFrom(textField.FieldType))
				{
					this.FillField(owner, owner, textField, inTemplate);
					return ((Component)textField.GetValue(owner)).GetComponentInChildren<AgePrimitiveLabel>(true);
				}

				Component element = this.AddGuiPanel(this.CreateElement(owner.transform, field.Name, fieldType, inTemplate), inTemplate);
				this.AddAskedComponents(element, owner.GetType(), GuiPlaceholder.GetKey(field), inTemplate);

				// The code finds some children by their name, into fields it doesn't serialize: the element gets what
				// it asks of the owner's field of the element's name too.
				FieldInfo named = owner.GetType().GetField(field.Name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.IgnoreCase);
				if (named != null)
				{
					this.AddAskedComponents(element, owner.GetType(), GuiPlaceholder.GetKey(named), inTemplate);
				}

				this.AddRows(element, owner.GetType(), GuiPlaceholder.GetKey(field), inTemplate);
				return element;
			}

			if (fieldType.IsArray && fieldType.GetArrayRank() == 1)
			{
				// An array of elements that the code reads at fixed indexes holds as many elements as the highest
				// index read; any other is empty.
				Type elementType = fieldType.GetElementType();
				int count;
				GuiPlaceholder.GetTemplates(owner.GetType());
				if (!typeof(Component).IsAssignableFrom(elementType) || elementType.IsAbstract || !GuiPlaceholder.RowsByType[owner.GetType()].TryGetValue(GuiPlaceholder.GetKey(field), out count))
				{
					count = 0;
				}

				Array array = Array.CreateInstance(elementType, count);
				for (int index = 0; index < count; index++)
				{
					Component element = this.AddGuiPanel(this.CreateElement(owner.transform, field.Name + index, elementType, inTemplate), inTemplate);
					this.AddAskedComponents(element, owner.GetType(), "I" + GuiPlaceholder.GetKey(field), inTemplate);
					array.SetValue(element, index);
				}

				return array;
			}

			if ((fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>)) || GuiPlaceholder.IsSerializableClass(fieldType))
			{
				return Activator.CreateInstance(fieldType);
			}

			return null;
		}

		/// <summary>
		/// Hands the service an element that is a panel (not one of a template's item: its copies are the panels).
		/// </summary>
		private Component AddGuiPanel(Component element, bool inTemplate)
		{
			if (!inTemplate && element is GuiPanel)
			{
				this.addGuiPanel((GuiPanel)element);
			}

			return element;
		}

		/// <summary>
		/// A blank element under the parent: a game object with its AgeTransform and the component, filled.
		/// </summary>
		private Component CreateElement(Transform parent, string name, Type type, bool inTemplate)
		{
			GameObject gameObject = new GameObject(name);
			gameObject.transform.SetParent(parent, false);
			Component component = this.inWorld ? null : gameObject.AddComponent<AgeTransform>();
			if (type == typeof(Transform))
			{
				return gameObject.transform;
			}

			if (!type.IsInstanceOfType(component))
			{
				component = gameObject.AddComponent(type);
				this.Fill(component, inTemplate);
			}

			return component;
		}

		/// <summary>
		/// The blank item of a template: a game object with its AgeTransform and the components that the code asks
		/// of its copies, filled; the field gets the item, or its component of the field's type.
		/// </summary>
		private object CreateTemplate(FieldInfo field, List<Type> components)
		{
			GameObject item = new GameObject(field.Name);
			this.FillItem(item, components);
			if (field.FieldType == typeof(GameObject))
			{
				return item;
			}

			Component component = item.GetComponent(field.FieldType);
			if (component == null)
			{
				component = item.AddComponent(field.FieldType);
				this.Fill(component, true);
			}

			return component;
		}

		/// <summary>
		/// Keeps the item out of the scene and gives it its AgeTransform and the components that it lacks, filled.
		/// </summary>
		private void FillItem(GameObject item, List<Type> components)
		{
			item.transform.SetParent(GuiPlaceholder.GetTemplateHolder().transform, false);
			if (!this.inWorld && item.GetComponent<AgeTransform>() == null)
			{
				item.AddComponent<AgeTransform>();
			}

			foreach (Type type in components)
			{
				if (item.GetComponent(type) == null)
				{
					Component[] held = item.GetComponents<Component>();
					Component added = item.AddComponent(type);
					foreach (Component required in item.GetComponents<Component>())
					{
						// The components that the engine adds with it (those it requires) are filled too.
						if (required != added && Array.IndexOf(held, required) < 0)
						{
							this.Fill(required, true);
						}
					}

					this.Fill(added, true);
				}
			}
		}

		private static GameObject GetTemplateHolder()
		{
			if (GuiPlaceholder.templates == null)
			{
				GuiPlaceholder.templates = new GameObject("Templates");
				GuiPlaceholder.templates.SetActive(false);
			}

			return GuiPlaceholder.templates;
		}

		/// <summary>
		/// The templates of a type (its fields that its code copies, and the fields of its bases that its code or
		/// theirs copies), with the components asked of their copies: read from the code.
		/// </summary>
		private static Dictionary<FieldInfo, List<Type>> GetTemplates(Type type)
		{
			Dictionary<FieldInfo, List<Type>> result;
			if (GuiPlaceholder.TemplatesByType.TryGetValue(type, out result))
			{
				return result;
			}

			result = new Dictionary<FieldInfo, List<Type>>();
			List<Call> calls = new List<Call>();
			Dictionary<string, MethodBase> delegatesByField = new Dictionary<string, MethodBase>();
			for (Type declaringType = type; declaringType != null && declaringType.Assembly == typeof(GuiPlaceholder).Assembly; declaringType = declaringType.BaseType)
			{
				GuiPlaceholder.ReadType(declaringType, calls, delegatesByField);
			}

			for (Type declaringType = type; declaringType != null && declaringType.Assembly == typeof(GuiPlaceholder).Assembly; declaringType = declaringType.BaseType)
			{
				foreach (FieldInfo field in declaringType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (GuiPlaceholder.IsSerialized(field) && (field.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(field.FieldType)))
					{
						List<Type> components = GuiPlaceholder.FindCopies(type, GuiPlaceholder.GetKey(field), calls, delegatesByField);
						if (components != null)
						{
							result[field] = components;
						}
					}
				}
			}

			// What the code asks of the component's own object and of its fields' objects, and of their children.
			Dictionary<string, List<Type>[]> asked = new Dictionary<string, List<Type>[]>();
			foreach (Call call in calls)
			{
				if (call.Receiver.Key == "A0" || call.Receiver.Key.StartsWith("F", StringComparison.Ordinal) || call.Receiver.Key.StartsWith("I", StringComparison.Ordinal))
				{
					GuiPlaceholder.FindAskedComponents(call.Receiver.Key, call, asked);
				}

				for (int index = 0; index < call.Arguments.Length; index++)
				{
					string key = call.Arguments[index].Key;
					if ((key == "A0" || key.StartsWith("F", StringComparison.Ordinal)) && call.Method.DeclaringType != null && call.Method.DeclaringType.IsAssignableFrom(type))
					{
						GuiPlaceholder.FindAskedComponents(type, key, call.Method, call.Method.IsStatic ? index : (index + 1), asked, 2);
					}
				}
			}

			// The prefabs loaded by their paths from Resources and copied (or only taken as game objects): at a path
			// that the code gives as a string, keeps in a field, or hands to a method of its own that loads it.
			Dictionary<string, List<Type>> prefabs = new Dictionary<string, List<Type>>();
			foreach (Call call in calls)
			{
				if (call.Method.Name != "Load" || call.Method.DeclaringType != typeof(Resources) || call.Arguments.Length == 0)
				{
					continue;
				}

				List<Type> components = GuiPlaceholder.FindCopies(type, call.Result.Key, calls, delegatesByField);
				if (components == null && call.Result.Cast == typeof(GameObject))
				{
					components = new List<Type>();
				}

				foreach (string path in (components != null) ? GuiPlaceholder.FindPaths(type, call.Caller, call.Arguments[0].Key, calls, 3) : new List<string>())
				{
					if (!prefabs.ContainsKey(path))
					{
						prefabs[path] = components;
					}
				}
			}

			GuiPlaceholder.TemplatesByType[type] = result;
			GuiPlaceholder.PrefabsByType[type] = prefabs;
			GuiPlaceholder.AssetsByType[type] = GuiPlaceholder.FindAssets(type, calls);
			GuiPlaceholder.ComponentsAskedByType[type] = asked;
			GuiPlaceholder.RowsByType[type] = GuiPlaceholder.FindRows(calls);
			Dictionary<string, List<string>> messagesByField = new Dictionary<string, List<string>>();
			foreach (Call call in calls)
			{
				if (call.Method.Name == "SendMessage" && call.Method.DeclaringType == typeof(GameObject) && call.Receiver.Key.StartsWith("F", StringComparison.Ordinal) && call.Arguments.Length > 0 && call.Arguments[0].Key.StartsWith("S", StringComparison.Ordinal))
				{
					List<string> messages;
					if (!messagesByField.TryGetValue(call.Receiver.Key, out messages))
					{
						messages = new List<string>();
						messagesByField[call.Receiver.Key] = messages;
					}

					messages.Add(call.Arguments[0].Key.Substring(1));
				}
			}

			GuiPlaceholder.MessagesByType[type] = messagesByField;
			return result;
		}

		/// <summary>
		/// The materials that the code of the type loads by a fixed path from Resources (the type asked is the
		/// generic argument of the load, or the type its code casts the asset to), by their paths.
		/// </summary>
		private static Dictionary<string, Type> FindAssets(Type type, List<Call> calls)
		{
			Dictionary<string, Type> assets = new Dictionary<string, Type>();
			foreach (Call call in calls)
			{
				if (call.Method.Name == "Load" && call.Method.DeclaringType == typeof(Resources) && call.Arguments.Length > 0)
				{
					Type asked = call.Method.IsGenericMethod ? call.Method.GetGenericArguments()[0] : call.Result.Cast;
					if (asked == typeof(Material))
					{
						foreach (string path in GuiPlaceholder.FindPaths(type, call.Caller, call.Arguments[0].Key, calls, 3))
						{
							assets[path] = asked;
						}
					}
				}
			}

			return assets;
		}

		/// <summary>
		/// The fixed paths that a value of that key in the code of the method holds (followed through so many values
		/// at most): a string's; for an argument of the method, those of the values that the code hands it there; for
		/// a field, those of the values that the code of the type, of its bases and of the types nested in them sets
		/// the field to.
		/// </summary>
		private static List<string> FindPaths(Type type, MethodBase method, string key, List<Call> calls, int depth)
		{
			List<string> paths = new List<string>();
			if (key.StartsWith("S", StringComparison.Ordinal))
			{
				paths.Add(key.Substring(1));
				return paths;
			}

			if (depth == 0)
			{
				return paths;
			}

			if (key.StartsWith("A", StringComparison.Ordinal) && method != null)
			{
				int index = int.Parse(key.Substring(1)) - (method.IsStatic ? 0 : 1);
				foreach (Call handed in calls)
				{
					if (GuiPlaceholder.IsSameMethod(handed.Method, method) && index >= 0 && index < handed.Arguments.Length)
					{
						paths.AddRange(GuiPlaceholder.FindPaths(type, handed.Caller, handed.Arguments[index].Key, calls, depth - 1));
					}
				}

				return paths;
			}

			if (!key.StartsWith("F", StringComparison.Ordinal))
			{
				return paths;
			}

			List<Type> declaringTypes = new List<Type>();
			for (Type declaringType = type; declaringType != null && declaringType.Assembly == typeof(GuiPlaceholder).Assembly; declaringType = declaringType.BaseType)
			{
				declaringTypes.Add(declaringType);
			}

			for (int index = 0; index < declaringTypes.Count; index++)
			{
				declaringTypes.AddRange(Array.FindAll(declaringTypes[index].GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic), (Type nestedType) => !nestedType.ContainsGenericParameters));
				List<MethodBase> methods = new List<MethodBase>(declaringTypes[index].GetMethods(GuiPlaceholder.DeclaredMembers));
				methods.AddRange(declaringTypes[index].GetConstructors(GuiPlaceholder.DeclaredMembers));
				foreach (MethodBase setter in methods)
				{
					List<Call> sets = new List<Call>();
					GuiPlaceholder.ReadMethod(setter, sets, new Dictionary<string, MethodBase>());
					foreach (Call set in sets)
					{
						if (set.Method == GuiPlaceholder.FieldSetValue && set.Receiver.Key == key)
						{
							paths.AddRange(GuiPlaceholder.FindPaths(type, setter, set.Arguments[1].Key, calls, depth - 1));
						}
					}
				}
			}

			return paths;
		}

		/// <summary>
		/// Whether the two are the same method (a method read from the code is another object than the type's own).
		/// </summary>
		private static bool IsSameMethod(MethodBase method, MethodBase other)
		{
			return method != null && other != null && method.MetadataToken == other.MetadataToken && method.Module == other.Module;
		}

		/// <summary>
		/// The components that the code of the type (and of its bases) adds to its own object (AddComponent).
		/// </summary>
		private static List<Type> GetComponentsAdded(Type type)
		{
			List<Type> added;
			if (GuiPlaceholder.ComponentsAddedByType.TryGetValue(type, out added))
			{
				return added;
			}

			added = new List<Type>();
			List<Call> calls = new List<Call>();
			for (Type declaringType = type; declaringType != null && declaringType.Assembly == typeof(GuiPlaceholder).Assembly; declaringType = declaringType.BaseType)
			{
				GuiPlaceholder.ReadType(declaringType, calls, new Dictionary<string, MethodBase>());
			}

			foreach (Call call in calls)
			{
				if (call.Method.Name == "AddComponent" && call.Method.IsGenericMethod && call.Receiver.Key == "A0")
				{
					added.Add(call.Method.GetGenericArguments()[0]);
				}
			}

			GuiPlaceholder.ComponentsAddedByType[type] = added;
			return added;
		}

		/// <summary>
		/// Notes what a call asks of the object of that key.
		/// </summary>
		private static void FindAskedComponents(string key, Call call, Dictionary<string, List<Type>[]> asked)
		{
			List<Type>[] lists;
			if (!asked.TryGetValue(key, out lists))
			{
				lists = new List<Type>[] { new List<Type>(), new List<Type>() };
			}

			if (GuiPlaceholder.FindAskedComponents(call, lists) && !asked.ContainsKey(key))
			{
				asked[key] = lists;
			}
		}

		/// <summary>
		/// Notes what a method of the type, handed the object of that key as its argument of that index, asks of it.
		/// </summary>
		private static void FindAskedComponents(Type type, string key, MethodBase method, int argument, Dictionary<string, List<Type>[]> asked, int depth)
		{
			method = GuiPlaceholder.FindOverride(type, method);
			if (method == null || depth == 0)
			{
				return;
			}

			List<Call> calls = new List<Call>();
			GuiPlaceholder.ReadMethod(method, calls, new Dictionary<string, MethodBase>());
			string parameter = "A" + argument;
			foreach (Call call in calls)
			{
				if (call.Receiver.Key == parameter)
				{
					GuiPlaceholder.FindAskedComponents(key, call, asked);
				}

				int index = Array.FindIndex(call.Arguments, (Value value) => value.Key == parameter);
				if (index >= 0 && call.Method.DeclaringType != null && call.Method.DeclaringType.IsAssignableFrom(type))
				{
					GuiPlaceholder.FindAskedComponents(type, key, call.Method, call.Method.IsStatic ? index : (index + 1), asked, depth - 1);
				}
			}
		}

		/// <summary>
		/// Adds the component that a call asks of the object it is made on (GetComponent, or an accessor that gets
		/// a component of its object) to the first list, or of its children to the second; false if it asks none.
		/// </summary>
		private static bool FindAskedComponents(Call call, List<Type>[] lists)
		{
			string name = call.Method.Name;
			if (call.Method.IsGenericMethod && call.Method.GetParameters().Length <= 1 && (name == "GetComponent" || name == "GetComponentInChildren" || name == "GetComponentsInChildren"))
			{
				GuiPlaceholder.AddComponent(lists[(name == "GetComponent") ? 0 : 1], call.Method.GetGenericArguments()[0]);
				return true;
			}

			List<Type> accessed = GuiPlaceholder.GetAccessedComponents(call);
			foreach (Type type in accessed)
			{
				GuiPlaceholder.AddComponent(lists[0], type);
			}

			return accessed.Count > 0;
		}

		/// <summary>
		/// The components that a call of an accessor (a property of a component of the project) gets from the
		/// object it is called on; none for any other call.
		/// </summary>
		private static List<Type> GetAccessedComponents(Call call)
		{
			List<Type> accessed;
			if (!call.Method.Name.StartsWith("get_", StringComparison.Ordinal) || call.Arguments.Length != 0 || call.Method.IsStatic || !typeof(Component).IsAssignableFrom(call.Method.DeclaringType) || call.Method.DeclaringType.Assembly != typeof(GuiPlaceholder).Assembly)
			{
				return new List<Type>();
			}

			if (!GuiPlaceholder.ComponentsByAccessor.TryGetValue(call.Method, out accessed))
			{
				accessed = new List<Type>();
				GuiPlaceholder.ComponentsByAccessor[call.Method] = accessed;
				List<Call> accessorCalls = new List<Call>();
				GuiPlaceholder.ReadMethod(call.Method, accessorCalls, new Dictionary<string, MethodBase>());
				foreach (Call accessorCall in accessorCalls)
				{
					if (accessorCall.Method.Name == "GetComponent" && accessorCall.Method.IsGenericMethod && accessorCall.Receiver.Key == "A0")
					{
						GuiPlaceholder.AddComponent(accessed, accessorCall.Method.GetGenericArguments()[0]);
					}
				}
			}

			return accessed;
		}

		/// <summary>
		/// The components asked of the copies of the object of that key (a field's, or a prefab's loaded from
		/// Resources; null if the code copies it nowhere): of what copies it (Instantiate, a table's
		/// InstanciateChild, a panel's Instanciate), and of what the code keeps of a copy (a component of it, a
		/// field it is set in), of the children of the tables it fills (ReserveChildren), and of the items that
		/// their refreshing methods are handed.
		/// </summary>
		private static List<Type> FindCopies(Type type, string key, List<Call> calls, Dictionary<string, MethodBase> delegatesByField)
		{
			List<Type> components = null;
			HashSet<string> copies = new HashSet<string>();
			HashSet<string> tables = new HashSet<string>();
			List<MethodBase> copiers = new List<MethodBase>();
			List<Type> tested = new List<Type>();
			foreach (Call call in calls)
			{
				string name = call.Method.Name;
				if ((name == "Instantiate" || name == "InstanciateChild" || name == "ReserveChildren" || name == "Instanciate") && GuiPlaceholder.IsCopied(call, key, tested))
				{
					components = components ?? new List<Type>();
					copies.Add(call.Result.Key);
					copiers.Add(call.Caller);
					if (name == "Instanciate" && call.Method.IsGenericMethod)
					{
						GuiPlaceholder.AddComponent(components, call.Method.GetGenericArguments()[0]);
					}

					if (name == "InstanciateChild" || name == "ReserveChildren")
					{
						tables.Add(call.Receiver.Key);
					}
				}
			}

			if (components == null)
			{
				return null;
			}

			// What the code keeps of a copy (a component of it, a field set to it, what a method of its own that makes
			// the copy gives) is the copy too.
			for (int count = 0; count != copies.Count;)
			{
				count = copies.Count;
				foreach (Call call in calls)
				{
					MethodInfo method = call.Method as MethodInfo;
					if (call.Method == GuiPlaceholder.FieldSetValue && copies.Contains(call.Arguments[1].Key))
					{
						copies.Add(call.Receiver.Key);
					}
					else if (call.Method.Name == "GetComponent" && call.Method.IsGenericMethod && copies.Contains(call.Receiver.Key))
					{
						copies.Add(call.Result.Key);
					}
					else if (method != null && (method.ReturnType == typeof(GameObject) || typeof(Component).IsAssignableFrom(method.ReturnType)) && copiers.Exists((MethodBase copier) => GuiPlaceholder.IsSameMethod(copier, method)))
					{
						copies.Add(call.Result.Key);
					}
				}
			}

			foreach (Call call in calls)
			{
				string name = call.Method.Name;
				List<Type> asked = new List<Type>();
				if ((copies.Contains(call.Receiver.Key) || (call.Receiver.Key.StartsWith("I", StringComparison.Ordinal) && tables.Contains(call.Receiver.Key.Substring(1)))) && GuiPlaceholder.FindAskedComponents(call, new List<Type>[] { asked, asked }))
				{
					foreach (Type askedType in asked)
					{
						GuiPlaceholder.AddComponent(components, GuiPlaceholder.FindKind(askedType, tested));
					}
				}
				else if ((name == "GetChildren" || name == "GetComponentsInChildren") && call.Method.IsGenericMethod && tables.Contains(call.Receiver.Key))
				{
					GuiPlaceholder.AddComponent(components, GuiPlaceholder.FindKind(call.Method.GetGenericArguments()[0], tested));
				}
				else if ((name == "RefreshChildrenIList" || name == "RefreshChildrenArray") && tables.Contains(call.Receiver.Key) && call.Arguments.Length > 1)
				{
					MethodBase method = call.Arguments[1].Method;
					if (method == null)
					{
						delegatesByField.TryGetValue(call.Arguments[1].Key, out method);
					}

					// The item is the first argument of the refreshing method.
					GuiPlaceholder.FindItemComponents(type, method, 0, components, 3);
				}
				else if (call.Method.DeclaringType != null && call.Method.DeclaringType.Assembly == typeof(GuiPlaceholder).Assembly && Array.Exists(call.Arguments, (Value value) => copies.Contains(value.Key)))
				{
					// A method of the project handed a copy asks of it what it asks of that argument.
					GuiPlaceholder.FindItemComponents(type, call.Method, Array.FindIndex(call.Arguments, (Value value) => copies.Contains(value.Key)), components, 1);
				}
			}

			return components;
		}

		/// <summary>
		/// Adds the components that the method asks of an item handed to it as the argument of that index, and
		/// that the methods of the type it hands the item on to ask.
		/// </summary>
		private static void FindItemComponents(Type type, MethodBase method, int argument, List<Type> components, int depth)
		{
			method = GuiPlaceholder.FindOverride(type, method);
			if (method == null || depth == 0)
			{
				return;
			}

			List<Call> calls = new List<Call>();
			GuiPlaceholder.ReadMethod(method, calls, new Dictionary<string, MethodBase>());
			string item = "A" + (method.IsStatic ? argument : (argument + 1));
			foreach (Call call in calls)
			{
				List<Type>[] lists = new List<Type>[] { components, components };
				if (call.Receiver.Key == item && GuiPlaceholder.FindAskedComponents(call, lists))
				{
					continue;
				}
				else if (call.Method.DeclaringType != null && call.Method.DeclaringType.IsAssignableFrom(type))
				{
					int index = Array.FindIndex(call.Arguments, (Value value) => value.Key == item);
					if (index >= 0)
					{
						GuiPlaceholder.FindItemComponents(type, call.Method, index, components, depth - 1);
					}
				}
			}
		}

		/// <summary>
		/// Whether a call that copies copies the value of that key: its first argument that is an engine object (not
		/// an element), or one of the values that this argument holds on other paths; adds to the tested types the
		/// type that the code tested before it took the value of that key (the template picked by that test).
		/// </summary>
		private static bool IsCopied(Call call, string key, List<Type> tested)
		{
			ParameterInfo[] parameters = call.Method.GetParameters();
			for (int index = 0; index < parameters.Length; index++)
			{
				Type type = parameters[index].ParameterType;
				if (type == typeof(Transform) || type == typeof(GameObject) || type == typeof(UnityEngine.Object) || type.IsGenericParameter)
				{
					List<Value> values = new List<Value>(call.Arguments[index].Alternatives);
					values.Add(call.Arguments[index]);
					values.RemoveAll((Value value) => value.Key != key);
					foreach (Value value in values)
					{
						if (value.Tested != null && GuiPlaceholder.CanPass(value.Tested) && !tested.Contains(value.Tested))
						{
							tested.Add(value.Tested);
						}
					}

					return values.Count > 0;
				}
			}

			return false;
		}

		/// <summary>
		/// The kind of the component type (a type of the project derived from it) whose code tests one of the
		/// types that the code tested before it picked the template: the copies of a template picked for an
		/// object of that type are the items made for it. The type itself if no kind tests one.
		/// </summary>
		private static Type FindKind(Type type, List<Type> tested)
		{
			if (tested.Count == 0)
			{
				return type;
			}

			foreach (Type kind in GuiPlaceholder.GetProjectTypes())
			{
				if (kind.IsAbstract || kind == type || kind.ContainsGenericParameters || !type.IsAssignableFrom(kind))
				{
					continue;
				}

				List<Type> tests = new List<Type>();
				foreach (MethodBase method in kind.GetMethods(GuiPlaceholder.DeclaredMembers))
				{
					GuiPlaceholder.ReadMethod(method, new List<Call>(), new Dictionary<string, MethodBase>(), tests);
				}

				if (tests.Exists((Type test) => tested.Contains(test)))
				{
					return kind;
				}
			}

			return type;
		}

		/// <summary>
		/// Whether an object of the project can pass a test of the type: an attribute's objects are those that the
		/// project's types and members carry (an attribute that none carries passes no test); any other type's are
		/// taken to be made.
		/// </summary>
		private static bool CanPass(Type type)
		{
			if (!typeof(Attribute).IsAssignableFrom(type))
			{
				return true;
			}

			if (GuiPlaceholder.carriedAttributes == null)
			{
				GuiPlaceholder.carriedAttributes = new HashSet<Type>();
				foreach (Type carrier in GuiPlaceholder.GetProjectTypes())
				{
					List<MemberInfo> members = new List<MemberInfo>(carrier.GetMembers(GuiPlaceholder.DeclaredMembers));
					members.Add(carrier);
					foreach (MemberInfo member in members)
					{
						foreach (CustomAttributeData attribute in member.CustomAttributes)
						{
							GuiPlaceholder.carriedAttributes.Add(attribute.AttributeType);
						}
					}
				}
			}

			foreach (Type carried in GuiPlaceholder.carriedAttributes)
			{
				if (type.IsAssignableFrom(carried))
				{
					return true;
				}
			}

			return false;
		}

		private static Type[] GetProjectTypes()
		{
			if (GuiPlaceholder.projectTypes == null)
			{
				GuiPlaceholder.projectTypes = typeof(GuiPlaceholder).Assembly.GetTypes();
			}

			return GuiPlaceholder.projectTypes;
		}

		/// <summary>
		/// Adds a component type to those of an item, unless one of them is of that type.
		/// </summary>
		private static void AddComponent(List<Type> components, Type type)
		{
			if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.ContainsGenericParameters || type == typeof(Transform) || components.Exists((Type component) => type.IsAssignableFrom(component)))
			{
				return;
			}

			components.RemoveAll((Type component) => component.IsAssignableFrom(type));
			components.Add(type);
		}

		/// <summary>
		/// The method of the type that overrides the virtual method (the method itself if none does).
		/// </summary>
		private static MethodBase FindOverride(Type type, MethodBase method)
		{
			MethodInfo methodInfo = method as MethodInfo;
			if (methodInfo == null || !methodInfo.IsVirtual)
			{
				return method;
			}

			for (Type declaringType = type; declaringType != null; declaringType = declaringType.BaseType)
			{
				foreach (MethodInfo candidate in declaringType.GetMethods(GuiPlaceholder.DeclaredMembers))
				{
					if (candidate.IsVirtual && candidate.GetBaseDefinition().MetadataToken == methodInfo.GetBaseDefinition().MetadataToken && candidate.GetBaseDefinition().DeclaringType.Module == methodInfo.Module)
					{
						return candidate;
					}
				}
			}

			return method;
		}

		/// <summary>
		/// Reads the methods of the type and of the types nested in it (its iterators and lambdas).
		/// </summary>
		private static void ReadType(Type type, List<Call> calls, Dictionary<string, MethodBase> delegatesByField)
		{
			foreach (MethodBase method in type.GetMethods(GuiPlaceholder.DeclaredMembers))
			{
				GuiPlaceholder.ReadMethod(method, calls, delegatesByField);
			}

			foreach (MethodBase method in type.GetConstructors(GuiPlaceholder.DeclaredMembers))
			{
				GuiPlaceholder.ReadMethod(method, calls, delegatesByField);
			}

			foreach (Type nestedType in type.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic))
			{
				Type readType = nestedType;
				if (nestedType.IsGenericTypeDefinition && type.IsGenericType && nestedType.GetGenericArguments().Length == type.GetGenericArguments().Length)
				{
					readType = nestedType.MakeGenericType(type.GetGenericArguments());
				}

				if (!readType.ContainsGenericParameters)
				{
					GuiPlaceholder.ReadType(readType, calls, delegatesByField);
				}
			}
		}

		/// <summary>
		/// Follows the values of the method's code on its evaluation stack, in its locals and in the fields it
		/// sets (an iterator's locals are fields), and notes each call with the values it is made on and with,
		/// and each field that a delegate is stored in, and the types it tests (isinst). A value is known by a key: "F" and
		/// a field's token for the field's value (the item of a game object or of its transform is the same), "A"
		/// and an index for an argument, "I" and a table's key for one of its children, "S" and a string for a
		/// string, "R" and a path for the asset loaded from Resources at that path; any other value has a key of
		/// its own. A field's value keeps the type last tested before it was taken; a local stored again before
		/// it is read keeps the values stored before as those it holds on other paths.
		/// </summary>
		private static void ReadMethod(MethodBase method, List<Call> calls, Dictionary<string, MethodBase> delegatesByField, List<Type> tests = null)
		{
			MethodBody body = method.IsAbstract ? null : method.GetMethodBody();
			if (body == null)
			{
				return;
			}

			byte[] code = body.GetILAsByteArray();
			Type[] typeArguments = (method.DeclaringType != null && method.DeclaringType.IsGenericType) ? method.DeclaringType.GetGenericArguments() : null;
			Type[] methodArguments = method.IsGenericMethod ? method.GetGenericArguments() : null;
			Stack<Value> stack = new Stack<Value>();
			Dictionary<int, Value> locals = new Dictionary<int, Value>();
			Dictionary<string, Value> fields = new Dictionary<string, Value>();
			Dictionary<int, Value[]> stacksByTarget = new Dictionary<int, Value[]>();
			HashSet<int> read = new HashSet<int>();
			Type tested = null;
			bool unreachable = false;
			int offset = 0;
			List<KeyValuePair<int[], string>> namedRegions = new List<KeyValuePair<int[], string>>();
			while (offset < code.Length)
			{
				int start = offset;
				Value[] saved;
				if (stacksByTarget.TryGetValue(offset, out saved) && unreachable)
				{
					stack = new Stack<Value>(saved);
				}
				else if (unreachable)
				{
					stack.Clear();
				}

				unreachable = false;
				short value = code[offset++];
				if (value == 0xFE)
				{
					value = (short)(0xFE00 | code[offset++]);
				}

				OpCode opCode;
				if (!GuiPlaceholder.OpCodesByValue.TryGetValue(value, out opCode))
				{
					return;
				}

				int operand = 0;
				int next = offset;
				switch (opCode.OperandType)
				{
				case OperandType.InlineNone:
					break;
				case OperandType.ShortInlineBrTarget:
				case OperandType.ShortInlineI:
				case OperandType.ShortInlineVar:
					operand = (opCode.OperandType == OperandType.ShortInlineBrTarget) ? (sbyte)code[offset] : code[offset];
					next += 1;
					break;
				case OperandType.InlineVar:
					operand = BitConverter.ToUInt16(code, offset);
					next += 2;
					break;
				case OperandType.InlineI8:
				case OperandType.InlineR:
					next += 8;
					break;
				case OperandType.InlineSwitch:
					operand = BitConverter.ToInt32(code, offset);
					next += 4 + (4 * operand);
					break;
				default:
					operand = BitConverter.ToInt32(code, offset);
					next += 4;
					break;
				}

				if (opCode.FlowControl == FlowControl.Branch || opCode.FlowControl == FlowControl.Cond_Branch)
				{
					int popped = (opCode.FlowControl == FlowControl.Cond_Branch) ? GuiPlaceholder.CountPops(opCode.StackBehaviourPop) : 0;
					for (int index = 0; index < popped; index++)
					{
						GuiPlaceholder.NoteNamedRegion(opCode, GuiPlaceholder.Pop(stack), next, next + operand, namedRegions);
					}

					if (opCode.OperandType == OperandType.InlineSwitch)
					{
						for (int index = 0; index < operand; index++)
						{
							GuiPlaceholder.SaveStack(stacksByTarget, next + BitConverter.ToInt32(code, offset + 4 + (4 * index)), stack);
						}
					}
					else
					{
						GuiPlaceholder.SaveStack(stacksByTarget, next + operand, stack);
					}

					unreachable = opCode.FlowControl == FlowControl.Branch;
					offset = next;
					continue;
				}

				if (opCode.FlowControl == FlowControl.Return || opCode.FlowControl == FlowControl.Throw)
				{
					unreachable = true;
					offset = next;
					continue;
				}

				if (opCode == OpCodes.Ldarg_0 || opCode == OpCodes.Ldarg_1 || opCode == OpCodes.Ldarg_2 || opCode == OpCodes.Ldarg_3)
				{
					stack.Push(new Value("A" + (opCode.Value - OpCodes.Ldarg_0.Value)));
				}
				else if (opCode == OpCodes.Ldarg_S || opCode == OpCodes.Ldarg)
				{
					stack.Push(new Value("A" + operand));
				}
				else if (opCode == OpCodes.Ldloc_0 || opCode == OpCodes.Ldloc_1 || opCode == OpCodes.Ldloc_2 || opCode == OpCodes.Ldloc_3 || opCode == OpCodes.Ldloc_S || opCode == OpCodes.Ldloc)
				{
					int local = (opCode.OperandType == OperandType.InlineNone) ? (opCode.Value - OpCodes.Ldloc_0.Value) : operand;
					Value stored;
					stack.Push(locals.TryGetValue(local, out stored) ? stored : new Value(null));
					read.Add(local);
				}
				else if (opCode == OpCodes.Stloc_0 || opCode == OpCodes.Stloc_1 || opCode == OpCodes.Stloc_2 || opCode == OpCodes.Stloc_3 || opCode == OpCodes.Stloc_S || opCode == OpCodes.Stloc)
				{
					int local = (opCode.OperandType == OperandType.InlineNone) ? (opCode.Value - OpCodes.Stloc_0.Value) : operand;
					Value stored = GuiPlaceholder.Pop(stack);
					Value previous;
					if (locals.TryGetValue(local, out previous) && !read.Contains(local))
					{
						Value latest = stored;
						stored = new Value(latest.Key);
						stored.Method = latest.Method;
						stored.Tested = latest.Tested;
						stored.Alternatives.AddRange(previous.Alternatives);
						stored.Alternatives.Add(previous);
					}

					locals[local] = stored;
					read.Remove(local);
				}
				else if (opCode == OpCodes.Ldfld || opCode == OpCodes.Ldsfld)
				{
					if (opCode == OpCodes.Ldfld)
					{
						GuiPlaceholder.Pop(stack);
					}

					FieldInfo field = GuiPlaceholder.Resolve(method, operand, typeArguments, methodArguments) as FieldInfo;
					string key = GuiPlaceholder.GetKey(field);
					Value stored;
					if (field != null && field.Name == "<>4__this")
					{
						// The object that an iterator or a lambda runs for.
						stack.Push(new Value("A0"));
					}
					else if (key != null && fields.TryGetValue(key, out stored))
					{
						stack.Push(stored);
					}
					else
					{
						Value loaded = new Value(key);
						loaded.Tested = tested;
						stack.Push(loaded);
					}
				}
				else if (opCode == OpCodes.Stfld || opCode == OpCodes.Stsfld)
				{
					Value stored = GuiPlaceholder.Pop(stack);
					if (opCode == OpCodes.Stfld)
					{
						GuiPlaceholder.Pop(stack);
					}

					string key = GuiPlaceholder.GetKey(GuiPlaceholder.Resolve(method, operand, typeArguments, methodArguments) as FieldInfo);
					if (key != null)
					{
						Call call = new Call();
						call.Caller = method;
						call.Method = GuiPlaceholder.FieldSetValue;
						call.Receiver = new Value(key);
						call.Arguments = new Value[] { new Value(null), stored };
						call.Result = new Value(null);
						calls.Add(call);
						fields[key] = stored;
						if (stored.Method != null)
						{
							delegatesByField[key] = stored.Method;
						}
					}
				}
				else if (opCode == OpCodes.Ldftn || opCode == OpCodes.Ldvirtftn)
				{
					if (opCode == OpCodes.Ldvirtftn)
					{
						GuiPlaceholder.Pop(stack);
					}

					Value function = new Value(null);
					function.Method = GuiPlaceholder.Resolve(method, operand, typeArguments, methodArguments) as MethodBase;
					stack.Push(function);
				}
				else if (opCode == OpCodes.Ldstr)
				{
					stack.Push(new Value("S" + method.Module.ResolveString(operand)));
				}
				else if (opCode.Value >= OpCodes.Ldc_I4_0.Value && opCode.Value <= OpCodes.Ldc_I4.Value)
				{
					Value constant = new Value(null);
					constant.Constant = (opCode == OpCodes.Ldc_I4_S || opCode == OpCodes.Ldc_I4) ? operand : (opCode.Value - OpCodes.Ldc_I4_0.Value);
					stack.Push(constant);
				}
				else if (opCode == OpCodes.Ldelem_Ref)
				{
					Value index = GuiPlaceholder.Pop(stack);
					Call call = new Call();
					call.Caller = method;
					call.Method = GuiPlaceholder.ArrayGetValue;
					call.Receiver = GuiPlaceholder.Pop(stack);
					call.Arguments = new Value[] { index };
					call.Result = (index.Constant >= 0 && call.Receiver.Key.StartsWith("F", StringComparison.Ordinal)) ? new Value("I" + call.Receiver.Key) : new Value(null);
					calls.Add(call);
					stack.Push(call.Result);
				}
				else if (opCode == OpCodes.Dup)
				{
					Value top = GuiPlaceholder.Pop(stack);
					stack.Push(top);
					stack.Push(top);
				}
				else if (opCode == OpCodes.Castclass || opCode == OpCodes.Isinst || opCode == OpCodes.Unbox_Any)
				{
					if (opCode == OpCodes.Isinst)
					{
						tested = GuiPlaceholder.Resolve(method, operand, typeArguments, methodArguments) as Type;
						if (tests != null && tested != null)
						{
							tests.Add(tested);
						}
					}

					Value cast = GuiPlaceholder.Pop(stack);
					if (opCode != OpCodes.Unbox_Any)
					{
						cast.Cast = GuiPlaceholder.Resolve(method, operand, typeArguments, methodArguments) as Type;
					}

					stack.Push(cast);
				}
				else if (opCode == OpCodes.Call || opCode == OpCodes.Callvirt || opCode == OpCodes.Newobj)
				{
					MethodBase called = GuiPlaceholder.Resolve(method, operand, typeArguments, methodArguments) as MethodBase;
					if (called == null)
					{
						return;
					}

					Call call = new Call();
					call.Caller = method;
					call.Method = called;
					call.Arguments = new Value[called.GetParameters().Length];
					for (int index = call.Arguments.Length - 1; index >= 0; index--)
					{
						call.Arguments[index] = GuiPlaceholder.Pop(stack);
					}

					call.Receiver = (called.IsStatic || opCode == OpCodes.Newobj) ? new Value(null) : GuiPlaceholder.GetNamed(GuiPlaceholder.Pop(stack), start, namedRegions);
					call.Result = GuiPlaceholder.GetResult(call);
					calls.Add(call);
					if (opCode == OpCodes.Newobj || (called is MethodInfo && ((MethodInfo)called).ReturnType != typeof(void)))
					{
						stack.Push(call.Result);
					}
				}
				else if (opCode == OpCodes.Calli)
				{
					return;
				}
				else if (opCode == OpCodes.Ldstr)
				{
					stack.Push(new Value("S" + method.Module.ResolveString(operand)));
				}
				else
				{
					int popped = GuiPlaceholder.CountPops(opCode.StackBehaviourPop);
					for (int index = 0; index < popped; index++)
					{
						GuiPlaceholder.Pop(stack);
					}

					int pushed = (opCode.StackBehaviourPush == StackBehaviour.Push0) ? 0 : ((opCode.StackBehaviourPush == StackBehaviour.Push1_push1) ? 2 : 1);
					for (int index = 0; index < pushed; index++)
					{
						stack.Push(new Value(null));
					}
				}

				offset = next;
			}
		}

		/// <summary>
		/// The value a call gives: a game object's or a component's transform or game object, or a component of
		/// its object that an accessor gets, is the value itself;
		/// a property read from a value is known by the property and the value; a table's child by the table; a
		/// delegate by its method.
		/// </summary>
		private static Value GetResult(Call call)
		{
			string name = call.Method.Name;
			if ((name == "get_transform" || name == "get_gameObject") && (call.Method.DeclaringType == typeof(Component) || call.Method.DeclaringType == typeof(GameObject)))
			{
				return call.Receiver;
			}

			if (call.Method is ConstructorInfo && typeof(Delegate).IsAssignableFrom(call.Method.DeclaringType) && call.Arguments.Length == 2)
			{
				return call.Arguments[1];
			}

			if (name == "Load" && call.Method.DeclaringType == typeof(Resources) && call.Arguments.Length > 0 && call.Arguments[0].Key.StartsWith("S", StringComparison.Ordinal))
			{
				// A prefab loaded by its path from Resources.
				return new Value("R" + call.Arguments[0].Key.Substring(1));
			}

			if (name == "GetChildren" && !call.Method.IsGenericMethod && call.Receiver.Key != null)
			{
				return new Value("C" + call.Receiver.Key);
			}

			if (name == "get_Item" && call.Receiver.Key != null && call.Receiver.Key.StartsWith("C", StringComparison.Ordinal))
			{
				return new Value("I" + call.Receiver.Key.Substring(1));
			}

			Value named = GuiPlaceholder.GetNameTest(call);
			if (named != null)
			{
				return named;
			}

			if (name.StartsWith("get_", StringComparison.Ordinal) && call.Arguments.Length == 0 && call.Receiver.Key != null)
			{
				// A component's accessor of a component of its object gives the same object.
				return (GuiPlaceholder.GetAccessedComponents(call).Count > 0) ? call.Receiver : new Value("P" + call.Method.MetadataToken + "/" + call.Receiver.Key);
			}

			return new Value(null);
		}

		/// <summary>
		/// An element's name ("N" and the element's key), and its test against a string ("?", the string, "/" and
		/// the element's key): null for any other call.
		/// </summary>
		private static Value GetNameTest(Call call)
		{
			string name = call.Method.Name;
			if (name == "get_name" && call.Method.DeclaringType == typeof(UnityEngine.Object))
			{
				return new Value("N" + call.Receiver.Key);
			}

			if ((name == "op_Equality" || name == "EndsWith") && call.Method.DeclaringType == typeof(string) && call.Arguments.Length > 0)
			{
				string element = ((name == "EndsWith") ? call.Receiver : call.Arguments[0]).Key;
				string text = call.Arguments[(name == "EndsWith") ? 0 : 1].Key;
				if (element.StartsWith("N", StringComparison.Ordinal) && text.StartsWith("S", StringComparison.Ordinal))
				{
					return new Value("?" + text.Substring(1) + "/" + element.Substring(1));
				}
			}

			return null;
		}

		/// <summary>
		/// Notes the code that a branch on a test of an element's name runs when the test holds: from the branch to
		/// its target if it branches when the test fails.
		/// </summary>
		private static void NoteNamedRegion(OpCode opCode, Value tested, int start, int end, List<KeyValuePair<int[], string>> namedRegions)
		{
			if ((opCode == OpCodes.Brfalse || opCode == OpCodes.Brfalse_S) && tested.Key.StartsWith("?", StringComparison.Ordinal))
			{
				namedRegions.Add(new KeyValuePair<int[], string>(new int[] { start, end }, tested.Key.Substring(1)));
			}
		}

		/// <summary>
		/// An element known by its name in the code at that offset (that runs when its name is the one tested) is
		/// its key, "/" and the name.
		/// </summary>
		private static Value GetNamed(Value value, int offset, List<KeyValuePair<int[], string>> namedRegions)
		{
			for (int index = namedRegions.Count - 1; index >= 0; index--)
			{
				string[] test = namedRegions[index].Value.Split(new char[] { '/' }, 2);
				if (offset >= namedRegions[index].Key[0] && offset < namedRegions[index].Key[1] && test[1] == value.Key)
				{
					return new Value(value.Key + "/" + test[0]);
				}
			}

			return value;
		}

		/// <summary>
		/// The rows of the tables that the code reads by index and does not fill itself: as many as the longest
		/// list that it reads with the same index holds items that its code adds; and the elements of the arrays
		/// that it reads at fixed indexes: one more than the highest index read.
		/// </summary>
		private static Dictionary<string, int> FindRows(List<Call> calls)
		{
			Dictionary<string, int> rows = new Dictionary<string, int>();
			HashSet<string> filled = new HashSet<string>();
			foreach (Call call in calls)
			{
				if (call.Method.Name == "ReserveChildren" || call.Method.Name == "InstanciateChild")
				{
					filled.Add(call.Receiver.Key);
				}

				if (call.Method == GuiPlaceholder.ArrayGetValue && call.Result.Key.StartsWith("I", StringComparison.Ordinal))
				{
					int known;
					rows.TryGetValue(call.Receiver.Key, out known);
					rows[call.Receiver.Key] = Math.Max(known, call.Arguments[0].Constant + 1);
				}
			}

			foreach (Call row in calls)
			{
				if (row.Method.Name != "get_Item" || !row.Receiver.Key.StartsWith("CF", StringComparison.Ordinal) || filled.Contains(row.Receiver.Key.Substring(1)) || !row.Arguments[0].Key.StartsWith("U", StringComparison.Ordinal))
				{
					continue;
				}

				foreach (Call item in calls)
				{
					if (item.Method.Name == "get_Item" && item.Arguments.Length == 1 && item.Arguments[0].Key == row.Arguments[0].Key && item.Receiver.Key != row.Receiver.Key)
					{
						int count = calls.FindAll((Call call) => call.Method.Name == "Add" && call.Receiver.Key == item.Receiver.Key).Count;
						int known;
						rows.TryGetValue(row.Receiver.Key.Substring(1), out known);
						rows[row.Receiver.Key.Substring(1)] = Math.Max(known, count);
					}
				}
			}

			return rows;
		}

		/// <summary>
		/// Gives a table that the code reads by index its rows: each with the components that the code asks of a
		/// row, and the children, named as the code tests their names, with those it asks of them.
		/// </summary>
		private void AddRows(Component table, Type type, string key, bool inTemplate)
		{
			int count;
			if (!GuiPlaceholder.RowsByType[type].TryGetValue(key, out count))
			{
				return;
			}

			for (int index = 0; index < count; index++)
			{
				Component row = this.CreateElement(table.transform, "Row" + index.ToString("D3"), typeof(AgeTransform), inTemplate);
				this.AddAskedComponents(row, type, "I" + key, inTemplate);
				foreach (string asked in GuiPlaceholder.ComponentsAskedByType[type].Keys)
				{
					if (asked.StartsWith("II" + key + "/", StringComparison.Ordinal))
					{
						Component child = this.CreateElement(row.transform, asked.Substring(key.Length + 3), typeof(AgeTransform), inTemplate);
						this.AddAskedComponents(child, type, asked, inTemplate);
					}
				}
			}
		}

		/// <summary>
		/// The key of a field's value (null for no field).
		/// </summary>
		private static string GetKey(FieldInfo field)
		{
			return (field != null) ? ("F" + field.Module.Name + ":" + field.MetadataToken) : null;
		}

		private static int CountPops(StackBehaviour behaviour)
		{
			if (behaviour == StackBehaviour.Pop0 || behaviour == StackBehaviour.Varpop)
			{
				return 0;
			}

			return behaviour.ToString().Split('_').Length;
		}

		private static Value Pop(Stack<Value> stack)
		{
			return (stack.Count > 0) ? stack.Pop() : new Value(null);
		}

		private static void SaveStack(Dictionary<int, Value[]> stacksByTarget, int target, Stack<Value> stack)
		{
			if (!stacksByTarget.ContainsKey(target))
			{
				Value[] values = stack.ToArray();
				Array.Reverse(values);
				stacksByTarget[target] = values;
			}
		}

		private static MemberInfo Resolve(MethodBase method, int token, Type[] typeArguments, Type[] methodArguments)
		{
			try
			{
				return method.Module.ResolveMember(token, typeArguments, methodArguments);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Answers Resources.Load for the path of a prefab that a panel loads and copies with the blank item that
		/// stands for it, and for the path of the art that the code loads by a fixed path with its blank asset; any
		/// other path is left to the engine's own (which finds no asset here).
		/// </summary>
		private sealed class PrefabResources : ResourcesAPI
		{
			protected override UnityEngine.Object Load(string path, Type systemTypeInstance)
			{
				UnityEngine.Object asset;
				if (path != null && GuiPlaceholder.AssetsByPath.TryGetValue(path, out asset) && asset != null && systemTypeInstance.IsInstanceOfType(asset))
				{
					return asset;
				}

				GameObject item;
				if (path != null && GuiPlaceholder.PrefabsByPath.TryGetValue(path, out item) && item != null)
				{
					if (systemTypeInstance.IsInstanceOfType(item))
					{
						return item;
					}

					if (typeof(Component).IsAssignableFrom(systemTypeInstance))
					{
						return item.GetComponent(systemTypeInstance);
					}
				}

				return base.Load(path, systemTypeInstance);
			}
		}

		/// <summary>
		/// A value on the evaluation stack: its key (null: a value of its own), the method of a delegate, the type
		/// tested before a field's value was taken, and the values a local holds on other paths.
		/// </summary>
		private sealed class Value
		{
			private static int count;

			public Value(string key)
			{
				this.Key = key ?? ("U" + (++Value.count));
				this.Alternatives = new List<Value>();
				this.Constant = -1;
			}

			public string Key { get; private set; }

			public MethodBase Method { get; set; }

			/// <summary>
			/// The type last tested before a field's value was taken.
			/// </summary>
			public Type Tested { get; set; }

			/// <summary>
			/// The type that the code casts the value to (isinst, castclass).
			/// </summary>
			public Type Cast { get; set; }

			/// <summary>
			/// The values that a local holds on other paths.
			/// </summary>
			public List<Value> Alternatives { get; private set; }

			/// <summary>
			/// The integer constant it is (-1: none).
			/// </summary>
			public int Constant { get; set; }
		}

		/// <summary>
		/// A call of the code: the method, the value it is called on, its arguments and what it gives.
		/// </summary>
		private sealed class Call
		{
			public MethodBase Method { get; set; }

			/// <summary>
			/// The method whose code makes the call.
			/// </summary>
			public MethodBase Caller { get; set; }

			public Value Receiver { get; set; }

			public Value[] Arguments { get; set; }

			public Value Result { get; set; }
		}
	}
}
