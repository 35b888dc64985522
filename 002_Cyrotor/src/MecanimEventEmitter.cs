/*
 * Forwards Mecanim events to an AlterationController on the same object. Start caches the Animator
 * and its controller's instance id, and disables the component if either is missing. Update calls
 * LoadAlterations each frame until the alteration database exists. After that it fetches the
 * current events from MecanimEventManager and notifies them one by one.
 */
using Cyrotor.Unity.Framework;
using System.Collections.Generic;
using UnityEngine;

public class MecanimEventEmitter : MonoBehaviour
{
    protected Animator animator;

    protected AlterationController alterationController;

    protected List<MecanimEvent> currentEvents;

    protected int animatorControllerInstanceId;

    public Object AnimatorController
    {
        get;
        set;
    }

    public void Start()
    {
        this.animator = GetComponent<Animator>();
        if (this.animator == null)
        {
            Debug.LogWarning("Do not find animator component.");
            // Disabling the component here stops Unity from calling Update, which would otherwise
            // run with a null animator.
            enabled = false;
            return;
        }

        this.AnimatorController = animator.runtimeAnimatorController;
        if (this.AnimatorController == null)
        {
            Debug.LogWarning("Please assgin animator in editor. Add emitter at runtime is not currently supported.");
            enabled = false;
            return;
        }
        
        this.animatorControllerInstanceId = this.AnimatorController.GetInstanceID();
        this.currentEvents = new List<MecanimEvent>();
        this.alterationController = null;
    }

    public void Update()
    {
        if (this.alterationController == null)
        {
            // The frame that loads alterations dispatches nothing; events are fetched from the
            // next frame on.
            LoadAlterations();
        }
        else
        {
            MecanimEventManager.GetEvents(this.currentEvents, this.animatorControllerInstanceId, this.animator);
            MecanimEvent e = null;
            for (int i = 0; i < this.currentEvents.Count; i++)
            {
                e = this.currentEvents[i];
                // Handlers can read MecanimEvent.Context during NotifyEvent to learn which event
                // triggered them.
                MecanimEvent.SetCurrentContext(e);

                // The overload is chosen by whether StringParam is empty, not by ParamType.
                if (string.IsNullOrEmpty(e.StringParam))
                {
                    this.alterationController.NotifyEvent(e.EventStaticName);
                }
                else
                {
                    this.alterationController.NotifyEvent(e.EventStaticName, e.StaticStringParam);
                }
            }
            // Cleared so the same list can be filled again next frame.
            this.currentEvents.Clear();
        }
    }

    protected void LoadAlterations()
    {
        IDatabase<AlterationData> database = Databases.GetDatabase<AlterationData>(false);
        if (database != null)
        {
            // An AudioEmitter is added if missing before the AlterationController is set up.
            if (this.GetComponent<AudioEmitter>() == null)
            {
                this.gameObject.AddComponent<AudioEmitter>();
            }

            this.alterationController = this.GetComponent<AlterationController>();

            this.alterationController = GetComponent<AlterationController>();
            if (this.alterationController == null)
            {
                this.gameObject.AddComponent<AlterationController>();
                this.alterationController = GetComponent<AlterationController>();
            }            

            this.alterationController.LoadAlterations();
        }
    }
}
