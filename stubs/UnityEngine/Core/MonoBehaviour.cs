// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's UnityEngine.MonoBehaviour, the
// base of scripts: the engine calls their messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable,
// OnDestroy, ...) found by name on their type, and runs their coroutines and Invoke calls (see Engine).
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		public bool useGUILayout { get; set; } = true;

		internal bool Started { get; set; }

		internal bool StartPending { get; set; }

		/// <summary>
		/// Every construction registers the script, including one made with the new keyword, and
		/// this happens without a warning; Unity warns when a MonoBehaviour is made with new.
		/// </summary>
		public MonoBehaviour()
		{
			Engine.Register(this);
		}

		public static void print(object message)
		{
			Debug.Log(message);
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Engine.StartCoroutine(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return this.StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo method = Engine.FindMethod(this.GetType(), methodName, value == null ? -1 : 1);
			if (method == null && value == null)
			{
				method = Engine.FindMethod(this.GetType(), methodName, 1);
			}

			if (method == null || !typeof(IEnumerator).IsAssignableFrom(method.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!", this);
				return null;
			}

			object[] arguments = method.GetParameters().Length == 0 ? null : new object[] { value };
			IEnumerator routine = (IEnumerator)method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, arguments, null);
			return Engine.StartCoroutine(this, routine, methodName);
		}

		public void StopCoroutine(IEnumerator routine)
		{
			Engine.StopCoroutines(this, coroutine => ReferenceEquals(coroutine.Routine, routine));
		}

		public void StopCoroutine(Coroutine routine)
		{
			Engine.StopCoroutine(routine);
		}

		public void StopCoroutine(string methodName)
		{
			Engine.StopCoroutines(this, coroutine => coroutine.MethodName == methodName);
		}

		public void StopAllCoroutines()
		{
			Engine.StopCoroutines(this);
		}

		public void Invoke(string methodName, float time)
		{
			Engine.Invoke(this, methodName, time, 0f);
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			Engine.Invoke(this, methodName, time, Math.Max(repeatRate, 0.00001f));
		}

		public void CancelInvoke()
		{
			Engine.CancelInvokes(this, null);
		}

		public void CancelInvoke(string methodName)
		{
			Engine.CancelInvokes(this, methodName);
		}

		public bool IsInvoking()
		{
			return Engine.IsInvoking(this, null);
		}

		public bool IsInvoking(string methodName)
		{
			return Engine.IsInvoking(this, methodName);
		}
	}
}
