/*
 * Base behaviour whose Ignite coroutine makes sure the object has an AudioEmitter and an
 * AlterationController, has the controller load its alterations once, and marks the behaviour
 * initialized. Once it is initialized, destroying the object calls Release.
 */
using System.Collections;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class AlterableBehavior : Cyrotor.Unity.Framework.Behaviour
{
    #region Fields

    /// <summary>
    /// Guards LoadAlterations so that the controller's LoadAlterations runs at most once per
    /// instance; derived classes can see it because it is protected.
    /// </summary>
    protected bool alterationAlredyLoaded;
    private bool isInitialized;

    #endregion
    #region Constructors and Destructors

    public AlterableBehavior()
    {
        this.alterationAlredyLoaded = false;
    }

    #endregion

    #region Public Properties

    public AlterationController AlterationController { get; protected set; }
    public AudioEmitter AudioEmitter { get; protected set; }

    #endregion

    #region Public Methods and Operators

    /// <summary>
    /// As an iterator, none of this runs until the coroutine is stepped; the whole body executes on
    /// the first step, and yield break then ends it.
    /// </summary>
    public virtual IEnumerator Ignite()
    {
        this.AudioEmitter = this.GetComponent<AudioEmitter>();

        if (this.AudioEmitter == null)
            this.AudioEmitter = this.gameObject.AddComponent<AudioEmitter>();

        this.LoadAlterations();

        this.isInitialized = true;

        yield break;
    }

    public virtual void Release()
    {
        this.isInitialized = false;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Release runs here only if Ignite has completed and Release has not already cleared the flag.
    /// </summary>
    protected virtual void OnDestroy()
    {
        if (this.isInitialized)
            this.Release();
    }

    protected void LoadAlterations()
    {
        if (this.alterationAlredyLoaded == false)
        {
            this.AlterationController = this.GetComponent<AlterationController>();

            if (this.AlterationController == null)
            {
                this.gameObject.AddComponent<AlterationController>();
                this.AlterationController = this.GetComponent<AlterationController>();
            }

            this.AlterationController.LoadAlterations();
            this.alterationAlredyLoaded = true;
        }
    }

    #endregion
}
