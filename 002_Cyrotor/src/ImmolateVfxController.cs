/*
 * Shows flame effects on a character's hands and head while the public isImmolated flag is set,
 * checking that flag every frame.
 */
using UnityEngine;

public class ImmolateVfxController : MonoBehaviour
{
	public bool isImmolated = false;
	/// <summary>
	/// Records whether the effect clones currently exist, so each change of isImmolated creates or
	/// destroys them once instead of every frame.
	/// </summary>
	private bool isImmolateVfxOn;

	private GameObject rHandVfx = null;
	private GameObject lHandVfx = null;
	private GameObject hVfx = null;
	
	public GameObject handsVfx;
	public GameObject headVfx;
	
	public GameObject leftHand = null;
	public GameObject rightHand = null;
	public GameObject head = null;

	void Start () 
	{
		isImmolateVfxOn = false;
	}

	void Update () 
	{
		if(isImmolated == true && isImmolateVfxOn == false)
		{
			isImmolateVfxOn = true;

			// Each clone copies its anchor's position, rotation and local scale before being
			// parented to it, so afterwards it follows the anchor as it moves.
			rHandVfx = Object.Instantiate(handsVfx);
			rHandVfx.transform.position = rightHand.transform.position;
			rHandVfx.transform.rotation = rightHand.transform.rotation;
			rHandVfx.transform.localScale = rightHand.transform.localScale;
			rHandVfx.transform.parent = rightHand.transform;

			lHandVfx = Object.Instantiate(handsVfx);
			lHandVfx.transform.position = leftHand.transform.position;
			lHandVfx.transform.rotation = leftHand.transform.rotation;
			lHandVfx.transform.localScale = leftHand.transform.localScale;
			lHandVfx.transform.parent = leftHand.transform;

			hVfx = Object.Instantiate(headVfx);
			hVfx.transform.position = head.transform.position;
			hVfx.transform.rotation = head.transform.rotation;
			hVfx.transform.localScale = head.transform.localScale;
			hVfx.transform.parent = head.transform;
		}
		else if (isImmolated == false && isImmolateVfxOn == true)
		{
			// Clearing the flag destroys all three clones; setting it again later creates new ones
			// from the prefabs.
			isImmolateVfxOn = false;
			
			Object.Destroy(hVfx);
			Object.Destroy(lHandVfx);
			Object.Destroy(rHandVfx);
		}
		
	}
}
