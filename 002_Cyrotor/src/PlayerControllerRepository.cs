/*
 * Holds the local player controllers in an array that grows by one on each Register, and tracks
 * which controller is active. SetActivePlayerController switches the active controller only when
 * its empire index differs, and then raises ActivePlayerControllerChange. Controllers cannot be
 * unregistered one by one. Releasing detaches every controller from its empire and drops both the
 * array and the active reference.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

public class PlayerControllerRepository : GameAncillary, IPlayerControllerRepositoryControl, IPlayerControllerRepositoryService, IRepositoryService<PlayerController>
{
    private EventHandler<ActivePlayerControllerChangeEventArgs> activePlayerControllerChange;

    public event EventHandler<ActivePlayerControllerChangeEventArgs> ActivePlayerControllerChange
    {
        [MethodImpl(MethodImplOptions.Synchronized)]
        add => 
            this.activePlayerControllerChange += value;
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove => 
            this.activePlayerControllerChange -= value;
    }

    /// <summary>
    /// Reads the property on each step, so a controller registered during the enumeration is still
    /// reached.
    /// </summary>
    IEnumerator<PlayerController> IEnumerable<PlayerController>.GetEnumerator()
    {
        int index = 0;
        while (index < this.LocalPlayerControllers.Length)
        {
            yield return this.LocalPlayerControllers[index];
            index++;
        }
    }

    IEnumerator IEnumerable.GetEnumerator() => 
        this.LocalPlayerControllers.GetEnumerator();

    void IRepositoryService<PlayerController>.Unregister(PlayerController instance)
    {
        throw new NotSupportedException();
    }

    public PlayerController ActivePlayerController { get; private set; }

    public PlayerController[] LocalPlayerControllers { get; private set; }

    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        serviceContainer.AddService<IPlayerControllerRepositoryService>(this);
        yield break;
    }

    /// <summary>
    /// Returns the first controller with a matching PlayerID, or null when none matches. Array.Find
    /// throws ArgumentNullException while nothing is registered.
    /// </summary>
    public PlayerController GetPlayerControllerById(StaticString id) => 
        Array.Find<PlayerController>(this.LocalPlayerControllers, match => match.PlayerID == id);

    /// <summary>
    /// Array.Resize copies into a new array one longer, and the property is then set to it, so
    /// arrays handed out earlier are not changed. No null or duplicate check is made.
    /// </summary>
    public void Register(PlayerController playerController)
    {
        if (this.LocalPlayerControllers == null)
        {
            this.LocalPlayerControllers = new PlayerController[] { playerController };
        }
        else
        {
            PlayerController[] localPlayerControllers = this.LocalPlayerControllers;
            Array.Resize<PlayerController>(ref localPlayerControllers, this.LocalPlayerControllers.Length + 1);
            localPlayerControllers[localPlayerControllers.Length - 1] = playerController;
            this.LocalPlayerControllers = localPlayerControllers;
        }
    }

    public void SetActivePlayerController(PlayerController playerController)
    {
        if (playerController == null)
        {
            throw new ArgumentNullException("playerController");
        }
        Diagnostics.Assert(playerController.Empire != null);
        // Same-empire calls are ignored: another controller for the active empire index does not
        // replace the active one and raises no event.
        if ((this.ActivePlayerController == null) || (playerController.Empire.Index != this.ActivePlayerController.Empire.Index))
        {
            object[] textArray1 = new object[] { ((this.ActivePlayerController != null) ? this.ActivePlayerController.Empire.Name.ToString() : "null"), playerController.Empire.Name };
            Diagnostics.Log("Changing the active player controller from '{0}' to '{1}'.", textArray1);
            this.ActivePlayerController = playerController;
            if (this.activePlayerControllerChange != null)
            {
                this.activePlayerControllerChange(this, new ActivePlayerControllerChangeEventArgs(playerController));
            }
        }
    }

    /// <summary>
    /// Clears each controller's Empire before dropping the array and the active reference.
    /// </summary>
    protected override void Releasing()
    {
        base.Releasing();
        if (this.LocalPlayerControllers != null)
        {
            int index = 0;
            while (true)
            {
                if (index >= this.LocalPlayerControllers.Length)
                {
                    break;
                }
                this.LocalPlayerControllers[index].Empire = null;
                index++;
            }
        }
        this.LocalPlayerControllers = null;
        this.ActivePlayerController = null;
    }
}
