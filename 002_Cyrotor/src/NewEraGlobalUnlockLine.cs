/*
 * Holds the icon and name widgets for one unlock line and has no behaviour of its own.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;


public class NewEraGlobalUnlockLine : MonoBehaviour
{
	public AgePrimitiveImage UnlockIcon;

	public AgePrimitiveLabel UnlockName;
}
