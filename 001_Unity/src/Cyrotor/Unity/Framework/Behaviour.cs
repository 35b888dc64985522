namespace Cyrotor.Unity.Framework
{
	using System.Collections;
	using UnityEngine;

	/// <summary>
	/// Base of the framework's components: an engine behaviour whose Awake and Start coroutine can be
	/// overridden.
	/// </summary>
	public class Behaviour : MonoBehaviour
	{
		protected virtual void Awake()
		{
		}

		protected virtual IEnumerator Start()
		{
			yield break;
		}
	}
}
