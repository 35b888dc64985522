// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's UnityEngine.GameObject, kept
// in memory: its components (a Transform first), its activity, tag and layer, and the messages sent to it.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		private readonly List<Component> components = new List<Component>();
		private readonly Transform transformComponent;
		private bool isActiveSelf = true;
		private string tagName = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			this.transformComponent = (Transform)this.CreateComponent(typeof(Transform));
			this.transformComponent.Awoken = true;
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type type in components)
			{
				this.AddComponent(type);
			}
		}

		public Transform transform
		{
			get { return this.transformComponent; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		/// <summary>
		/// Any int is stored here, while Unity logs an error when a layer outside 0 to 31 is set.
		/// </summary>
		public int layer { get; set; }

		public bool isStatic { get; set; }

		public string tag
		{
			get { return this.tagName; }
			// Any string is accepted here, and null or empty becomes "Untagged", while Unity
			// throws a UnityException when the tag is not defined in its tag list.
			set { this.tagName = string.IsNullOrEmpty(value) ? "Untagged" : value; }
		}

		public bool activeSelf
		{
			get { return this.isActiveSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (this.IsDestroyed || !this.isActiveSelf)
				{
					return false;
				}

				Transform parent = this.transformComponent.parent;
				return (object)parent == null || parent.gameObject.activeInHierarchy;
			}
		}

		[Obsolete("GameObject.active is obsolete. Use GameObject.SetActive(), GameObject.activeSelf or GameObject.activeInHierarchy.")]
		public bool active
		{
			get { return this.activeInHierarchy; }
			set { this.SetActive(value); }
		}

		internal List<Component> ComponentList
		{
			get { return this.components; }
		}

		public void SetActive(bool value)
		{
			if (this.isActiveSelf == value || this.IsDestroyed)
			{
				return;
			}

			Engine.ChangeActivation(this, () => this.isActiveSelf = value);
		}

		[Obsolete("gameObject.SetActiveRecursively() is obsolete. Use GameObject.SetActive(), which is now inherited by children.")]
		public void SetActiveRecursively(bool state)
		{
			foreach (Transform child in this.transformComponent.Children.ToArray())
			{
				child.gameObject.SetActiveRecursively(state);
			}

			this.SetActive(state);
		}

		public bool CompareTag(string tag)
		{
			// This is a plain string comparison, so an undefined tag just gives false here, while
			// Unity logs an error for a tag it does not define.
			return this.tagName == tag;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)this.AddComponent(typeof(T));
		}

		/// <summary>Adds the component (and those it requires first); Awake and OnEnable run now if the game object is active.</summary>
		public Component AddComponent(Type componentType)
		{
			if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
			{
				Debug.LogError("AddComponent asking for invalid type '" + componentType + "'", this);
				return null;
			}

			if (componentType == typeof(Transform))
			{
				Debug.LogError("Can't add component 'Transform' to " + this.name + " because such a component is already added to the game object!", this);
				return null;
			}

			foreach (RequireComponent requirement in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type required in new Type[] { requirement.m_Type0, requirement.m_Type1, requirement.m_Type2 })
				{
					if (required != null && this.GetComponent(required) == null && required != typeof(Transform))
					{
						this.AddComponent(required);
					}
				}
			}

			Component component = this.CreateComponent(componentType);
			if (this.activeInHierarchy)
			{
				Engine.Activate(component);
			}

			return component;
		}

		internal Component CreateComponent(Type componentType)
		{
			GameObject previous = Engine.ConstructingGameObject;
			Engine.ConstructingGameObject = this;
			Component component;
			try
			{
				component = (Component)Activator.CreateInstance(componentType, true);
			}
			catch (TargetInvocationException exception)
			{
				throw exception.InnerException;
			}
			finally
			{
				Engine.ConstructingGameObject = previous;
			}

			component.Attach(this);
			this.components.Add(component);
			return component;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component component in this.components)
			{
				if (type.IsInstanceOfType(component) && !component.IsDestroyed)
				{
					return component;
				}
			}

			return null;
		}

		public T GetComponent<T>()
		{
			object component = this.GetComponent(typeof(T));
			return component == null ? default(T) : (T)component;
		}

		/// <summary>The component whose type has the name (without or with its namespace).</summary>
		public Component GetComponent(string type)
		{
			foreach (Component component in this.components)
			{
				Type componentType = component.GetType();
				if (!component.IsDestroyed && (componentType.Name == type || componentType.FullName == type))
				{
					return component;
				}
			}

			return null;
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> result = new List<Component>();
			this.CollectComponents(type, result);
			return result.ToArray();
		}

		public T[] GetComponents<T>()
		{
			List<T> result = new List<T>();
			this.GetComponents<T>(result);
			return result.ToArray();
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			foreach (Component component in this.components)
			{
				if (component is T && !component.IsDestroyed)
				{
					results.Add((T)(object)component);
				}
			}
		}

		public Component GetComponentInChildren(Type type)
		{
			return this.GetComponentInChildren(type, false);
		}

		/// <summary>The first component of the type on this game object or its children, depth first.</summary>
		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			if (!includeInactive && !this.activeInHierarchy)
			{
				return null;
			}

			Component component = this.GetComponent(type);
			if ((object)component != null)
			{
				return component;
			}

			foreach (Transform child in this.transformComponent.Children)
			{
				component = child.gameObject.GetComponentInChildren(type, includeInactive);
				if ((object)component != null)
				{
					return component;
				}
			}

			return null;
		}

		public T GetComponentInChildren<T>()
		{
			return this.GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			object component = this.GetComponentInChildren(typeof(T), includeInactive);
			return component == null ? default(T) : (T)component;
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			return this.GetComponentsInChildren(type, false);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> result = new List<Component>();
			this.CollectComponentsInChildren(type, includeInactive, result);
			return result.ToArray();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return this.GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> result = new List<T>();
			this.GetComponentsInChildren<T>(includeInactive, result);
			return result.ToArray();
		}

		public void GetComponentsInChildren<T>(List<T> results)
		{
			this.GetComponentsInChildren<T>(false, results);
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			List<Component> found = new List<Component>();
			this.CollectComponentsInChildren(typeof(T), includeInactive, found);
			results.Clear();
			foreach (Component component in found)
			{
				results.Add((T)(object)component);
			}
		}

		public Component GetComponentInParent(Type type)
		{
			for (Transform current = this.transformComponent; (object)current != null; current = current.parent)
			{
				if (!current.gameObject.activeInHierarchy)
				{
					continue;
				}

				Component component = current.gameObject.GetComponent(type);
				if ((object)component != null)
				{
					return component;
				}
			}

			return null;
		}

		public T GetComponentInParent<T>()
		{
			object component = this.GetComponentInParent(typeof(T));
			return component == null ? default(T) : (T)component;
		}

		public Component[] GetComponentsInParent(Type type)
		{
			return this.GetComponentsInParent(type, false);
		}

		public Component[] GetComponentsInParent(Type type, bool includeInactive)
		{
			List<Component> result = new List<Component>();
			for (Transform current = this.transformComponent; (object)current != null; current = current.parent)
			{
				if (includeInactive || current.gameObject.activeInHierarchy)
				{
					current.gameObject.CollectComponents(type, result);
				}
			}

			return result.ToArray();
		}

		public T[] GetComponentsInParent<T>()
		{
			return this.GetComponentsInParent<T>(false);
		}

		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			Component[] found = this.GetComponentsInParent(typeof(T), includeInactive);
			T[] result = new T[found.Length];
			for (int index = 0; index < found.Length; index++)
			{
				result[index] = (T)(object)found[index];
			}

			return result;
		}

		public void SendMessage(string methodName)
		{
			this.SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			this.SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			this.SendMessage(methodName, null, options);
		}

		/// <summary>Calls the method of that name on every script of this game object (none if it is inactive).</summary>
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!this.Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!", this);
			}
		}

		public void SendMessageUpwards(string methodName)
		{
			this.SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessageUpwards(string methodName, object value)
		{
			this.SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			for (Transform current = this.transformComponent; (object)current != null && !current.IsDestroyed; current = current.parent)
			{
				received |= current.gameObject.Deliver(methodName, value);
			}

			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!", this);
			}
		}

		public void BroadcastMessage(string methodName)
		{
			this.BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, object parameter)
		{
			this.BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			this.BroadcastMessage(methodName, null, options);
		}

		/// <summary>Calls the method of that name on every script of this game object and of its children.</summary>
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			List<GameObject> hierarchy = new List<GameObject>();
			Engine.CollectHierarchy(this, hierarchy);
			bool received = false;
			foreach (GameObject gameObject in hierarchy)
			{
				received |= gameObject.Deliver(methodName, parameter);
			}

			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!", this);
			}
		}

		public static GameObject Find(string name)
		{
			foreach (Object candidate in FindAll(typeof(GameObject)))
			{
				GameObject gameObject = (GameObject)candidate;
				if (!gameObject.activeInHierarchy)
				{
					continue;
				}

				if (name.IndexOf('/') < 0)
				{
					if (gameObject.name == name)
					{
						return gameObject;
					}

					continue;
				}

				string path = name.TrimStart('/');
				bool rooted = name.StartsWith("/", StringComparison.Ordinal);
				if (rooted && (object)gameObject.transform.parent != null)
				{
					continue;
				}

				int separator = path.IndexOf('/');
				if (gameObject.name == path.Substring(0, separator))
				{
					Transform found = gameObject.transform.Find(path.Substring(separator + 1));
					if ((object)found != null && found.gameObject.activeInHierarchy)
					{
						return found.gameObject;
					}
				}
			}

			return null;
		}

		public static GameObject FindWithTag(string tag)
		{
			return FindGameObjectWithTag(tag);
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			GameObject[] found = FindGameObjectsWithTag(tag);
			return found.Length > 0 ? found[0] : null;
		}

		/// <summary>
		/// An undefined tag just gives an empty array here, while Unity throws a UnityException for
		/// it.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> result = new List<GameObject>();
			foreach (Object candidate in FindAll(typeof(GameObject)))
			{
				GameObject gameObject = (GameObject)candidate;
				if (gameObject.activeInHierarchy && gameObject.tagName == tag)
				{
					result.Add(gameObject);
				}
			}

			return result.ToArray();
		}

		internal override Object CloneObject(Transform parent, bool worldPositionStays)
		{
			Dictionary<Object, Object> clones = new Dictionary<Object, Object>();
			GameObject clone = this.CloneHierarchy(clones);
			clone.name = this.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in clones)
			{
				Component component = pair.Value as Component;
				if ((object)component != null)
				{
					ComponentCopier.Copy((Component)pair.Key, component, clones);
				}
			}

			clone.isActiveSelf = false;
			if ((object)parent != null)
			{
				clone.transform.SetParent(parent, worldPositionStays);
			}

			clone.SetActive(this.isActiveSelf);
			return clone;
		}

		private GameObject CloneHierarchy(Dictionary<Object, Object> clones)
		{
			GameObject clone = new GameObject(this.name);
			clones[this] = clone;
			clone.layer = this.layer;
			clone.tagName = this.tagName;
			clone.isStatic = this.isStatic;
			clone.isActiveSelf = this.isActiveSelf;
			clone.hideFlags = this.hideFlags;
			clones[this.transformComponent] = clone.transformComponent;
			foreach (Component component in this.components)
			{
				if (component is Transform || component.IsDestroyed)
				{
					continue;
				}

				clones[component] = clone.CreateComponent(component.GetType());
			}

			foreach (Transform child in this.transformComponent.Children)
			{
				GameObject childClone = child.gameObject.CloneHierarchy(clones);
				childClone.transformComponent.AttachTo(clone.transformComponent);
			}

			return clone;
		}

		internal override void DestroyNow()
		{
			Engine.DestroyGameObject(this);
		}

		private bool Deliver(string methodName, object value)
		{
			if (!this.activeInHierarchy)
			{
				return false;
			}

			bool received = false;
			foreach (Component component in this.components.ToArray())
			{
				MonoBehaviour behaviour = component as MonoBehaviour;
				if ((object)behaviour == null || behaviour.IsDestroyed)
				{
					continue;
				}

				MethodInfo method = Engine.FindMethod(behaviour.GetType(), methodName, 1);
				object[] arguments = new object[] { value };
				if (method == null || (value != null && !method.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
				{
					method = Engine.FindMethod(behaviour.GetType(), methodName, -1);
					arguments = null;
				}

				if (method == null)
				{
					continue;
				}

				received = true;
				Engine.Call(method, behaviour, arguments);
			}

			return received;
		}

		private void CollectComponents(Type type, List<Component> result)
		{
			foreach (Component component in this.components)
			{
				if (type.IsInstanceOfType(component) && !component.IsDestroyed)
				{
					result.Add(component);
				}
			}
		}

		private void CollectComponentsInChildren(Type type, bool includeInactive, List<Component> result)
		{
			if (!includeInactive && !this.activeInHierarchy)
			{
				return;
			}

			this.CollectComponents(type, result);
			foreach (Transform child in this.transformComponent.Children)
			{
				child.gameObject.CollectComponentsInChildren(type, includeInactive, result);
			}
		}
	}
}
