/*
 * When AnimationEnd is called, releases any WorldEntity on this object, then destroys the object.
 */
using UnityEngine;

public class DestroyObjectOnAnimationEnd : MonoBehaviour
{
	private WorldEntity worldEntity;

	private void Awake()
	{
		this.worldEntity = base.GetComponent<WorldEntity>();
	}

	public void AnimationEnd()
	{
		if (this.worldEntity != null)
		{
			this.worldEntity.Release();
		}
		Object.Destroy(base.gameObject);
	}
}
