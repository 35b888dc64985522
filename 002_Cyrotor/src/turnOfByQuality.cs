using UnityEngine;

public class turnOfByQuality : MonoBehaviour {
	public enum MinQuality {
		Fastest,
		Fast,
		Simple,
		Good,
		Beautiful,
		Fantastic
	}
	
	public MinQuality minimunQualitySetting;
	
	int startQualityLevel;
	
	int actualQualityLevel;
	
	Light lightComponent;
	
	// Use this for initialization
	void Start () {
		lightComponent = GetComponent<Light>();
		startQualityLevel = QualitySettings.GetQualityLevel();
		// The enum casts to a quality index: Good is 3, so levels 0-2 start off.
		if ((int)minimunQualitySetting > startQualityLevel) { //If start with lower quality level than minimal . turn it off
			lightComponent.enabled = false;
		}
	}
	
	// Update is called once per frame
	void Update () {
		actualQualityLevel = QualitySettings.GetQualityLevel();
		// This acts only when the level has changed since the last check.
		if (actualQualityLevel != startQualityLevel) { // If player play with optionsmenu to change quality level
			
			if ((int)minimunQualitySetting > actualQualityLevel) { //If actual level is lower than minimum turn it off
				if (lightComponent.enabled) {
					lightComponent.enabled = false;
				}
			}
			else if (!lightComponent.enabled){ //else turn it on
				lightComponent.enabled = true;
			}
			// Storing the level keeps this from repeating every frame.
			startQualityLevel = actualQualityLevel;
		}
	}
}
