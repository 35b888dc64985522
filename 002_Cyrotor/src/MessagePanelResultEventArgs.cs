/*
 * Carries the chosen message panel result to the registered handler.
 */
using System;

public class MessagePanelResultEventArgs : EventArgs
{
    public MessagePanelResultEventArgs (MessagePanelResult result)
    {
        this.Result = result;
    }

    public MessagePanelResult Result { get; private set; }
}
