/*
 * Each frame, switches a group of particle systems and a decal on or off from the public status
 * flag, and sets the _WinterSensitivity color on three materials from isFlame. Start caches the
 * ParticleSystem and renderer components of the five assigned objects. Those objects must be set
 * before Start runs, and Update depends on the cached components.
 */
using UnityEngine;

public class ParticleControler : MonoBehaviour {

    public GameObject orb;
    public GameObject center;
    public GameObject lightShaft;
    public GameObject floor;
    public GameObject decal;

    private ParticleSystem orbParticle;
    private ParticleSystem centerParticle;
    private ParticleSystem lightShaftPaticle;
    private ParticleSystem floorPaticle;
    private ParticleSystemRenderer orbRenderer;
    private ParticleSystemRenderer centerRenderer;
    private ParticleSystemRenderer floorRenderer;
    private Renderer decalRenderer;

    /// <summary>
    /// Read every frame, so it can be flipped at any time to toggle the effect.
    /// </summary>
    public bool status = true;
    public bool isFlame;

    void Start () {
        decalRenderer = decal.GetComponent<Renderer> ();
        orbParticle = orb.GetComponent<ParticleSystem> ();
        centerParticle = center.GetComponent<ParticleSystem> ();
        lightShaftPaticle = lightShaft.GetComponent<ParticleSystem> ();
        floorPaticle = floor.GetComponent<ParticleSystem> ();
        orbRenderer = orb.GetComponent<ParticleSystemRenderer> ();
        centerRenderer = center.GetComponent<ParticleSystemRenderer> ();
        floorRenderer = floor.GetComponent<ParticleSystemRenderer> ();
    }

    void Update () {
        var emission = floorPaticle.emission;
        Material mat = floorRenderer.material;

        // Off: the floor emits 2 particles per second instead of the 15 used when on, and the
        // decal is hidden.
        if (status == false) {
            emission.rate = new ParticleSystem.MinMaxCurve (2f, 2f);
            // Only the orb's state is checked. While the orb plays, all four systems are stopped
            // together with their children; while it is stopped, all four are restarted.
            if (orbParticle.isPlaying) {
                orbParticle.Stop (true);
                lightShaftPaticle.Stop (true);
                centerParticle.Stop (true);
                floorPaticle.Stop (true);
            }
            decal.SetActive (false);
        } else {
            emission.rate = new ParticleSystem.MinMaxCurve (15f, 15f);
            if (orbParticle.isStopped) {
                orbParticle.Play (true);
                lightShaftPaticle.Play (true);
                centerParticle.Play (true);
                floorPaticle.Play (true);
            }
            decal.SetActive (true);
        }

        // The two values differ only in the fourth component, 1 for flame and 0 otherwise; the
        // first three components are 1 in both.
        Vector4 one = new Vector4(1f,1f,1f,1f);
        Vector4 zero = new Vector4(1f,1f,1f,0f);
        
        if ( isFlame == true ) {
            orbRenderer.material.SetColor("_WinterSensitivity", one);
            centerRenderer.material.SetColor("_WinterSensitivity", one);
            decalRenderer.material.SetColor("_WinterSensitivity", one);
        } else {
            orbRenderer.material.SetColor("_WinterSensitivity", zero);
            centerRenderer.material.SetColor("_WinterSensitivity", zero);
            decalRenderer.material.SetColor("_WinterSensitivity", zero);
        }
    }
}
