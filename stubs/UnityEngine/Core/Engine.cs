// Part of the engine stand-in (stubs/UnityEngine): the engine's own inner workings that its public types share
// (not a type of the engine's API): the live behaviours, the messages found by reflection, the coroutines, the
// pending Invoke calls and destructions, and the order in which one frame runs them (see PlayerLoop).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Engine
	{
		private const BindingFlags MessageFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		private static readonly object Sync = new object();
		private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		private static readonly List<MonoBehaviour> pendingStarts = new List<MonoBehaviour>();
		private static readonly List<Coroutine> coroutines = new List<Coroutine>();
		private static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
		private static readonly List<PendingDestroy> destroys = new List<PendingDestroy>();
		private static readonly Dictionary<string, MethodInfo> messageCache = new Dictionary<string, MethodInfo>();

		/// <summary>The game object whose component is being constructed (so that a component knows it from its constructor on).</summary>
		[ThreadStatic]
		internal static GameObject ConstructingGameObject;

		internal static bool QuitRequested;
		private static bool quitDone;
		private static float fixedTimeAccumulated;

		internal static void Register(MonoBehaviour behaviour)
		{
			lock (Sync)
			{
				behaviours.Add(behaviour);
			}
		}

		/// <summary>Finds the message method on the behaviour's type: the most derived declaration, public or not, with no parameter.</summary>
		internal static MethodInfo FindMessage(Type type, string name)
		{
			return FindMethod(type, name, -1);
		}

		/// <summary>Finds a method by name on the type or its bases (below the engine's own classes); parameterCount -1 means none.</summary>
		internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
		{
			string key = type.AssemblyQualifiedName + ":" + name + ":" + parameterCount;
			MethodInfo result;
			lock (messageCache)
			{
				if (messageCache.TryGetValue(key, out result))
				{
					return result;
				}
			}

			for (Type current = type; current != null && current != typeof(MonoBehaviour) && current != typeof(object); current = current.BaseType)
			{
				foreach (MethodInfo method in current.GetMethods(MessageFlags))
				{
					if (method.Name != name || method.IsGenericMethodDefinition)
					{
						continue;
					}

					int count = method.GetParameters().Length;
					if ((parameterCount < 0 && count == 0) || count == parameterCount)
					{
						result = method;
						break;
					}
				}

				if (result != null)
				{
					break;
				}
			}

			lock (messageCache)
			{
				messageCache[key] = result;
			}

			return result;
		}

		/// <summary>Calls the message on the behaviour if its type has one; an exception is logged, as the engine does.</summary>
		internal static object SendMessageTo(Object target, string name)
		{
			MethodInfo method = FindMessage(target.GetType(), name);
			if (method == null)
			{
				return null;
			}

			return Call(method, target, null);
		}

		internal static object Call(MethodInfo method, object target, object[] arguments)
		{
			try
			{
				return method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, arguments, null);
			}
			catch (Exception exception)
			{
				Debug.LogException(exception, target as Object);
				return null;
			}
		}

		/// <summary>Runs the behaviour's Awake, then OnEnable if it is enabled (its game object is active).</summary>
		internal static void Activate(Component component)
		{
			MonoBehaviour behaviour = component as MonoBehaviour;
			if (!component.Awoken)
			{
				component.Awoken = true;
				if ((object)behaviour != null)
				{
					SendMessageTo(behaviour, "Awake");
				}
			}

			if (Object.IsNull(component))
			{
				return;
			}

			Behaviour asBehaviour = component as Behaviour;
			if ((object)asBehaviour != null && asBehaviour.enabled)
			{
				Enable(asBehaviour);
			}
		}

		internal static void Enable(Behaviour behaviour)
		{
			MonoBehaviour monoBehaviour = behaviour as MonoBehaviour;
			if ((object)monoBehaviour == null)
			{
				return;
			}

			lock (Sync)
			{
				if (!monoBehaviour.Started && !monoBehaviour.StartPending)
				{
					monoBehaviour.StartPending = true;
					pendingStarts.Add(monoBehaviour);
				}
			}

			SendMessageTo(monoBehaviour, "OnEnable");
		}

		internal static void Disable(Behaviour behaviour)
		{
			MonoBehaviour monoBehaviour = behaviour as MonoBehaviour;
			if ((object)monoBehaviour != null)
			{
				SendMessageTo(monoBehaviour, "OnDisable");
			}
		}

		/// <summary>Runs the change, then OnEnable/OnDisable (and Awake) for each component of the hierarchy whose activity it changed.</summary>
		internal static void ChangeActivation(GameObject root, Action change)
		{
			List<GameObject> before = new List<GameObject>();
			List<bool> wasActive = new List<bool>();
			CollectHierarchy(root, before);
			foreach (GameObject gameObject in before)
			{
				wasActive.Add(gameObject.activeInHierarchy);
			}

			change();

			for (int index = 0; index < before.Count; index++)
			{
				GameObject gameObject = before[index];
				if (Object.IsNull(gameObject))
				{
					continue;
				}

				bool isActive = gameObject.activeInHierarchy;
				if (isActive == wasActive[index])
				{
					continue;
				}

				foreach (Component component in gameObject.ComponentList.ToArray())
				{
					if (Object.IsNull(component) || gameObject.activeInHierarchy != isActive)
					{
						continue;
					}

					if (isActive)
					{
						Activate(component);
					}
					else
					{
						Behaviour behaviour = component as Behaviour;
						if ((object)behaviour != null && behaviour.enabled && component.Awoken)
						{
							Disable(behaviour);
						}

						MonoBehaviour monoBehaviour = component as MonoBehaviour;
						if ((object)monoBehaviour != null)
						{
							StopCoroutines(monoBehaviour);
						}
					}
				}
			}
		}

		internal static void CollectHierarchy(GameObject root, List<GameObject> result)
		{
			result.Add(root);
			foreach (Transform child in root.transform.Children.ToArray())
			{
				CollectHierarchy(child.gameObject, result);
			}
		}

		internal static void ScheduleDestroy(Object target, float delay)
		{
			lock (Sync)
			{
				destroys.Add(new PendingDestroy(target, Time.time + Math.Max(0f, delay)));
			}
		}

		/// <summary>Destroys a game object now: OnDisable and OnDestroy of its components, then its children's, then detaches it.</summary>
		internal static void DestroyGameObject(GameObject gameObject)
		{
			if (gameObject.IsDestroyed)
			{
				return;
			}

			// The object's own components go first, then its children's: a component's OnDestroy still finds its
			// children, as in the engine.
			bool wasActive = gameObject.activeInHierarchy;
			List<Component> components = gameObject.ComponentList;
			for (int index = components.Count - 1; index >= 0; index--)
			{
				if (!(components[index] is Transform))
				{
					DestroyComponent(components[index], wasActive);
				}
			}

			foreach (Transform child in gameObject.transform.Children.ToArray())
			{
				if (!Object.IsNull(child))
				{
					DestroyGameObject(child.gameObject);
				}
			}

			Transform transform = gameObject.transform;
			if (!Object.IsNull(transform.parent))
			{
				transform.parent.Children.Remove(transform);
			}

			transform.MarkDestroyed();
			gameObject.MarkDestroyed();
		}

		internal static void DestroyComponent(Component component, bool gameObjectActive)
		{
			if (component.IsDestroyed)
			{
				return;
			}

			MonoBehaviour behaviour = component as MonoBehaviour;
			if ((object)behaviour != null)
			{
				if (gameObjectActive && behaviour.enabled && behaviour.Awoken)
				{
					Disable(behaviour);
				}

				StopCoroutines(behaviour);
				CancelInvokes(behaviour, null);
				if (behaviour.Awoken)
				{
					SendMessageTo(behaviour, "OnDestroy");
				}
			}

			component.gameObject.ComponentList.Remove(component);
			component.MarkDestroyed();
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null)
			{
				throw new NullReferenceException("routine is null");
			}

			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!", owner);
				return null;
			}

			Coroutine coroutine = new Coroutine(owner, routine, methodName);
			lock (Sync)
			{
				coroutines.Add(coroutine);
			}

			Step(coroutine);
			return coroutine;
		}

		internal static void StopCoroutine(Coroutine coroutine)
		{
			if (coroutine == null || coroutine.Done)
			{
				return;
			}

			coroutine.Done = true;
			coroutine.Stopped = true;
			lock (Sync)
			{
				coroutines.Remove(coroutine);
			}
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match = null)
		{
			foreach (Coroutine coroutine in Snapshot(coroutines))
			{
				if (ReferenceEquals(coroutine.Owner, owner) && (match == null || match(coroutine)))
				{
					StopCoroutine(coroutine);
				}
			}
		}

		/// <summary>Runs the coroutine until it yields something to wait for, or ends.</summary>
		private static void Step(Coroutine coroutine)
		{
			while (!coroutine.Done)
			{
				if (Object.IsNull(coroutine.Owner) || !coroutine.Owner.gameObject.activeInHierarchy)
				{
					StopCoroutine(coroutine);
					return;
				}

				IEnumerator top = coroutine.Stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception exception)
				{
					Debug.LogException(exception, coroutine.Owner);
					Finish(coroutine);
					return;
				}

				if (coroutine.Done)
				{
					return;
				}

				if (!moved)
				{
					coroutine.Stack.Pop();
					if (coroutine.Stack.Count == 0)
					{
						Finish(coroutine);
						return;
					}

					continue;
				}

				object current = top.Current;
				coroutine.YieldFrame = Time.frameCount;
				coroutine.Wait = WaitKind.NextFrame;
				if (current == null)
				{
					return;
				}

				WaitForSeconds waitForSeconds = current as WaitForSeconds;
				if (waitForSeconds != null)
				{
					coroutine.Wait = WaitKind.Time;
					coroutine.ResumeTime = Time.time + waitForSeconds.Seconds;
					return;
				}

				WaitForSecondsRealtime waitForSecondsRealtime = current as WaitForSecondsRealtime;
				if (waitForSecondsRealtime != null)
				{
					coroutine.Wait = WaitKind.RealTime;
					coroutine.ResumeTime = Time.realtimeSinceStartup + waitForSecondsRealtime.waitTime;
					return;
				}

				if (current is WaitForEndOfFrame)
				{
					coroutine.Wait = WaitKind.EndOfFrame;
					return;
				}

				Coroutine other = current as Coroutine;
				if (other != null)
				{
					if (other.Done)
					{
						continue;
					}

					coroutine.Wait = WaitKind.Coroutine;
					other.Waiters.Add(coroutine);
					return;
				}

				IEnumerator nested = current as IEnumerator;
				if (nested != null)
				{
					coroutine.Stack.Push(nested);
					continue;
				}

				return;
			}
		}

		private static void Finish(Coroutine coroutine)
		{
			coroutine.Done = true;
			lock (Sync)
			{
				coroutines.Remove(coroutine);
			}

			foreach (Coroutine waiter in coroutine.Waiters.ToArray())
			{
				if (!waiter.Done && waiter.Wait == WaitKind.Coroutine)
				{
					Step(waiter);
				}
			}

			coroutine.Waiters.Clear();
		}

		private static void ResumeCoroutines(bool endOfFrame)
		{
			int frame = Time.frameCount;
			foreach (Coroutine coroutine in Snapshot(coroutines))
			{
				if (coroutine.Done)
				{
					continue;
				}

				bool resume;
				switch (coroutine.Wait)
				{
				case WaitKind.EndOfFrame:
					resume = endOfFrame && coroutine.YieldFrame <= frame;
					break;
				case WaitKind.NextFrame:
					resume = !endOfFrame && coroutine.YieldFrame < frame;
					break;
				case WaitKind.Time:
					resume = !endOfFrame && coroutine.YieldFrame < frame && Time.time >= coroutine.ResumeTime;
					break;
				case WaitKind.RealTime:
					resume = !endOfFrame && coroutine.YieldFrame < frame && Time.realtimeSinceStartup >= coroutine.ResumeTime;
					break;
				default:
					resume = false;
					break;
				}

				if (resume)
				{
					Step(coroutine);
				}
			}
		}

		internal static bool HasCoroutines(MonoBehaviour owner)
		{
			lock (Sync)
			{
				return coroutines.Exists(coroutine => ReferenceEquals(coroutine.Owner, owner));
			}
		}

		internal static void Invoke(MonoBehaviour owner, string methodName, float time, float repeatRate)
		{
			lock (Sync)
			{
				invokes.Add(new PendingInvoke(owner, methodName, Time.time + Math.Max(0f, time), repeatRate));
			}
		}

		internal static void CancelInvokes(MonoBehaviour owner, string methodName)
		{
			lock (Sync)
			{
				invokes.RemoveAll(invoke => ReferenceEquals(invoke.Owner, owner) && (methodName == null || invoke.MethodName == methodName));
			}
		}

		internal static bool IsInvoking(MonoBehaviour owner, string methodName)
		{
			lock (Sync)
			{
				return invokes.Exists(invoke => ReferenceEquals(invoke.Owner, owner) && (methodName == null || invoke.MethodName == methodName));
			}
		}

		private static void RunInvokes()
		{
			foreach (PendingInvoke invoke in Snapshot(invokes))
			{
				lock (Sync)
				{
					if (Object.IsNull(invoke.Owner))
					{
						invokes.Remove(invoke);
						continue;
					}

					if (Time.time < invoke.Time || !invokes.Contains(invoke))
					{
						continue;
					}

					if (invoke.RepeatRate > 0f)
					{
						invoke.Time += invoke.RepeatRate;
					}
					else
					{
						invokes.Remove(invoke);
					}
				}

				MethodInfo method = FindMessage(invoke.Owner.GetType(), invoke.MethodName);
				if (method == null)
				{
					Debug.LogError("Trying to Invoke method: " + invoke.Owner.GetType().Name + "." + invoke.MethodName + " couldn't be called.", invoke.Owner);
					continue;
				}

				Call(method, invoke.Owner, null);
			}
		}

		private static void RunStarts()
		{
			while (true)
			{
				MonoBehaviour[] starting;
				lock (Sync)
				{
					starting = pendingStarts.ToArray();
					pendingStarts.Clear();
				}

				if (starting.Length == 0)
				{
					break;
				}

				foreach (MonoBehaviour behaviour in starting)
				{
					behaviour.StartPending = false;
					if (Object.IsNull(behaviour) || behaviour.Started)
					{
						continue;
					}

					if (!behaviour.isActiveAndEnabled)
					{
						// Start waits for the behaviour to be enabled again (Enable queues it once more).
						continue;
					}

					behaviour.Started = true;
					MethodInfo start = FindMessage(behaviour.GetType(), "Start");
					if (start == null)
					{
						continue;
					}

					object result = Call(start, behaviour, null);
					IEnumerator routine = result as IEnumerator;
					if (routine != null && !Object.IsNull(behaviour))
					{
						StartCoroutine(behaviour, routine, null);
					}
				}

				ProcessDestroys();
			}
		}

		private static void RunMessage(string name)
		{
			MonoBehaviour[] running = Snapshot(behaviours);
			foreach (MonoBehaviour behaviour in running)
			{
				if (Object.IsNull(behaviour) || !behaviour.Started || !behaviour.isActiveAndEnabled)
				{
					continue;
				}

				SendMessageTo(behaviour, name);
			}

			lock (Sync)
			{
				behaviours.RemoveAll(behaviour => behaviour.IsDestroyed);
			}
		}

		internal static void ProcessDestroys()
		{
			float now = Time.time;
			foreach (PendingDestroy pending in Snapshot(destroys))
			{
				if (pending.Time > now)
				{
					continue;
				}

				lock (Sync)
				{
					destroys.Remove(pending);
				}

				if (!Object.IsNull(pending.Target))
				{
					pending.Target.DestroyNow();
				}
			}
		}

		/// <summary>One frame, in the engine's order.</summary>
		internal static void RunFrame()
		{
			Time.BeginFrame();
			RunStarts();

			float fixedDeltaTime = Time.fixedDeltaTime;
			fixedTimeAccumulated += Time.deltaTime;
			while (fixedDeltaTime > 0f && fixedTimeAccumulated >= fixedDeltaTime)
			{
				fixedTimeAccumulated -= fixedDeltaTime;
				Time.AdvanceFixedTime();
				Time.inFixedTimeStep = true;
				// Each fixed step sends only FixedUpdate: no physics step, collision or trigger
				// message, or resumption of WaitForFixedUpdate coroutines follows it, as it does
				// in Unity's fixed update.
				RunMessage("FixedUpdate");
				Time.inFixedTimeStep = false;
			}

			RunMessage("Update");
			RunInvokes();
			ResumeCoroutines(false);
			ProcessDestroys();
			RunMessage("LateUpdate");
			ProcessDestroys();
			// No rendering or OnGUI happens between LateUpdate and these end-of-frame resumptions,
			// whereas Unity renders the frame and calls OnGUI before resuming WaitForEndOfFrame.
			ResumeCoroutines(true);
			ProcessDestroys();
			Time.EndFrame();
			Input.EndFrame();

			if (QuitRequested && !quitDone)
			{
				quitDone = true;
				Quit();
			}
		}

		/// <summary>The player quits: OnApplicationQuit on every behaviour, then every game object is destroyed.</summary>
		private static void Quit()
		{
			foreach (MonoBehaviour behaviour in Snapshot(behaviours))
			{
				if (!Object.IsNull(behaviour))
				{
					SendMessageTo(behaviour, "OnApplicationQuit");
				}
			}

			foreach (Object target in Object.FindAll(typeof(GameObject)))
			{
				GameObject gameObject = (GameObject)target;
				if (!Object.IsNull(gameObject) && Object.IsNull(gameObject.transform.parent))
				{
					DestroyGameObject(gameObject);
				}
			}
		}

		private static T[] Snapshot<T>(List<T> list)
		{
			lock (Sync)
			{
				return list.ToArray();
			}
		}

		internal enum WaitKind
		{
			NextFrame,
			Time,
			RealTime,
			EndOfFrame,
			Coroutine,
		}

		private sealed class PendingInvoke
		{
			public PendingInvoke(MonoBehaviour owner, string methodName, float time, float repeatRate)
			{
				this.Owner = owner;
				this.MethodName = methodName;
				this.Time = time;
				this.RepeatRate = repeatRate;
			}

			public MonoBehaviour Owner { get; private set; }
			public string MethodName { get; private set; }
			public float Time { get; set; }
			public float RepeatRate { get; private set; }
		}

		private sealed class PendingDestroy
		{
			public PendingDestroy(Object target, float time)
			{
				this.Target = target;
				this.Time = time;
			}

			public Object Target { get; private set; }
			public float Time { get; private set; }
		}
	}
}
