// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's UnityEngine.Coroutine, the
// handle of a running coroutine (the stack of its nested enumerators and what it waits for).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			this.Owner = owner;
			this.Routine = routine;
			this.MethodName = methodName;
			this.Stack = new Stack<IEnumerator>();
			this.Stack.Push(routine);
			this.Waiters = new List<Coroutine>();
		}

		internal MonoBehaviour Owner { get; private set; }
		internal IEnumerator Routine { get; private set; }
		internal string MethodName { get; private set; }
		internal Stack<IEnumerator> Stack { get; private set; }
		internal List<Coroutine> Waiters { get; private set; }
		internal bool Done { get; set; }
		internal bool Stopped { get; set; }
		internal Engine.WaitKind Wait { get; set; }
		internal int YieldFrame { get; set; }
		internal float ResumeTime { get; set; }
	}
}
