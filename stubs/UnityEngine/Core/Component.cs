// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's UnityEngine.Component, the base
// of everything attached to a GameObject.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		private GameObject owner;

		public Component()
		{
			// The owner comes from Engine.ConstructingGameObject on this thread, so a component
			// made with new takes whatever game object is being built at that moment, or null;
			// Unity instead warns when a MonoBehaviour is made with new.
			this.owner = Engine.ConstructingGameObject;
		}

		public GameObject gameObject
		{
			get { return this.owner; }
		}

		public Transform transform
		{
			get { return this.owner.transform; }
		}

		public string tag
		{
			get { return this.owner.tag; }
			set { this.owner.tag = value; }
		}

		internal bool Awoken { get; set; }

		internal void Attach(GameObject gameObject)
		{
			this.owner = gameObject;
		}

		internal override string GetName()
		{
			return (object)this.owner != null ? this.owner.name : base.GetName();
		}

		internal override void SetName(string value)
		{
			if ((object)this.owner != null)
			{
				this.owner.name = value;
			}
			else
			{
				base.SetName(value);
			}
		}

		public bool CompareTag(string tag)
		{
			return this.owner.CompareTag(tag);
		}

		public Component GetComponent(Type type) { return this.owner.GetComponent(type); }
		public T GetComponent<T>() { return this.owner.GetComponent<T>(); }
		public Component GetComponent(string type) { return this.owner.GetComponent(type); }
		public Component[] GetComponents(Type type) { return this.owner.GetComponents(type); }
		public T[] GetComponents<T>() { return this.owner.GetComponents<T>(); }
		public void GetComponents<T>(List<T> results) { this.owner.GetComponents<T>(results); }
		public Component GetComponentInChildren(Type type) { return this.owner.GetComponentInChildren(type); }
		public Component GetComponentInChildren(Type type, bool includeInactive) { return this.owner.GetComponentInChildren(type, includeInactive); }
		public T GetComponentInChildren<T>() { return this.owner.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return this.owner.GetComponentInChildren<T>(includeInactive); }
		public Component[] GetComponentsInChildren(Type type) { return this.owner.GetComponentsInChildren(type); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return this.owner.GetComponentsInChildren(type, includeInactive); }
		public T[] GetComponentsInChildren<T>() { return this.owner.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return this.owner.GetComponentsInChildren<T>(includeInactive); }
		public void GetComponentsInChildren<T>(List<T> results) { this.owner.GetComponentsInChildren<T>(results); }
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) { this.owner.GetComponentsInChildren<T>(includeInactive, result); }
		public Component GetComponentInParent(Type type) { return this.owner.GetComponentInParent(type); }
		public T GetComponentInParent<T>() { return this.owner.GetComponentInParent<T>(); }
		public Component[] GetComponentsInParent(Type type) { return this.owner.GetComponentsInParent(type); }
		public Component[] GetComponentsInParent(Type type, bool includeInactive) { return this.owner.GetComponentsInParent(type, includeInactive); }
		public T[] GetComponentsInParent<T>() { return this.owner.GetComponentsInParent<T>(); }
		public T[] GetComponentsInParent<T>(bool includeInactive) { return this.owner.GetComponentsInParent<T>(includeInactive); }

		public void SendMessage(string methodName) { this.owner.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { this.owner.SendMessage(methodName, value); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { this.owner.SendMessage(methodName, value, options); }
		public void SendMessage(string methodName, SendMessageOptions options) { this.owner.SendMessage(methodName, options); }
		public void SendMessageUpwards(string methodName) { this.owner.SendMessageUpwards(methodName); }
		public void SendMessageUpwards(string methodName, object value) { this.owner.SendMessageUpwards(methodName, value); }
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { this.owner.SendMessageUpwards(methodName, value, options); }
		public void BroadcastMessage(string methodName) { this.owner.BroadcastMessage(methodName); }
		public void BroadcastMessage(string methodName, object parameter) { this.owner.BroadcastMessage(methodName, parameter); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { this.owner.BroadcastMessage(methodName, parameter, options); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { this.owner.BroadcastMessage(methodName, options); }

		internal override Object CloneObject(Transform parent, bool worldPositionStays)
		{
			GameObject clone = (GameObject)this.owner.CloneObject(parent, worldPositionStays);
			int index = this.owner.ComponentList.IndexOf(this);
			return clone.ComponentList[index];
		}

		internal override void DestroyNow()
		{
			if (this is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.", this);
				return;
			}

			Engine.DestroyComponent(this, this.owner.activeInHierarchy);
		}
	}
}
