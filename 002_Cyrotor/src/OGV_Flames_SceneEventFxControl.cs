/*
 * Drives a scripted effects scene. Start registers two camera clips on the camera's Animation,
 * sets their speeds and plays clip 01. TriggerCameraAnimation plays clip 02 and returns to clip 01
 * four seconds later. SpawnFX plays every particle system of one stage, and
 * TriggerCharacterAnimation fires a trigger on the character's Animator. Start must run first,
 * because it is the only place _animation is assigned.
 */
using UnityEngine;
using System.Collections;

public class OGV_Flames_SceneEventFxControl : MonoBehaviour
{
    public GameObject _sceneCharacter;
    
    public GameObject _sceneCamera;
    public AnimationClip cameraClip01;
    public AnimationClip cameraClip02;
    private Animation _animation;

    [System.Serializable]
    public class OGVeffectList
    {
        public GameObject [] effects;
    }

    /// <summary>
    /// Each entry is one stage: index n holds the effects that SpawnFX(n) plays together.
    /// </summary>
    public OGVeffectList[] effectList;
    public float clip01Speed = 0.1f;
    public float clip02Speed = 0.1f; 
 

    public void SpawnFX(int stage)
    {
        // A stage equal to or past the list length is logged and nothing is played.
        if(stage < effectList.Length)
        {
            foreach (GameObject fx in effectList[stage].effects)
            {
                fx.GetComponent<ParticleSystem>().Play();
            }
        }
        else
        {
            Debug.Log("**OGV_Flames_SceneEventFxControl : Invalid effect stage **");
        }
    }

    public void TriggerCharacterAnimation(string animTrigger)
    {
        _sceneCharacter.GetComponent<Animator>().SetTrigger(animTrigger);
    }

    // Use this for initialization
    void Start()
    {
        _animation = _sceneCamera.GetComponent<Animation>();
        _animation.AddClip(cameraClip01, "clip01");
        _animation.AddClip(cameraClip02, "clip02");

        //slow down the animation
        _animation["OGV_Flames_Camera_01"].speed = clip01Speed;
        _animation["OGV_Flames_Camera_02"].speed = clip02Speed;

        _animation.clip = cameraClip01;

        // Start leaves clip 01 as the clip the camera returns to after TriggerCameraAnimation.
        _animation.Play();
    }

    public void TriggerCameraAnimation()
    {
        
        _animation.clip = cameraClip02;

        _animation.Play();

         StartCoroutine(TriggerIdle());
    }

    IEnumerator TriggerIdle()
    {
         // WaitForSeconds uses scaled game time, so clip 01 resumes four scaled seconds after clip
         // 02 starts.
         yield return new WaitForSeconds(4);
          _animation.clip = cameraClip01;

         _animation.Play();


    }

}
