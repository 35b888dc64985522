/*
 * Passes the inspector-assigned event data array to MecanimEventManager on Awake, logging and
 * skipping when it is null or empty.
 */
using UnityEngine;

public class MecanimEventSetupHelper : MonoBehaviour {	
	public MecanimEventData[] DataSources;
	
	public void Awake() {
		if (DataSources == null || DataSources.Length == 0) {
			Debug.Log("Please setup data source of event system.");
		    return;
		}
		// Awake runs before any Start, so the manager has its data before other components' Start
		// methods.
		MecanimEventManager.SetEventDataSource(DataSources);
	}
}
