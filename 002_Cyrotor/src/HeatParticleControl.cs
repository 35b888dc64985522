/*
 * Starts or stops the attached particle system according to the main camera's height: it plays
 * while the camera is below maxAlt, and at or above maxAlt it is stopped and its particles
 * cleared.
 */
using UnityEngine;

public class HeatParticleControl : MonoBehaviour {
    float cameraY;
    float limit;
    public float maxAlt = 10.0f;
    ParticleSystem ps;
    // Use this for initialization
    void Start () {
        ps = this.GetComponent<ParticleSystem>();
    }
	
	// Update is called once per frame
	void Update () {
        cameraY = Camera.main.gameObject.transform.position.y;
        // Example with maxAlt 10: a camera at y 4 gives 1 - 0.4 = 0.6, and at y 12 gives 0; only
        // exactly 0 stops the effect.
        limit = 1 - Mathf.Clamp(cameraY / maxAlt, 0, 1);
		Debug.Log(limit);
        Debug.Log(ps);
        if (limit == 0.0f && ps.isPlaying)
            {
                ps.Stop();
                ps.Clear();
            }
        else if(ps.isStopped && limit != 0.0f){
            ps.Play();
        }
    }
}
