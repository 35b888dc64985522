/*
 * When this component is disabled, releases any WorldEntity on the same object and destroys the
 * object.
 */
using UnityEngine;

public class DestroyObjectOnDisable : MonoBehaviour
{
	private WorldEntity worldEntity;

	private void Awake()
	{
		this.worldEntity = base.GetComponent<WorldEntity>();
	}

	private void OnDisable()
	{
		if (this.worldEntity != null)
		{
			this.worldEntity.Release();
		}
		Object.Destroy(base.gameObject);
	}
}
