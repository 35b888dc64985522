/*
 * Extends the generic blackboard so that cancelling a message also records the canceled state on
 * the message itself.
 */
using System;

public class Blackboard : Cyrotor.Unity.AI.Blackboard<BlackboardLayerID, BlackboardMessage>
{
    public Blackboard()
    {
    }

    public override bool CancelMessage(BlackboardMessage message)
    {
        if (message is null)
        {
            throw new ArgumentNullException(nameof(message));
        }
        // Repeat cancels succeed at once without reaching the base blackboard again.
        if (message.State == BlackboardMessage.StateValue.Message_Canceled)
        {
            return true;
        }
        if (!base.CancelMessage(message))
        {
            return false;
        }
        message.State = BlackboardMessage.StateValue.Message_Canceled;
        return true;
    }
}
