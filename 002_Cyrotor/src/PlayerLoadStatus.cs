/*
 * Holds two label references, a player title and a player status, for the inspector to wire up.
 */
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;

public class PlayerLoadStatus : MonoBehaviour
{
	public AgePrimitiveLabel PlayerTitle;
	public AgePrimitiveLabel PlayerStatus;
}
